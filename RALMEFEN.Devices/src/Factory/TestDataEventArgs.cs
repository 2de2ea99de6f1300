/*
 * Test event that also carries a data value of type T.
 */
namespace RALMEFEN.Devices.Factory
{
    public class TestDataEventArgs<T> : TestEventArgs
    {
        public T Data { get; }

        public TestDataEventArgs(string name, T data, ETestState testState) : base(name, testState)
        {
            Data = data;
        }
    }
}
