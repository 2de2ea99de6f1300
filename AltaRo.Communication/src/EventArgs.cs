using System;

namespace AltaRo.Communication
{
    /// <summary>
    /// The class used to create a EventArgs with a single argument
    /// which can be a class
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        #region Constructor
        /// <summary>
        /// The overridden constructor to create the value
        /// </summary>
        /// <param name="aValue"></param>
        public EventArgs(T aValue)
        {
            _mValue = aValue;
        }
        #endregion

        #region Public Properties
        private T _mValue;

        /// <summary>
        /// The value is mutable, so any handler can change what later handlers see.
        /// </summary>
        public T Value
        {
            get => _mValue;
            set => _mValue = value;
        }
        /// <summary>
        /// Converts to the value
        /// </summary>
        /// <param name="objThis"></param>
        public static implicit operator T(EventArgs<T> objThis)
        {
            // A null args object converts to default(T) instead of throwing.
            if (objThis == null)
                return default;
            return objThis.Value;
        }
        #endregion
    }    
}
