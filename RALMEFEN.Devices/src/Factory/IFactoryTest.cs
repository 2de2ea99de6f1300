/*
 * Runs named factory tests and reports which test is running. Returns results by test index and
 * raises events when test state changes or test data arrives. UserPrompt lets a test ask the user
 * for input.
 */
using System;

namespace RALMEFEN.Devices.Factory
{
    public interface IFactoryTest
    {
        IUserPromptRequest<string, bool> UserPrompt { get; set; }

        bool IsTestRunning { get; }

        string RunningTest { get; }

        string[] Tests { get; }

        bool RunTest(params string[] testName);

        string[] GetTestResults(int testIndex, string[] tests);

        event EventHandler<TestEventArgs> TestStateChanged;
        event EventHandler<TestDataEventArgs<string>> TestDataReceived;
    }
}
