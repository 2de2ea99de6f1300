/*
 * Event arguments holding one value, which converts implicitly to T, so handlers can use the args
 * as the value. Null args convert to default.
 */
using System;

namespace RALMEFEN.DeviceAgent.Common
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public EventArgs(T value)
        {
            Value = value;
        }

        public static implicit operator T(EventArgs<T> objThis)
        {
            if (objThis == null)
                return default;
            return objThis.Value;
        }
    }
}
