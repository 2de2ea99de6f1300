/*
 * Holds the text output of one verification test and derives from it the run number, whether the
 * user stopped the test, and whether it passed. Setting CompleteResultData reparses the text
 * immediately, and the constructor sets it too. The derived values therefore follow the last
 * non-empty text assigned. Equality and hashing use only the raw text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace RALMEFEN.DeviceAgent.Common.TestResult
{
    public class VerificationTestResult: IEquatable<VerificationTestResult>
    {
        private string _completeTestResult;
        private string _resultData;
        public string TestName { get; }
        public int RunNumber { get; set; }
        public bool HasUserStopped { get; set; }

        public string CompleteResultData
        { 
            get => _completeTestResult;
            set => SetCompleteTestResult(value);
        }
        public bool IsPassed { get; set; }

        public VerificationTestResult(string testName, string completeResultData)
        {
            TestName = testName;
            CompleteResultData = completeResultData;
        }

        private void SetCompleteTestResult(string value)
        {
            _completeTestResult = value;
            ParseResults();
        }

        private void ExtractRunNumber(string runNumberText)
        {
            // Stays -1 when the marker is missing. If the marker is present but the text after it
            // is not a number, TryParse leaves 0.
            var num = -1;
            var index = CompleteResultData.IndexOf(runNumberText, StringComparison.Ordinal);
            if (index >=0)
            {
                // The number ends at the next carriage return, or at the end of the text if there
                // is none. For example, "Test Run Number: 7\r\nPASS" gives 7.
                var next = CompleteResultData.IndexOf('\r', index);
                if (next < 0)
                    next = CompleteResultData.Length;
                index += runNumberText.Length;
                int.TryParse(CompleteResultData.Substring(index, next-index).Trim(), out num);
            }

            RunNumber = num;
        }

        private void VerifyUserStoppedTest(string userStopTest)
        {
            HasUserStopped = CompleteResultData.Contains(userStopTest);
        }

        private void ParseResults()
        {
            // Null or empty text skips parsing, so RunNumber, HasUserStopped and IsPassed keep
            // their previous values.
            if (!string.IsNullOrEmpty(CompleteResultData))
            {
                var filterOut = new[] { "Beginning", "Ending", "continuing","User Stop", "Ready to continue?", "Test Run Number:" };
                // Entries 3 and 5 of the prefix list also serve as the markers for a user stop and
                // the run number.
                VerifyUserStoppedTest(filterOut[3]);
                ExtractRunNumber(filterOut[5]);
                var str = new StringBuilder();
                using (var reader = new StringReader(CompleteResultData))
                {
                    var readText = reader.ReadLine();
                    while (readText != null)
                    {
                        if (!string.IsNullOrWhiteSpace(readText))
                        {
                            if (!filterOut.Any(p => readText.StartsWith(p)))
                            {
                                if (readText.Contains("PASS") || readText.Contains("FAIL"))
                                {
                                    // The first unfiltered, non-blank line containing PASS or FAIL
                                    // decides the verdict and ends the scan. A line containing
                                    // both counts as passed, and if no such line exists IsPassed
                                    // is left unchanged.
                                    IsPassed = readText.Contains("PASS");
                                    break;
                                }

                                str.AppendLine(readText);
                            }
                        }

                        readText = reader.ReadLine();
                    }

                    _resultData = str.ToString();
                }
            }
        }

        public bool Equals(VerificationTestResult other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the raw text is compared, ordinally, so test name and run number play no part.
            // GetHashCode hashes the same text to stay consistent with this.
            return string.Equals(_completeTestResult, other._completeTestResult);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact runtime type, so a derived instance never equals a base one.
            if (obj.GetType() != GetType()) 
                return false;

            return Equals((VerificationTestResult)obj);
        }

        public override int GetHashCode()
        {
            return _completeTestResult != null ? _completeTestResult.GetHashCode() : 0;
        }
    }

  
}
