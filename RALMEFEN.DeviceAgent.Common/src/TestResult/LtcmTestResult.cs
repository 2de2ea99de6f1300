/*
 * A force gauge sample extended with an extension reading taken at the same time.
 */
namespace RALMEFEN.DeviceAgent.Common.TestResult
{
    public class LtcmTestResult : ForceGaugeTestResult
    {
        public float Extension { get; }

        public LtcmTestResult(float time, float load, float extension) : base(time, load)
        {
            Extension = extension;
        }
    }
}
