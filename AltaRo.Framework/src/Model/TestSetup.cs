/*
 * Bundles what the test setup window edits: test info, general info, test parameters, results and
 * pre-test questions. Each constructor ends in the internal five-argument one, which supplies an
 * empty question collection when none is given. Clone copies parameters, general info and
 * questions but shares TestInfo and the results collection with the original, and Equals compares
 * every part except TestInfo.
 */
using AltaRo.Common;
using ForceTestResults;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using System;
using System.Linq;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Container for all the information passed to and from the test setup window
    /// </summary>
    [Serializable]
    public class TestSetup : ExtendedViewModelBase, ITestSetup, ICloneable, IEquatable<ITestSetup>
    {
        public ITestInfo TestInfo { get; set; }
        public GeneralInfo GeneralInfo { get; internal set; }
        public TestSetupParams TestSetupParams { get; private set; }       
        public RangeObservableCollection<IForceResult> Results { get; private set; }
        public PreTestQuestionCollection PreTestQuestions { get; private set; }

        void OnUnitChanged(Unit oldUnit, Unit newUnit)
        {
        }

        public TestSetup(ITestInfo testInfo, DfTestBase test, DataSourceDescriptor[] dataSources) :
            this(testInfo, 
                new GeneralInfo(), 
                new TestSetupParams(test, dataSources),
                new RangeObservableCollection<IForceResult>(),
                new PreTestQuestionCollection())
        {
        }

        internal TestSetup(ITestInfo testInfo, GeneralInfo info, TestSetupParams testParams,
             RangeObservableCollection<IForceResult> results, 
             PreTestQuestionCollection questions)
        {
            TestInfo = testInfo;
            GeneralInfo = info;
            TestSetupParams = testParams;           
            Results = results;
            // A null questions argument becomes an empty collection, so PreTestQuestions is never
            // null after construction; the other parts are stored as given.
            PreTestQuestions = questions ?? new PreTestQuestionCollection();
        }

        protected internal TestSetup(ITestInfo testInfo, TestSetupParams testParams) :
            this(testInfo, new GeneralInfo(), testParams, new RangeObservableCollection<IForceResult>(), new PreTestQuestionCollection())
        {
        }

        protected internal TestSetup(ITestInfo testInfo, GeneralInfo info, TestSetupParams testParams) :
            this(testInfo, info, testParams, new RangeObservableCollection<IForceResult>(), new PreTestQuestionCollection())
        {
        }

        /// <summary>
        /// The results array is wrapped in a new collection, and questions may be null.
        /// </summary>
        protected internal TestSetup(ITestInfo testInfo, TestSetupParams testParams, IForceResult[] results, PreTestQuestionCollection questions) :
            this(testInfo, new GeneralInfo(), testParams, new RangeObservableCollection<IForceResult>(results), questions)
        {
        }
        

        public void OnGaugeAttached(Gauge gauge)
        {
            if(gauge is not null)
            {
                // A null gauge leaves the flag unchanged; otherwise the flag is set when the model
                // name contains "DFS" (case-sensitive) and cleared for other gauges.
                this.TestSetupParams.BreakDetector.HasGaugeBreak = gauge.Model.Contains("DFS");
            }
        }
        public object Clone()
        {
            var clonedParams = this.TestSetupParams.Copy();
            var clonedQuestions = this.PreTestQuestions.Clone();

            // The icon bytes are copied so editing the clone's icon does not change this one.
            var generalInfo = this.GeneralInfo.Copy();
            // The same Results collection and TestInfo are passed on, so the clone and the
            // original share them.
            return new TestSetup(this.TestInfo, generalInfo, clonedParams, Results, clonedQuestions);
        }

        public bool Equals(ITestSetup other)
        {
            // TestInfo is not part of equality.
            return this.GeneralInfo.Equals(other.GeneralInfo) &&
                this.TestSetupParams.Equals(other.TestSetupParams) &&
                this.PreTestQuestions.Equals(other.PreTestQuestions) &&
                this.Results.Equals(other.Results);
        }
    }
}
