using AltaRo.Common;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Test;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Test parameters of one test setup. Auto-zero, break detection, the start and stop limits
    /// and the filter wrap the stages of the gauge test, so an edit here changes the test the
    /// gauge runs; DataRate is the test's own rate.
    /// </summary>
    [Serializable]
    public class TestSetupParams : ExtendedViewModelBase
    {
        private bool _autoReturn;

        public DfTestBase Test { get; }

        public DataSourceDescriptor[] DataSources { get; }

        public int TestSetupParamID { get; protected internal set; }

        public AutoZero AutoZero { get; }

        public BreakDetector BreakDetector { get; }

        public StartLimit StartLimit { get; }

        public StopLimit StopLimit { get; }

        public GaugeFilter Filter { get; }

        public int DataRate
        {
            get { return Test.DataRate; }
            set
            {
                Test.DataRate = value;
                RaisePropertiesChanged("DataRate");
            }
        }

        public bool AutoReturn
        {
            get { return _autoReturn; }
            set { SetProperty(ref _autoReturn, value); }
        }

        public bool HasExtension => DataSources.Any(p => p.QuantityType == EQuantity.Travel);

        public TestSetupParams(DfTestBase test, DataSourceDescriptor[] dataSources)
        {
            Test = test;
            DataSources = dataSources;
            AutoZero = new AutoZero(test.ZeroStage) { DataSources = dataSources };
            BreakDetector = new BreakDetector(test.BreakStage) { DataSources = dataSources };
            StartLimit = new StartLimit(test.StartStage) { DataSources = dataSources };
            StopLimit = new StopLimit(test.LimitStage) { DataSources = dataSources };
            // Only a DF3 test has a filter stage; for any other test the filter is kept here.
            Filter = new GaugeFilter((test as Df3Test)?.FilterStage ?? new MtmStageInitializeFilter());
        }

        /// <summary>
        /// The copy runs a clone of the test and keeps the stored IDs, so the parts left unchanged
        /// are not saved again.
        /// </summary>
        public virtual TestSetupParams Copy()
        {
            return new TestSetupParams(Test.Clone() as DfTestBase, DataSources)
            {
                TestSetupParamID = TestSetupParamID,
                AutoReturn = AutoReturn,
                AutoZero = { ID = AutoZero.ID },
                BreakDetector = { ID = BreakDetector.ID },
                StartLimit = { ID = StartLimit.ID },
                StopLimit = { ID = StopLimit.ID }
            };
        }

        public virtual void CopyFrom(TestSetupParams obj)
        {
            AutoZero.CopyFrom(obj.AutoZero);
            BreakDetector.CopyFrom(obj.BreakDetector);
            StartLimit.CopyFrom(obj.StartLimit);
            StopLimit.CopyFrom(obj.StopLimit);
            Filter.CopyFrom(obj.Filter);
            DataRate = obj.DataRate;
            AutoReturn = obj.AutoReturn;
            TestSetupParamID = obj.TestSetupParamID;
        }

        public virtual bool Equals(TestSetupParams other)
        {
            return other != null
                && AutoZero.Equals(other.AutoZero)
                && BreakDetector.Equals(other.BreakDetector)
                && StartLimit.Equals(other.StartLimit)
                && StopLimit.Equals(other.StopLimit)
                && Filter.Equals(other.Filter)
                && DataRate == other.DataRate
                && AutoReturn == other.AutoReturn;
        }

        /// <summary>
        /// Reads a TestSetupParams row and the auto-zero, limit and break detector rows it names.
        /// </summary>
        public virtual void Load(DataRow dRow, ForceTestDataSource forceTestDataSource)
        {
            int.TryParse(dRow["TestSetupParamsID"].ToString(), out int id);
            TestSetupParamID = id;
            AutoReturn = dRow["AutoReturn"].ToString() == "1";
            int.TryParse(dRow["DataRate"].ToString(), out int dataRate);
            DataRate = dataRate;
            Filter.Load(dRow);

            int.TryParse(dRow["AutoZeroID"].ToString(), out int autoZeroId);
            AutoZero.Load(forceTestDataSource, autoZeroId);
            int.TryParse(dRow["StartLimitID"].ToString(), out int startLimitId);
            StartLimit.Load(forceTestDataSource, startLimitId);
            int.TryParse(dRow["StopLimitID"].ToString(), out int stopLimitId);
            StopLimit.Load(forceTestDataSource, stopLimitId);
            int.TryParse(dRow["BreakDetectorID"].ToString(), out int breakDetectorId);
            BreakDetector.Load(forceTestDataSource, breakDetectorId);
        }

        /// <summary>
        /// Saves the parts that differ from the last saved setup (all of them without one), then
        /// this setup's row. An export writes a copy, so the IDs of the other file stay out of
        /// this setup.
        /// </summary>
        public void Save(ForceTestDataSource forceTestDataSource, TestSetupParams last, long testId, bool isExport)
        {
            if (isExport)
            {
                Copy().Save(forceTestDataSource, null, testId, false);
                return;
            }

            if (last == null || !AutoZero.Equals(last.AutoZero))
                AutoZero.Save(forceTestDataSource);
            if (last == null || !StartLimit.Equals(last.StartLimit))
                StartLimit.Save(forceTestDataSource);
            if (last == null || !StopLimit.Equals(last.StopLimit))
                StopLimit.Save(forceTestDataSource);
            if (last == null || !BreakDetector.Equals(last.BreakDetector))
                BreakDetector.Save(forceTestDataSource);

            TestSetupParamID = forceTestDataSource.SaveTestSetup(testId, this);
        }

        public virtual bool HasVariableData()
        {
            return false;
        }

        public virtual IReadOnlyDictionary<ETestParameter, BindableAmount> GetSampleInfo()
        {
            return new Dictionary<ETestParameter, BindableAmount>();
        }
    }
}
