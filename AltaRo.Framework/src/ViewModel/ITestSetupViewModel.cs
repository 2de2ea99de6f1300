/*
 * View-model view of a test setup: a settable data rate, general info, parameters, questions and
 * results as arrays, and the test.
 */
using AltaRo.Framework.Model;
using ForceTestResults;

namespace AltaRo.Framework.ViewModel
{
    public interface ITestSetupViewModel
    {
        int DataRate { get; set; }

        GeneralInfo GeneralInfo { get; }

        TestSetupParams TestParameters { get; }

        PreTestQuestion[] PreTestQuestions { get; }

        IForceResult[] Results { get; }

        Test Test { get; }
    }
}
