/*
 * Carries the outcome of one calculation to event handlers: the force result, its result data, the
 * calculated amount and an interval value. Values are set once in the constructor and are
 * read-only from outside.
 */
using RALMEFEN.ResultManager;
using TypedUnits;

namespace ForceTestResults
{
    public class CalculationCompletedEventArgs : EventArgs
    {
        public CalculationCompletedEventArgs (IForceResult result, IResultData resultData, Amount calcVal, float interval)
        {
            Result = result;
            ResultData = resultData;
            Calculated = calcVal;
            Interval = interval;
        }

        public IForceResult Result { get; private set; }
        public IResultData ResultData { get; private set; }
        public Amount Calculated { get; private set; }
        public float Interval { get; private set; }
    }
}
