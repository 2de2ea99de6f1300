/*
 * Test samples are timed, and force gauge samples add a load reading.
 */
namespace RALMEFEN.DeviceAgent.Common.TestResult
{
    public interface ITestResult
    {
        float Time { get; }
    }

    public interface IForceGaugeTestResult: ITestResult
    {
        float Load { get; }
    }
}
