/*
 * Response holding verification results for a user and run time, with a check for whether another
 * list holds the same results.
 */
using System.Collections.Generic;
using RALMEFEN.DeviceAgent.Common.TestResult;

namespace RALMEFEN.DeviceAgent.Common
{
    public class FactoryTestResultResponse : IResponse<List<VerificationTestResult>>
    {
        public string UserId { get; set; }
        public long ChangedOn { get; set; }
        public bool IsSuccess { get; set; }
        public string Error { get; set; }
        public List<VerificationTestResult> Request { get; }

        public FactoryTestResultResponse(string userId, System.DateTime runOn)
        {
            UserId = userId;
            // The run time is kept as ticks in the long field.
            ChangedOn = runOn.Ticks;
            Request = new List<VerificationTestResult>();
        }

        public bool CompareTestResults(List<VerificationTestResult> testResults)
        {
            // Lists match only with equal counts and equal elements at each position, so the same
            // results in another order compare unequal. A null argument throws.
            var equalsResults = Request.Count == testResults.Count;
            if (equalsResults)
                for (var i = 0; i < Request.Count; i++)
                    equalsResults = equalsResults && Request[i].Equals(testResults[i]);

            return equalsResults;
        }
    }
}
