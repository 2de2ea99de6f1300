/*
 * Immutable force gauge sample: the load measured at a given time, both fixed in the constructor.
 */
using RALMEFEN.DeviceAgent.Common.TestResult;

namespace RALMEFEN.DeviceAgent.Common.TestResult
{
    public class ForceGaugeTestResult : IForceGaugeTestResult
    {
        public float Time { get; }
        public float Load { get; }

        public ForceGaugeTestResult(float time, float load)
        {
            Time = time;
            Load = load;
        }
    }
}
