/*
 * Immutable event data naming a test and giving its ETestState, both set once in the constructor.
 */
using System;

namespace RALMEFEN.Devices.Factory
{
    public class TestEventArgs : EventArgs
    {
        public String Name { get; }
        public ETestState Status { get; }
        public TestEventArgs(string name, ETestState testState)
        {
            Name = name;
            Status = testState;
        }
    }
}
