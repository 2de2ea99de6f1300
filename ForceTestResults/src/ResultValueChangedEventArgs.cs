/*
 * Carries the new value of a display result, typed as object, to change handlers.
 */
namespace ForceTestResults
{
    public class ResultValueChangedEventArgs : EventArgs
    {
        public ResultValueChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
