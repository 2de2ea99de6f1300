/*
 * Manages one force test in the UI: it holds the test model, the list of its run records shown as
 * chart series, and the annotations drawn on the graph, and it runs a test from start to stop.
 * StartTest opens a data-source transaction, creates and saves a record, registers this instance
 * with the reading sink and starts the communicator. After that, incoming readings are appended to
 * the executing record until a stop arrives from the user, a limit, a break, an overload, an error
 * or a gauge event. StopTest halts the communicator, stores the peak registers and queues post-run
 * actions. These run when result calculation reports status zero, or at once when the record has
 * no results. Selecting past records loads and unloads their readings and changes which setup the
 * bound properties read, while Load and Unload bring a stored test in and out and marshal
 * collection changes to the application dispatcher.
 */
using ICommand = System.Windows.Input.ICommand;
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Converters;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel.Annotation;
using DevExpress.Mvvm;
using ForceTestResults;
using NLog;
using SciChart.Charting.Model.ChartSeries;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Devices;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// Implements the receiver and event interfaces so the reading sink and the communicator call
    /// back into this instance; StartTest registers it with the sink and StopTest deregisters it.
    /// </summary>
    public class TestViewModel : 
      TestCommunicationCommand,
      IMeasurementReceiver<IReadingPacket[]>,
      IReceiver<IReadingPacket[]>,
      IForceMeasuringEvents,
      IMeasuringEvents,
      RALMEFEN.Communication.IEvents,
      ITestSetupViewModel,
      IObserver<ETestStatus>
    {
        /// <summary>
        /// Compared with 0 as the idle value in OnStart and StopTest, and reset to ETestStatus.None
        /// when a run ends, is cancelled or fails; Start, Pause and Resume all count as running for
        /// IsRunning.
        /// </summary>
        private ETestStatus _runningStatus;
        /// <summary>
        /// The records overlaid on the graph. The setter keeps the previous list so that
        /// LoadReadingsForSelection can tell which records were added to the selection and which
        /// were dropped.
        /// </summary>
        private IList<TestRecordViewModel> _selectedTestRecords;
        /// <summary>
        /// Record of the run in progress, or of the last run. StartTest sets it, Rollback clears
        /// it, and the post-run actions receive it as their argument when they execute.
        /// </summary>
        private TestRecordViewModel _executingTestRecord;
        private readonly Model.Test _test;
        /// <summary>
        /// Holds the result range-limit annotations and the stored user annotations of this test;
        /// the constructor attaches it to _graphAnnotationCollection so the graph shows these
        /// items.
        /// </summary>
        private ObservableCollection<IDataPointAnnotationProxyViewModel> _testSpecificAnnotations;
        private ObservableGraphAnnotations _graphAnnotationCollection;
        private IObserver<IReadingPacket[]> _readingSink;
        private ICommunicator _communicator;
        private MainViewModel _owner;
        private GraphParamsViewModel _graphParamsViewModel;
        /// <summary>
        /// Run number passed to StartNew. It is incremented before use and decremented on every
        /// rollback, and Load sets it to the count of all stored rows, ignored ones included; for
        /// example, 4 stored rows give the next run the number 5.
        /// </summary>
        private int _sequenceNo = 0;
        /// <summary>
        /// Actions that StopTest queues to run after a run; ExecutePostTestRunMethods posts them to
        /// the dispatcher and then empties the list.
        /// </summary>
        private List<Action<object>> _postTestRunActions;
        private GeneralSettings _settings;
        private PreTestQuestionsViewModel _preTestQuestionsViewModel;
        private AnnotationsViewModel _annotationsViewModel;
        /// <summary>
        /// Single-shot timer behind automatic repeat runs; it is created disabled, and OnRecord and
        /// StopTest arm it.
        /// </summary>
        private Timer _testRunAutomation;
        private bool _recordEnabled;
        private AutoRunViewModel _autoRunViewModel;
        private bool _enableSecondarySeries;
        private bool _editTestEnabled;
        private Model.TestRecord _selectedTestRecord;
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Captured from Application.Current once, when the type is initialised, so an application
        /// object must exist before this class is first used.
        /// </summary>
        private static Dispatcher Dispatcher = Application.Current.Dispatcher;

        /// <summary>
        /// A new command object is built on every read of this property.
        /// </summary>
        public ICommand ClearImageCommand => new DelegateCommand(OnClearImage);

        /// <summary>
        /// The bool parameter is the new toggle state of record mode; the command is available only
        /// while the communicator reports a connection.
        /// </summary>
        public ICommand RecordCommand => new DelegateCommand<bool>(OnRecord, p => CanRecord());

        public ICommand DeleteTestRecordCommand => new DelegateCommand(OnDeleteTestRecordCommand);

        public ICommand CopyTestRecordsCommand => new DelegateCommand(OnCopyTestRecordsCommand);

        public ICommand ExportAsTemplateCommand { get; internal set; }

        public ICommand ExportSetupToFileCommand { get; internal set; }

        public Model.Test Test => _test;

        public AutoZero AutoZero => Setup.TestSetupParams.AutoZero;

        /// <summary>
        /// Reads and writes through Setup, so while a record is selected this changes that record's
        /// setup rather than the test's current setup.
        /// </summary>
        public int DataRate
        {
            get => Setup.TestSetupParams.DataRate;
            set
            {
                Setup.TestSetupParams.DataRate = value;
                RaisePropertiesChanged("DataRate");
            }
        }

        /// <summary>
        /// Like DataRate, this goes through Setup and so follows the selected record.
        /// </summary>
        public int GaugeFilter
        {
            get => Setup.TestSetupParams.Filter.Value;
            set
            {
                Setup.TestSetupParams.Filter.Value = value;
                RaisePropertiesChanged("GaugeFilter");
            }
        }

        public ResultViewModel ResultViewModel { get; private set; }

        public ResultSelectionViewModel ResultSelectionViewModel => ResultViewModel.ResultSelectionViewModel;

        public string TimeDataSourceTitle
        {
            get
            {
                // Uses the unit of whichever primary axis carries time: the X unit when that unit
                // is of the seconds type, otherwise the Y unit.
                TypedUnits.Unit unit = GraphParamsViewModel.PrimaryXAxis.Unit.UnitType == TimeUnits.Second.UnitType ? GraphParamsViewModel.PrimaryXAxis.Unit : GraphParamsViewModel.PrimaryYAxis.Unit;
                // The doubled braces produce literal braces around the unit text after the
                // localized time label.
                return $"{"LOCMain_Time".GetLocalizedString()} {{{unit}}}";
            }
        }

        public Model.ITestSetup Setup
        {
            get
            {
                // Returns the current setup unless a record is selected, in which case it returns
                // the setup that record ran with; many bound properties depend on this choice.
                Model.ITestSetup current = _test.CurrentTestSetup;
                if (SelectedTestRecord != null)
                    current = SelectedTestRecord.TestSetup;
                return current;
            }
        }

        public Model.GeneralInfo GeneralInfo => Setup.GeneralInfo;

        public TestSetupParams TestParameters => Setup?.TestSetupParams;

        public Gauge Gauge => _test.ConnectedGauge;

        public GaugeDevice GaugeDevice
        {
            get => _test.GaugeDevice;
            set
            {
                _test.GaugeDevice = value;
                // MaxDataRate is raised as well because it reads the gauge device.
                RaisePropertiesChanged("GaugeDevice");
                RaisePropertiesChanged("MaxDataRate");
            }
        }

        /// <summary>
        /// The limit is 250 when the setup has an extension; otherwise it is the device's own
        /// maximum, or 1000 when there is no device.
        /// </summary>
        public int MaxDataRate => Setup.TestSetupParams.HasExtension ? 250 : GaugeDevice?.MaxDataRate ?? 1000;

        public TestRecordViewModel ExecutingTestRecord
        {
            get => _executingTestRecord;
            set => SetProperty(ref _executingTestRecord, value, "ExecutingTestRecord");
        }

        public Model.TestRecord SelectedTestRecord
        {
            get => _selectedTestRecord;
            // Only SampleInfo is raised here; callers such as StartTest, Rollback and the delete
            // command raise "SelectedTestRecord" themselves.
            set
            {
                _selectedTestRecord = value;
                RaisePropertyChanged("SampleInfo");
            }
        }

        public IList<TestRecordViewModel> SelectedTestRecords
        {
            get => _selectedTestRecords;
            set
            {
                // Kept so that the old and new selections can be compared after the field changes.
                IList<TestRecordViewModel> selectedTestRecords = _selectedTestRecords;
                _selectedTestRecords = value;
                // Readings are loaded and unloaded before the property-changed notifications are
                // raised.
                OnTestRecordSelectionChanged(selectedTestRecords, value);
                RaisePropertiesChanged("SelectedTestRecords");
                RaisePropertiesChanged("CanEditSetup");
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> TestRecords { get; }

        public ObservableCollection<IAnnotationViewModel> GraphAnnotationCollection => _graphAnnotationCollection;

        /// <summary>
        /// True only while no run is active and no record is selected, because a selected record
        /// would redirect Setup to that record's setup.
        /// </summary>
        public bool CanEditSetup => !IsRunning && (_selectedTestRecords == null || !_selectedTestRecords.Any());

        public ITestInfo TestInfo => _test.TestInfo;

        public Common.IDialogService PreTestQuestionService { get; internal set; }

        public Common.IDialogService AnnotationInfoService
        {
            get => AnnotationsViewModel.AnnotationInfoService;
            internal set => AnnotationsViewModel.AnnotationInfoService = value;
        }

        public DataSourceDescriptor[] DataSources => _test.DataSources;

        public ReportViewModel ReportViewModel { get; private set; }

        public DataExportViewModel DataExportViewModel { get; private set; }

        public GraphParamsViewModel GraphParamsViewModel
        {
            get => _graphParamsViewModel;
            set
            {
                _graphParamsViewModel = value;
                ResetGraphParams();
            }
        }

        public PreTestQuestion[] PreTestQuestions
        {
            get
            {
                Model.ITestSetup currentTestSetup = _test.CurrentTestSetup;
                // Always reads the test's current setup, whatever record is selected.
                return currentTestSetup == null ? null : currentTestSetup.PreTestQuestions?.ToArray();
            }
        }

        public IForceResult[] Results => ResultViewModel.Results;

        public bool HasTestRuns => TestRecords.Count > 0;

        /// <summary>
        /// Requires the last entry of the collection to hold at least one question; earlier entries
        /// are not checked.
        /// </summary>
        public bool HasPreTestQuestions => _test.PreTestQuestionsCollection != null && _test.PreTestQuestionsCollection.Count > 0 && _test.PreTestQuestionsCollection.Last().Count > 0;

        public ETestStatus RunningStatus
        {
            get => _runningStatus;
            private set => SetProperty(ref _runningStatus, value, "RunningStatus");
        }

        public ForceTestDataSource ForceTestDataSource => Test.ForceTestDataSource;

        public bool IsRunning => RunningStatus == ETestStatus.Start || RunningStatus == ETestStatus.Pause || RunningStatus == ETestStatus.Resume;

        public bool EnableSecondarySeries
        {
            get => _enableSecondarySeries;
            set
            {
                _enableSecondarySeries = value;
                // Applies the flag to every currently selected record.
                OnEnableSecondarySeries(_enableSecondarySeries);
                RaisePropertiesChanged("EnableSecondarySeries");
            }
        }

        public bool EditTestEnabled
        {
            get => _editTestEnabled;
            set
            {
                _editTestEnabled = value;
                // Passes the flag to the parent view model when that parent accepts a parameter.
                if (((ISupportParentViewModel)this).ParentViewModel is ISupportParameter parentViewModel)
                    parentViewModel.Parameter = value;
                RaisePropertiesChanged("EditTestEnabled");
            }
        }

        public DataSourceDescriptor[] TestDataSources => Test.DataSources;

        /// <summary>
        /// Created on first access and reused afterwards; AnnotationsViewModel below works the same
        /// way.
        /// </summary>
        public PreTestQuestionsViewModel PreTestQuestionsViewModel => _preTestQuestionsViewModel ?? (_preTestQuestionsViewModel = new PreTestQuestionsViewModel(this));

        public AnnotationsViewModel AnnotationsViewModel => _annotationsViewModel ?? (_annotationsViewModel = new AnnotationsViewModel(this));

        public ObservableCollection<IDataPointAnnotationProxyViewModel> TestSpecificAnnotations => _testSpecificAnnotations;

        public BindableAmount SampleInfo => GetSampleInfo();

        /// <summary>
        /// True only when a gauge device exists and it reports IsTCM.
        /// </summary>
        public bool CanConfigureReturnToZero => GaugeDevice is { IsTCM: true };

        public bool RecordEnabled
        {
            get => _recordEnabled;
            set => SetProperty(ref _recordEnabled, value, "RecordEnabled");
        }

        public TestViewModel(
          MainViewModel mainViewModel,
          Model.Test test,
          IObserver<IReadingPacket[]> readingSink,
          ICommunicator communicator,
          ForceResultManager resultManager,
          StatisticsViewModel statManager,
          ForceTestDataSource forceTestDataSource,
          GeneralSettings settings)
        {
            // Any exception here is logged and not rethrown, so the instance keeps only the fields
            // assigned before the failure.
            try
            {
                _settings = settings;
                _owner = mainViewModel;
                _test = test;
                _readingSink = readingSink;
                _communicator = communicator;
                _test.ResultManager = resultManager;
                _logger.Debug("Creating Default View Manager");
                TestRecords = new ObservableCollection<IRenderableSeriesViewModel>();
                _test.ForceTestDataSource = forceTestDataSource;
                InitResultViewModel(statManager);
                _logger.Debug("Report View Model");
                ReportViewModel = new ReportViewModel(this);
                _logger.Debug("Data Export View Model");
                DataExportViewModel = new DataExportViewModel(this);
                _testSpecificAnnotations = new ObservableCollection<IDataPointAnnotationProxyViewModel>();
                // The graph collection is created without a parent and then attached to the
                // test-specific list, so items added to that list show on the graph.
                _graphAnnotationCollection = new ObservableGraphAnnotations(null);
                _graphAnnotationCollection.Attach(_testSpecificAnnotations);
                _logger.Debug("Update Supported Results");
                // Gauge connection and language changes are pushed to this instance through these
                // subscriptions.
                mainViewModel.GaugeConnectEvent += OnGaugeConnection;
                Common.LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChangedEvent;
                _postTestRunActions = new List<Action<object>>();
                _logger.Debug("Construction TaskCompleted");
                _postTestRunActions = new List<Action<object>>();
                _logger.Debug("Construction TaskCompleted");
                // Builds the value mapper once for the data sources already present, then rebuilds
                // it each time they change.
                OnDataSourcesChanged(null, null);
                _test.DataSourcesChanged += OnDataSourcesChanged;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void OnDataSourcesChanged(object sender, EventArgs e)
        {
            if (DataSources == null)
                return;
            _logger.Debug("X and Y Value Mapper");
            // Replaces the whole mapping from quantity type to a reader that converts a gauge
            // reading into that quantity's application default base unit. ToDictionary throws if
            // two data sources share a quantity type.
            CalculatedGaugeReading.ValueMapper = DataSources.Select(ds => new KeyValuePair<EQuantity, Func<IGaugeReading, float>>(ds.QuantityType, QuantityHelper.GetGaugeReadingValueMapper(QuantityHelper.GetAppDefaultBaseUnit(ds.QuantityType)))).ToDictionary(p => p.Key, p => p.Value);
        }

        private void InitResultViewModel(StatisticsViewModel statisticsViewModel)
        {
            // The result view model's events are wired to annotation updates and to running the
            // post-run actions.
            ResultViewModel = new ResultViewModel(this, statisticsViewModel);
            ResultViewModel.ResultsAdded += OnResultsAdded;
            ResultViewModel.ResultsRemoved += OnResultsRemoved;
            ResultViewModel.ResultCalculationStatusChanged += ResultCalculationStatusChanged;
        }

        private BindableAmount GetSampleInfo()
        {
            BindableAmount sampleInfo = null;
            // A selected record's stored sample info comes first; with no record selected, a peel
            // setup gives its specimen width and a friction setup its sledge weight; any other
            // setup gives null.
            if (SelectedTestRecord?.SampleInfo != null)
                sampleInfo = new BindableAmount(SelectedTestRecord.SampleInfo);
            else if (this._test.CurrentTestSetup?.TestSetupParams is PeelTestSetupParams testSetupParams)
                sampleInfo = testSetupParams.SpecimenWidth;
            else if (this._test.CurrentTestSetup?.TestSetupParams is FrictionTestSetupParams setupParams)
                sampleInfo = setupParams.SledgeWeight;
            return sampleInfo;
        }

        private void LoadReadingsForSelection(IList<TestRecordViewModel> oldSelections, IList<TestRecordViewModel> newSelections)
        {
            // Each newly selected record is loaded if needed and overlaid, and it is removed from
            // the old list, so the old list ends up holding only the deselected records. For
            // example, old {A,B} and new {B,C} loads C and unloads only A. The caller's old list
            // is changed in place.
            if (newSelections != null)
            {
                foreach (TestRecordViewModel newSelection in (IEnumerable<TestRecordViewModel>)newSelections)
                {
                    if (!newSelection.TestRecord.IsLoaded)
                        newSelection.TestRecord.LoadReadings();
                    newSelection.TestRecord.IsOverlaid = true;
                    oldSelections?.Remove(newSelection);
                }
            }
            if (oldSelections != null)
            {
                foreach (TestRecordViewModel oldSelection in (IEnumerable<TestRecordViewModel>)oldSelections)
                {
                    // The executing record keeps its readings while its run continues; once it has
                    // stopped, it can be unloaded like any other record.
                    if (oldSelection != _executingTestRecord || (_executingTestRecord.HasStopped))
                    {
                        if (oldSelection.TestRecord != null)
                        {
                            oldSelection.TestRecord.UnloadReadings();
                            oldSelection.TestRecord.IsOverlaid = false;
                        }
                    }
                }
                // Annotations are turned off for the deselected records first, then turned on for
                // the new selection.
                oldSelections.ForEach(p => p.EnableAnnotations(false));
            }
            if (newSelections != null)
                newSelections.ForEach(p => p.EnableAnnotations(true));
            UpdateResultAnnotationRange();
            GraphParamsViewModel?.ZoomExtents();
            PreTestQuestionsViewModel.OnTestRecordSelectionChanged();
            ResultSelectionViewModel?.OnTestRecordSelectionChanged();
            OnEnableSecondarySeries(_enableSecondarySeries);
            // These properties all read through Setup, which now points at a different setup.
            new[]
            {
                "Setup",
                "GeneralInfo",
                "TestParameters",
                "DataRate",
                "GaugeFilter",
                "AutoZero"
            }.ForEach(p => RaisePropertiesChanged(p));
        }

        private void ResetGraphParams()
        {
            if (_graphParamsViewModel == null)
                return;
            // Removing the handler before adding it keeps exactly one subscription, even when the
            // same graph view model is assigned again.
            GraphParamsViewModel.GraphParameters.UnitChanged -= new EventHandler<GraphUnitChangedEventArgs>(GraphParameters_UnitChanged);
            GraphParamsViewModel.GraphParameters.UnitChanged += GraphParameters_UnitChanged;
            GraphParamsViewModel.AxisChanged -= GraphParamsViewModel_AxisChanged;
            GraphParamsViewModel.AxisChanged += GraphParamsViewModel_AxisChanged;
            // Reset receives this view model, and the annotation collection is then pointed at the
            // same graph parameters.
            GraphParamsViewModel.Reset(this);
            _graphAnnotationCollection.GraphParamsViewModel = _graphParamsViewModel;
        }

        private void ResultCalculationStatusChanged(object sender, EResultStatus status)
        {
            // The queued post-run actions run when the calculation status changes to its zero
            // value.
            if (status == 0)
                ExecutePostTestRunMethods();
        }

        private void OnResultsRemoved(object sender, IForceResult[] results)
        {
            foreach (IForceResult result in results)
                RemoveResultAnnotations(result);
        }

        private void UpdateResultLimitAnnotation(params IForceResult[] results)
        {
            if (results == null)
                return;
            foreach (IForceResult forceResult in results)
            {
                // Only results that are rangeable and carry a value configuration get a range
                // annotation.
                if (forceResult.Rangeable && forceResult.Configuration is ResultValueConfig valueConfig)
                {
                    // Runs synchronously on the application dispatcher, so each annotation is
                    // already in the collection before the loop moves on.
                    Dispatcher.Invoke(() =>
                    {
                        // When the range's quantity differs from the primary Y axis quantity, the
                        // range is drawn as a vertical band; when they match, it is drawn as a
                        // horizontal band. For example, a force range on a force Y axis becomes
                        // horizontal.
                        AnnotationModel model = ((RangeLimit)valueConfig.CalculationRange).GetQuantityType() != GraphParamsViewModel.PrimaryYAxis.QuantityInfo.QuantityType ? (AnnotationModel)new VerticalResultRangeAnnotationModel(forceResult.Configuration.GetCombinedUniqueName(Test.TestID), (RangeLimit)valueConfig.CalculationRange) : (AnnotationModel)new HorizontalResultRangeAnnotationModel(forceResult.Configuration.GetCombinedUniqueName(Test.TestID), (RangeLimit)valueConfig.CalculationRange);
                        // Marked as not user-defined so that RemoveResultAnnotations can later
                        // find it by its combined name.
                        model.IsUserDefined = false;
                        model.Text = valueConfig.GivenName;
                        _testSpecificAnnotations.Add(new BindableRangeAnnotationViewModel(model, valueConfig));
                    });
                }
            }
        }

        private void OnResultsAdded(object sender, IForceResult[] results) => UpdateResultLimitAnnotation(results);

        private void OnTestRecordSelectionChanged(
          IList<TestRecordViewModel> oldSelectedRecords,
          IList<TestRecordViewModel> currentSelectedRecords)
        {
            // The annotation collection learns the new active records before readings are loaded
            // for them.
            _graphAnnotationCollection.ActiveRecords = currentSelectedRecords.ToArray();
            LoadReadingsForSelection(oldSelectedRecords, currentSelectedRecords);
        }

        private void GraphParameters_UnitChanged(object sender, GraphUnitChangedEventArgs e) => OnUnitUpdate(e.Sender.DataChannel, e.ChangedUnit);

        private void GraphParamsViewModel_AxisChanged(object sender, AxisChangedEventArgs e) => OnGraphAxisChanged(new EAxis?(e.Axis));

        internal void OnGraphAxisChanged(EAxis? eAxis)
        {
            // A null axis refreshes both quantity infos on every record; a null value then fails
            // the PrimaryY test below, so the method returns without a second pass.
            if (!eAxis.HasValue)
            {
                IRenderableSeriesViewModel[] xRecords = TestRecords.ToArray();
                for (int index = 0; index < xRecords.Length; ++index)
                    ((TestRecordViewModel)xRecords[index]).XQuantityInfo = GraphParamsViewModel.PrimaryXAxis.QuantityInfo;
                IRenderableSeriesViewModel[] yRecords = TestRecords.ToArray();
                for (int index = 0; index < yRecords.Length; ++index)
                    ((TestRecordViewModel)yRecords[index]).YQuantityInfo = GraphParamsViewModel.PrimaryYAxis.QuantityInfo;
            }
            else
            {
                EAxis? nullable = eAxis;
                EAxis eaxis1 = EAxis.PrimaryX;
                // Equivalent to eAxis == EAxis.PrimaryX.
                if (nullable.GetValueOrDefault() == eaxis1 & nullable.HasValue)
                {
                    IRenderableSeriesViewModel[] array = TestRecords.ToArray();
                    for (int index = 0; index < array.Length; ++index)
                        ((TestRecordViewModel)array[index]).XQuantityInfo = GraphParamsViewModel.PrimaryXAxis.QuantityInfo;
                }
            }
            EAxis? nullable1 = eAxis;
            EAxis eaxis2 = EAxis.PrimaryY;
            // Returns unless the axis is PrimaryY; for PrimaryY every record's Y quantity info is
            // refreshed.
            if (!(nullable1.GetValueOrDefault() == eaxis2 & nullable1.HasValue))
                return;
            IRenderableSeriesViewModel[] records = TestRecords.ToArray();
            for (int index = 0; index < records.Length; ++index)
                ((TestRecordViewModel)records[index]).YQuantityInfo = GraphParamsViewModel.PrimaryYAxis.QuantityInfo;
        }

        private void OnUnitUpdate(EQuantity quantityType, TypedUnits.Unit unit)
        {
            // Unit changes are ignored for quantities the test does not use.
            if (TestDataSources.FirstOrDefault(p => p.QuantityType == quantityType) == null)
                return;
            // Only this quantity's reader is replaced, now converting into the newly chosen unit.
            CalculatedGaugeReading.ValueMapper[quantityType] = QuantityHelper.GetGaugeReadingValueMapper(unit);
            // A quantity can drive the X channel, the Y channel or both, and each matching axis
            // refreshes its records. For example, a force unit change with force on Y refreshes
            // only the Y quantity info.
            if (quantityType == GraphParamsViewModel.XAxisDataChannel)
                OnGraphAxisChanged(new EAxis?(EAxis.PrimaryX));
            if (quantityType != GraphParamsViewModel.YAxisDataChannel)
                return;
            OnGraphAxisChanged(new EAxis?(EAxis.PrimaryY));
        }

        public void UpdateTestToleranceLimit(BindableRangeAnnotationViewModel rangeAnnotationExtendedViewModel, bool removed = false)
        {
            // With IncludeInAllTest, every record not already pointing at this annotation's data
            // is given it as its tolerance limit.
            if (!removed)
            {
                if (rangeAnnotationExtendedViewModel.IncludeInAllTest)
                {
                    Model.TestRecord[] records = _test.TestRecords.Where(p => !ReferenceEquals(p.ToleranceLimit, rangeAnnotationExtendedViewModel?.Data)).ToArray();
                    if (records.Any())
                        records.ForEach(p => p.ToleranceLimit = rangeAnnotationExtendedViewModel?.Data);
                }
                else
                {
                    // Otherwise, records outside the annotation's list that still point at this
                    // data lose it, and then every listed record is given it.
                    Model.TestRecord[] array = _test.TestRecords.Where(p => !rangeAnnotationExtendedViewModel.TestRecords.Contains(p) && ReferenceEquals(p.ToleranceLimit, rangeAnnotationExtendedViewModel?.Data)).ToArray();
                    if (array.Any())
                        array.ForEach(p => p.ToleranceLimit = null);
                    rangeAnnotationExtendedViewModel.TestRecords.ForEach(p => p.ToleranceLimit = rangeAnnotationExtendedViewModel?.Data);
                }
            }
            else
            {
                // On removal, the limit is cleared from all records, or only from the listed ones,
                // depending on IncludeInAllTest.
                ICollection<Model.TestRecord> source = rangeAnnotationExtendedViewModel.IncludeInAllTest ? (ICollection<Model.TestRecord>)_test.TestRecords.ToArray() : (ICollection<Model.TestRecord>)rangeAnnotationExtendedViewModel.TestRecords;
                if (!source.Any())
                    return;
                source.ForEach(p => p.ToleranceLimit = null);
            }
        }

        private void OnEnableSecondarySeries(bool enabled) => SelectedTestRecords.ForEach(p => p.EnableSecondaryReadings(enabled));

        private void OnCopyTestRecordsCommand()
        {
            if (SelectedTestRecords == null)
                return;
            string empty = string.Empty;
            // Builds tab-separated text: a header of Status, one localized name per result column
            // and Note, then one line per selected record. For example, two result columns give
            // "Status, R1, R2, Note" separated by tabs and ending in CRLF.
            string str = empty + "LOCResult_Status".GetLocalizedString() + "\t";
            DisplayResultCollection resultCollection = Test.CalculatedResultManager.ResultCollection;
            for (int index = 0; index < resultCollection.Count; ++index)
            {
                string localizedString = IDToLocalizedStringConverter.GetLocalizedString("LOCResult_", resultCollection[index].ColumnConfig.GivenName);
                str = str + localizedString + "\t";
            }
            string text = str + "LOCResult_Note".GetLocalizedString() + "\r\n";
            foreach (TestRecordViewModel selectedTestRecord in SelectedTestRecords)
            {
                if (selectedTestRecord != null)
                {
                    // Each row begins with the record's test result, followed by its result values
                    // in collection order.
                    text = text + selectedTestRecord.TestRecord.TestResult.ToString() + "\t";
                    for (int index = 0; index < selectedTestRecord.TestRecord.ResultCollection.Count; ++index)
                    {
                        IDisplayResult displayResult = selectedTestRecord.TestRecord.ResultCollection[index];
                        object obj = displayResult.ResultValue;
                        // String results are looked up as localized text with the "LOCMain_"
                        // prefix, and the raw value is kept when the lookup comes back blank.
                        if (displayResult.ResultValueType == TypeCode.String && obj is string)
                        {
                            obj = IDToLocalizedStringConverter.GetLocalizedString("LOCMain_", obj.ToString());
                            if (string.IsNullOrWhiteSpace(obj as string))
                                obj = displayResult.ResultValue;
                        }
                        // A null value leaves an empty cell between tabs.
                        text = text + (obj != null ? obj.ToString() : null) + "\t";
                    }
                    text = text + selectedTestRecord.TestRecord.Note + "\r\n";
                }
            }
            // The finished text replaces whatever is on the clipboard.
            Clipboard.SetText(text);
        }

        private void OnDeleteTestRecordCommand()
        {
            // Nothing happens with no selection or when the user does not answer Yes.
            if (SelectedTestRecords == null || this.MessageBoxService.ShowMessage("LOCTest_TestRecordDeleteWarning".GetLocalizedString(), "LOCMain_Test".GetLocalizedString(), MessageButton.YesNo, MessageIcon.Question) != MessageResult.Yes)
                return;
            int recordIndex = -1;
            // The selection is copied to an array because deleting records changes the collections
            // involved.
            TestRecordViewModel[] array = SelectedTestRecords.ToArray();
            for (int index = 0; index < array.Count(); ++index)
            {
                array[index].Remove();
                array[index].UpdateStatus();
                // recordIndex ends as the position of the last removed record at the moment it was
                // removed; it is used below to pick a neighbour.
                recordIndex = TestRecords.IndexOf(array[index]);
                TestRecords.Remove(array[index]);
                // The test model's Remove is called once for each deleted record.
                _test.Remove();
            }
            if (_selectedTestRecords.Any())
            {
                try
                {
                    _selectedTestRecords.ForEach(p => p.TestRecord.UnloadReadings());
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error in unloading readings while deleting records:" + ex.Message);
                }
            }
            _selectedTestRecords.Clear();
            SelectedTestRecord = null;
            // The index is clamped to the new end of the list. For example, with [A,B,C], deleting
            // B (index 1) selects C, and deleting C (index 2) clamps to 1 and selects B.
            if (recordIndex >= TestRecords.Count)
                recordIndex = TestRecords.Count - 1;
            if (recordIndex >= 0)
                SelectedTestRecord = ((TestRecordViewModel)TestRecords[recordIndex]).TestRecord;
            // With no records left, every calculated result is cleared.
            if (TestRecords.Count == 0)
                Test.CalculatedResultManager.ClearAll();
            // Annotations are told which record models were removed, and statistics are
            // recalculated for what remains.
            AnnotationsViewModel.OnTestRecordRemoved(((IEnumerable<TestRecordViewModel>)array).Select(p => p.TestRecord).ToArray());
            ResultViewModel.UpdateStatistics();
            RaisePropertiesChanged("SelectedTestRecord");
            RaisePropertiesChanged("SelectedTestRecords");
        }

        /// <summary>
        /// A cleared image is an empty array: the setup's comparison and copies read Icon as one.
        /// </summary>
        private void OnClearImage() => GeneralInfo.Icon = Array.Empty<byte>();

        /// <summary>
        /// Turning record on opens the auto-run dialog and arms the timer; each tick starts a new
        /// run while record is on and the auto-run model allows it, and otherwise turns record off.
        /// </summary>
        private void OnRecord(bool recordEnabled)
        {
            if (recordEnabled)
            {
                // The auto-run dialog is shown through the named DevExpress dialog service; a null
                // result leaves the timer untouched.
                _autoRunViewModel = AutoRunViewModel.Show(this.GetService<DevExpress.Mvvm.IDialogService>("AutoRunDialogService"));
                if (_autoRunViewModel != null)
                {
                    // The timer is created once with due time -1, so it does not fire until Change
                    // arms it. Its thread-pool callback posts the work to the dispatcher.
                    if (_testRunAutomation == null)
                        _testRunAutomation = new Timer(_ => Dispatcher.BeginInvoke(() =>
                        {
                            if (RecordEnabled && _autoRunViewModel.CanRun())
                                OnStart(true);
                            else
                                RecordEnabled = false;
                        }, Array.Empty<object>()), null, -1, -1);
                    // When idle, the first automatic run starts one second after record mode is
                    // turned on; during a run the timer is disabled, and StopTest rearms it.
                    if (RecordEnabled && !IsRunning)
                        _testRunAutomation.Change(1000, -1);
                    else
                        _testRunAutomation.Change(-1, -1);
                }
            }
        }

        internal void UpdateResultAnnotationRange()
        {
        }

        /// <summary>
        /// The parent view model is passed on to the export, report and result view models.
        /// </summary>
        protected override void OnParentViewModelChanged(object parentViewModel) => AssignParentViewModel(DataExportViewModel, ReportViewModel, ResultViewModel);

        protected override void OnStart(bool? start)
        {
            // Start, pause and resume all do nothing while disconnected or while the test is being
            // edited.
            if (!_communicator.IsConnected || EditTestEnabled)
                return;
            bool? nullable = start;
            // With no value given, the call toggles: idle or paused means start or resume, and
            // running means pause. True only starts or resumes, and does nothing while already
            // running; false always pauses.
            if (nullable.HasValue ? nullable.GetValueOrDefault() : RunningStatus == 0 || RunningStatus == ETestStatus.Pause)
            {
                if (RunningStatus == 0)
                    StartTest();
                else if (RunningStatus == ETestStatus.Pause)
                    ResumeTest();
            }
            else
                PauseTest();
            RaisePropertiesChanged("IsRunning", "CanEditSetup", "RunningStatus");
        }

        /// <summary>
        /// Start depends only on the connection; the checks on data sources and data rate happen
        /// inside StartTest.
        /// </summary>
        protected override bool CanStart(bool? obj) => _communicator.IsConnected;

        protected override void OnStop(bool? stop) => StopTest(stop ?? false, EStopOption.Manual);

        protected override bool CanStop(bool? obj) => IsRunning;

        protected bool CanRecord() => _communicator.IsConnected;

        private bool CanRun()
        {
            // Every data source except time must be provided by one of the connected gauge's data
            // sources.
            return TestDataSources.All(p => p.QuantityType== EQuantity.Time || _communicator.ConnectedDataSources.FirstOrDefault(q => p.QuantityType== q.DataSource.QuantityType) != null);
        }

        private void StartTest()
        {
            try
            {
                RunningStatus = ETestStatus.Start;
                // The last run's record is done with, so a failure before the new record exists
                // rolls back nothing of it.
                ExecutingTestRecord = null;
                // When the gauge lacks a required quantity, the run never begins and the user sees
                // the list of required quantities.
                if (!CanRun())
                {
                    _logger.Error("Couldn't start the test as the required datasources are unavailable in connected gauge " + _test.ConnectedGauge.Model);
                    RunningStatus = ETestStatus.None;
                    ShowGaugeErrorMessage();
                }
                else
                {
                    _logger.Debug($"Initiating Start of the test #{TestRecords.Count + 1}");
                    try
                    {
                        // The polarity check is skipped for cycle tests; otherwise a polarity that
                        // differs from the test direction asks for confirmation, and Cancel ends
                        // the start.
                        if (!(Test is CycleTest) && !_communicator.IsInPositivePolarity((this.Test.Direction == EDirection.Positive)) && this.MessageBoxService.ShowMessage("LOCTest_PolarityWarning".GetLocalizedString(), "LOCMain_Test".GetLocalizedString(), MessageButton.OKCancel, MessageIcon.Warning) != MessageResult.OK)
                        {
                            RunningStatus = ETestStatus.None;
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading the polarity fails, the error is logged and the start carries
                        // on.
                        _logger.Error(ex, "Error occured while retrieving polarity information");
                    }
                    // A data rate above MaxDataRate asks the user; No cancels the start and Yes
                    // goes ahead at the requested rate.
                    if (DataRate > MaxDataRate && this.MessageBoxService.ShowMessage(string.Format("LOCTest_DatarateWarning".GetLocalizedString(), (object)DataRate, (object)MaxDataRate), "LOCMain_Test".GetLocalizedString(), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.No)
                    {
                        RunningStatus = ETestStatus.None;
                    }
                    else
                    {
                        // Everything stored from here until CommitTransaction belongs to one
                        // transaction, which the cancel path and Rollback undo.
                        ForceTestDataSource.BeginTransaction();
                        _logger.Info("Reset the graph X and Y Axis");
                        // Turning off manual zoom lets both axes follow the new run's data.
                        GraphParamsViewModel.PrimaryXAxis.IsManualZoom = false;
                        GraphParamsViewModel.PrimaryYAxis.IsManualZoom = false;
                        _logger.Info("Creating Test Record for this run");
                        // The sequence number is incremented before the record is created, so
                        // every rollback path decrements it again.
                        _executingTestRecord = new TestRecordViewModel(_test.StartNew(ForceTestDataSource, ++_sequenceNo), GraphParamsViewModel)
                        {
                            XQuantityInfo = GraphParamsViewModel.PrimaryXAxis.QuantityInfo,
                            YQuantityInfo = GraphParamsViewModel.PrimaryYAxis.QuantityInfo
                        };
                        // The pre-test dialog appears when questions exist or the setup has
                        // variable data; anything but an explicit OK undoes the record, the
                        // transaction and the number.
                        if (HasPreTestQuestions || HasVariableData())
                        {
                            _logger.Info("Init PreTest Questions");
                            bool? nullable = PreTestQuestionService.ShowDialog(this);
                            if (!nullable.HasValue || !nullable.Value)
                            {
                                _logger.Debug("PreTest Questionier either cancelled or error occured");
                                _logger.Debug("Test Data rollback");
                                _test.Rollback();
                                _executingTestRecord.Ignore();
                                ForceTestDataSource.RollbackTransaction();
                                _executingTestRecord = null;
                                --_sequenceNo;
                                RunningStatus = ETestStatus.None;
                                _logger.Debug("Test rollback completed");
                                return;
                            }
                        }
                        // The record is saved and its reading task started before it joins the
                        // list and becomes the selected record.
                        _executingTestRecord.Save();
                        _logger.Info("Init Reading consumer...");
                        _executingTestRecord.TestRecord.StartReadingTask();
                        TestRecords.Add(_executingTestRecord);
                        SelectedTestRecord = _executingTestRecord.TestRecord;
                        RaisePropertiesChanged("SelectedTestRecord");
                        // When the record's readings finish being written, peaks, status and
                        // results are updated.
                        _executingTestRecord.TestRecord.TestReadingSaveCompleted += TestReadingsWritingCompleted;
                        _logger.Info("Register for readingSink");
                        // The sink registration and the record's Start come before the
                        // communicator starts, so the first readings already have somewhere to go.
                        _readingSink.Register(this);
                        _executingTestRecord.TestRecord.Start();
                        _logger.Info("Start the communication in DC MODE");
                        _communicator.Start(Setup.TestSetupParams.Test);
                        ResultViewModel.RegisterResultCalculations(_executingTestRecord);
                        // The transaction is committed only after the communicator has started and
                        // result calculations are registered.
                        ForceTestDataSource.CommitTransaction();
                        // Status observers hear about the start only after all the steps above
                        // have succeeded.
                        _testStatusEventReceivers.ForEach(p => p.Update(RunningStatus));
                        _logger.Debug("Start Test: Test creation and saving is completed...");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
                _logger.Error(ex, "Error occured while starting the test");
                // If the failure happened before the record existed, only the transaction is
                // rolled back.
                Rollback(_executingTestRecord);
            }
        }

        private void Rollback(TestRecordViewModel executingTestRecord)
        {
            try
            {
                _logger.Debug("Test Data rollback");
                // The test rollback and the sequence decrement happen only when a record had been
                // created.
                if (executingTestRecord != null)
                    _test.Rollback();
                ForceTestDataSource.RollbackTransaction();
                executingTestRecord?.Ignore();
                // Removes the executing record from the list, if it was added, before the field is
                // cleared.
                TestRecords.Remove(_executingTestRecord);
                ExecutingTestRecord = null;
                if (executingTestRecord != null)
                    --_sequenceNo;
                RunningStatus = ETestStatus.None;
                _logger.Debug("Test cleanup completed");
                TestRecordViewModel testRecordViewModel = null;
                // The last remaining record, or none, becomes the selected record.
                if (TestRecords.LastOrDefault() is TestRecordViewModel last)
                    testRecordViewModel = last;
                SelectedTestRecord = testRecordViewModel?.TestRecord;
                RaisePropertiesChanged("SelectedTestRecord");
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Error occured while rolling back the test");
            }
            finally
            {
                // Runs on every path, including a failed rollback, and puts the communicator back
                // into periodic mode with the argument 5.
                _communicator.StartPeriodic(5);
            }
        }

        private void ShowGaugeErrorMessage()
        {
            // Lists the localized names of every non-time quantity the test needs and resets the
            // status to idle.
            this.MessageBoxService.ShowMessage(string.Format("LOCMain_IncompatibleGaugeError".GetLocalizedString(), (object)string.Join(",", TestDataSources.Where(p => p.QuantityType != EQuantity.Time).Select(p => QuantityHelper.QuantityToLocalizedName(p.QuantityType)))), "LOCMain_Test".GetLocalizedString(), MessageButton.OK, MessageIcon.Hand);
            RunningStatus = ETestStatus.None;
        }

        private void TestReadingsWritingCompleted(object sender, EventArgs e)
        {
            // Notifications from records that are not test records, or that were rolled back, are
            // ignored.
            if (!(sender is Model.TestRecord testRecord) || testRecord.IsIgnored)
                return;
            _test.UpdatePeakRegisters();
            _test.UpdateTestRecordStatus();
            _test.UpdateLastUsedDate(ForceTestDataSource);
            // The task is not awaited.
            testRecord.CalculateResults().ConfigureAwait(false);
        }

        private void ShowErrorMessage(Exception ex)
        {
            string messageText = string.Empty;
            // A data-source exception chooses the gauge-mismatch text and any other exception the
            // general running-error text; a command exception overrides either with the
            // gauge-error text.
            messageText = (ex is RALMEFEN.Jallatix.Devices.Exception.DataSourceException ? "LOCTest_GaugeMismatchError" : "LOCTest_TestRunningError").GetLocalizedString();
            if (ex is RALMEFEN.Jallatix.Devices.Exception.CommandException)
                messageText = "LOCTest_TestRunGaugeError".GetLocalizedString();
            this.MessageBoxService.ShowMessage(messageText, "LOCMain_Test".GetLocalizedString(), MessageButton.OK, MessageIcon.Hand);
        }

        private void PauseTest()
        {
            RunningStatus = ETestStatus.Pause;
            _communicator.Pause();
        }

        private void ResumeTest()
        {
            RunningStatus = ETestStatus.Resume;
            _communicator.Resume();
        }

        private EPeak GetOverloadPeak(PeakReading[] readings)
        {
            EPeak overloadPeak = EPeak.None;
            // With exactly two non-null registers, the register at index 0 having the larger
            // magnitude means tension, otherwise compression; for example, -12 against 5 gives
            // tension, and equal magnitudes give compression. Any other input gives None.
            if (readings.Count() == 2 && readings[0] != null && readings[1] != null)
                overloadPeak = Math.Abs(readings[0].Reading) > Math.Abs(readings[1].Reading) ? EPeak.Tension : EPeak.Compression;
            return overloadPeak;
        }

        private void StopTest(bool appClosing, EStopOption stopReason)
        {
            try
            {
                // The communicator steps run only when a run is in progress; the notifications and
                // the queueing below run in any case.
                if (RunningStatus != 0)
                {
                    _logger.Debug("Initiating Stop Test #{0}", TestRecords.Count);
                    _communicator.Stop();
                    _logger.Debug("Deregistering EventSink #{0}", TestRecords.Count);
                    _readingSink.Deregister(this);
                    _logger.Debug("Retrieving Peak Register values");
                    if (_communicator.IsConnected)
                    {
                        try
                        {
                            try
                            {
                                // Waits 100 ms after stopping before the peak registers are read.
                                Thread.Sleep(100);
                                PeakReading[] peakRegisters = _communicator.GetPeakRegisters();
                                if (peakRegisters != null)
                                {
                                    // After an overload, the register of the overloaded direction
                                    // is cleared: index 0 for tension and index 1 for compression.
                                    // The other peak is still stored.
                                    if (stopReason == EStopOption.Overload)
                                    {
                                        EPeak overloadPeak = GetOverloadPeak(peakRegisters);
                                        if (overloadPeak != 0)
                                        {
                                            int index = overloadPeak != EPeak.Tension ? 1 : 0;
                                            peakRegisters[index] = null;
                                        }
                                    }
                                    _executingTestRecord.UpdatePeakRegisters(peakRegisters);
                                    _logger.Debug("Updated Peak register successfully");
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Error occured while retrieving Peak Register values");
                            }
                        }
                        finally
                        {
                            // Periodic mode is restored even when reading the peaks fails.
                            _communicator.StartPeriodic(5);
                        }
                    }
                    _test.StopTest(stopReason);
                }
                RaisePropertiesChanged("TestParameters");
                _logger.Debug("Stop Test TaskCompleted for #{0}", TestRecords.Count);
                _testStatusEventReceivers.ForEach(p => p.Update(ETestStatus.Stop));
                if (!appClosing)
                {
                    UpdateResultAnnotationRange();
                    // Automatic export is queued only when the application is not closing.
                    _postTestRunActions.Add(p => DataExportViewModel.AutoExport(_executingTestRecord));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while stopping the Test", ex);
            }
            // The status reset is queued whether or not the steps above threw, so the UI leaves
            // running mode only once the queue runs.
            _postTestRunActions.Add(p =>
            {
                RunningStatus = ETestStatus.None;
                RaisePropertiesChanged("IsRunning");
                RaisePropertiesChanged("CanEditSetup");
            });
            // With no results to calculate, the queue runs now; otherwise it waits for the
            // calculation status event.
            if (!_executingTestRecord.HasResults)
                ExecutePostTestRunMethods();
            if (!_recordEnabled)
                return;
            // In record mode, the next run is scheduled after the auto-run delay; for example, a 3
            // second delay arms a one-shot timer of 3000 ms.
            _testRunAutomation.Change(_autoRunViewModel.DelayInSeconds * 1000, -1);
        }

        private void ExecutePostTestRunMethods()
        {
            if (_postTestRunActions.Count <= 0)
                return;
            _logger.Debug("Executing Post test run methods");
            // Each action is posted to the dispatcher and the list is emptied at once; the
            // executing record is read when each action runs, not when it was queued.
            _postTestRunActions.ForEach(p => Application.Current.Dispatcher.BeginInvoke(() => p(_executingTestRecord), new object[0]));
            _postTestRunActions.Clear();
        }

        private void OnGaugeConnection(object sender, GaugeUpdatedEventArgs e)
        {
            // The new gauge is stored on the test and passed to the current setup, if one exists.
            _test.ConnectedGauge = e.Gauge;
            _logger.Debug("Updating gauge details for test parameters");
            Test.CurrentTestSetup?.OnGaugeAttached(e.Gauge);
            _logger.Debug($"{Gauge} update for the test is completed...");
        }

        private void RemoveResultAnnotations(IForceResult result)
        {
            string name = result.Configuration.GetCombinedUniqueName(Test.TestID);
            // Only the non-user-defined range annotation with this result's combined name is
            // removed; user annotations with the same name stay.
            BindableRangeAnnotationViewModel annotationViewModel = _testSpecificAnnotations.FirstOrDefault(p => p is BindableRangeAnnotationViewModel && !p.IsUserDefined && p.Name == name) as BindableRangeAnnotationViewModel;
            if (annotationViewModel != null)
                _testSpecificAnnotations.Remove(annotationViewModel);
            // Each record also drops its own annotation for this result configuration.
            TestRecords.ForEach(p => ((TestRecordViewModel)p).RemoveAnnotation(result.Configuration as ResultValueConfig));
        }

        private void OnLimitReached(Amount value, EStopOption stopCondition)
        {
            _logger.Debug($"{stopCondition} Reached @ {value}");
            // Limit events that arrive while no run is active are logged and otherwise ignored.
            if (!IsRunning)
                return;
            _executingTestRecord.TestRecord.OnLimitReached(value);
            StopTest(false, stopCondition);
        }

        protected virtual void OnLanguageChangedEvent(object sender, LanguageChangedEventArgs e) => RaisePropertiesChanged("SupportedResults");

        public bool HasVariableData() => TestParameters.HasVariableData();

        internal void Load(ProgressViewModel testLoadProgressExtendedViewModel, CancellationToken ct)
        {
            try
            {
                if (ct.IsCancellationRequested)
                    return;
                // Each cancellation check returns early and leaves whatever was loaded so far.
                _test.Load(ForceTestDataSource, TestInfo, false);
                _logger.Debug("Loaded Test Setup Information");
                DataTable testRecords = ForceTestDataSource.GetTestRecords(_test.TestID);
                _logger.Debug("Getting TestRecord table successfull");
                // Ignored rows still count here, so the numbering of new runs continues after
                // every stored row.
                _sequenceNo = testRecords.Rows.Count;
                // Only rows that are not ignored are shown, so progress is measured against this
                // smaller count.
                int recordCount = testRecords.Select("TestStatus <> 'Ignore'").Length;
                string progressFormat = "LOCTest_LoadRecordContent".GetLocalizedString();
                _logger.Debug("Loading Test Record initiated-------");
                foreach (DataRow dataRow in (InternalDataCollectionBase)testRecords.Rows)
                {
                    if (ct.IsCancellationRequested)
                        break;
                    if (!(dataRow["TestStatus"].ToString() == "Ignore"))
                    {
                        Model.TestRecord testRecord = _test.LoadTestRecord(ForceTestDataSource, dataRow);
                        _logger.Debug($"TestRecord {testRecord.TestID} is completed");
                        TestRecordViewModel recordViewModel = new TestRecordViewModel(testRecord, GraphParamsViewModel);
                        ResultViewModel.RegisterResultCalculations(recordViewModel);
                        _logger.Debug($"TestRecordViewModed for record{testRecord.TestID} is completed");
                        // Records are added to the bound list on the dispatcher, one at a time and
                        // synchronously.
                        Application.Current.Dispatcher.Invoke(() => TestRecords.Add(recordViewModel));
                        // Progress is reported after every tenth record; for example, 25 records
                        // report 40% at 10 and 80% at 20, with no report at 25.
                        if (TestRecords.Count % 10 == 0)
                        {
                            int loadedCount = TestRecords.Count;
                            testLoadProgressExtendedViewModel.Update((double)loadedCount / (double)recordCount * 100.0, string.Format(progressFormat, loadedCount, recordCount));
                        }
                    }
                }
                if (ct.IsCancellationRequested)
                    return;
                // Annotations, report, export and the current setup are loaded only after the
                // records, and the last record is then selected.
                LoadAnnotations(ForceTestDataSource);
                ReportViewModel.Load();
                _logger.Debug("ReportViewModel is loaded");
                DataExportViewModel.Load();
                _logger.Debug("DataExportViewModel is loaded");
                _test.AssignCurrentSetup(ForceTestDataSource);
                _logger.Debug("Assigning Current Test Setup");
                if (TestRecords.Count > 0)
                    SelectedTestRecord = (TestRecords.Last() as TestRecordViewModel).TestRecord;
                ResultViewModel.TestLoadCompleted();
                UpdateResultLimitAnnotation(Test.Results);
                _logger.Debug("Updating Results are successfull....");
                GraphParamsViewModel?.Load();
                _logger.Debug("Loading Graph params is successfull....");
                ResultViewModel.UpdateStatistics();
                _logger.Debug("Statistics Updated....");
                GraphParamsViewModel?.ZoomExtents();
                _logger.Debug("Graph Resized to fit...");
            }
            catch (Exception ex)
            {
                // Load failures are logged and not rethrown; the records loaded so far stay in the
                // list.
                _logger.Error("Unable to load test file : " + ex.Message);
            }
        }

        private void LoadAnnotations(ForceTestDataSource forceDataSources)
        {
            // The model loads the stored annotations, and each one gets the current axis
            // quantities before its view model is built.
            _test.LoadAnnotations(forceDataSources);
            foreach (IAnnotationModel annotationModel in _test.UserDefinedAnnotations)
            {
                annotationModel.XQuantityInfo = this.GraphParamsViewModel?.PrimaryXAxis.QuantityInfo;
                annotationModel.YQuantityInfo = GraphParamsViewModel?.PrimaryYAxis.QuantityInfo;
                // The view models are posted asynchronously, so they can reach the collection
                // after Load has moved on.
                Application.Current.Dispatcher.BeginInvoke(() =>
                {
                    IDataPointAnnotationProxyViewModel pointAnnotationProxyViewModel = null;
                    if (annotationModel is RangeAnnotationModel)
                    {
                        BindableRangeAnnotationViewModel rangeAnnotationViewModel = new BindableRangeAnnotationViewModel(annotationModel);
                        // Range annotations also apply their tolerance limits to records as they
                        // are created.
                        UpdateTestToleranceLimit(rangeAnnotationViewModel, false);
                        pointAnnotationProxyViewModel = rangeAnnotationViewModel;
                    }
                    else if (annotationModel is ILineAnnotationModel)
                        pointAnnotationProxyViewModel = new LineResultAnnotationViewModel(annotationModel);
                    else
                        pointAnnotationProxyViewModel = new ResultAnnotationViewModel(annotationModel);
                    _testSpecificAnnotations.Add(pointAnnotationProxyViewModel);
                }, Array.Empty<object>());
            }
        }

        private void StopTest(string logMessage, EStopOption stopReason)
        {
            // Ignored when no run is active, so repeated gauge events stop a run only once.
            if (!IsRunning)
                return;
            _logger.Info(logMessage);
            StopTest(false, stopReason);
        }

        internal void Unload()
        {
            try
            {
                _logger.Debug("Begin UnloadTest for test: {0}", GeneralInfo.Name);
                // Report, graph and export settings are saved before the test itself unloads.
                ReportViewModel.Save();
                GraphParamsViewModel.Save();
                DataExportViewModel.Save();
                _test.UnloadTest(ForceTestDataSource);
                // Bound collections are cleared on the dispatcher; the selected records are
                // unloaded before the selection list is emptied.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    TestRecords.Clear();
                    _graphAnnotationCollection.Clear();
                    _testSpecificAnnotations.Clear();
                    _selectedTestRecords?.ForEach(p => p.Unload());
                    SelectedTestRecords?.Clear();
                });
                _graphAnnotationCollection.GraphParamsViewModel = null;
                // The graph handlers added in ResetGraphParams are removed before the graph
                // reference is dropped.
                _graphParamsViewModel.AxisChanged -= GraphParamsViewModel_AxisChanged;
                GraphParamsViewModel.GraphParameters.UnitChanged -= GraphParameters_UnitChanged;
                _graphParamsViewModel = null;
                _logger.Debug("End of UnloadTest for test: {0}", GeneralInfo.Name);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while unloading {0}", ex.Message);
            }
        }

        void IReceiver<IReadingPacket[]>.Update(IReadingPacket[] readings)
        {
            // Readings are dropped when there is no record, when the record has stopped, or while
            // the run is paused.
            if (_executingTestRecord == null || _executingTestRecord.HasStopped || RunningStatus == ETestStatus.Pause)
                return;
            _executingTestRecord.AppendReadings(readings);
        }

        public void EndSetup()
        {
            try
            {
                // Results, annotations and graph parameters are saved in that order, and any
                // failure is logged without being rethrown.
                ResultViewModel.EndSetup();
                AnnotationsViewModel.Save();
                GraphParamsViewModel?.Save();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured while saving result, annotation and graph parameters after test creation");
            }
        }

        internal void SaveTestInfo() => SaveTestInfo(ForceTestDataSource);

        internal void SaveTestInfo(ForceTestDataSource ftDataSource)
        {
            // General info is saved first, then the modified setup and then the annotations, all
            // against the same data source.
            SaveGeneralInfo(ftDataSource);
            Test.SaveModifiedTestSetup(ftDataSource, true);
            Test.SaveAnnotations(ftDataSource);
        }

        /// <summary>
        /// A null data source falls back to this test's own data source.
        /// </summary>
        internal void SaveGeneralInfo(ForceTestDataSource ftDataSource) => _test.SaveGeneralInfo(ftDataSource ?? ForceTestDataSource, TestInfo.Name);

        internal void LoadTestInfo(
          DataRow dRow,
          ForceTestDataSource forceTestDataSource,
          DataSourceDescriptor[] dataSources)
        {
            _test.LoadTestInfo(dRow, forceTestDataSource, dataSources);
            _test.GetTestCount(ForceTestDataSource);
        }

        internal TestRecordViewModel[] MapToTestRecordViewModel(
          params Model.TestRecord[] testRecords)
        {
            // Records that have no view model in TestRecords are skipped, so the result can be
            // shorter than the input; a null input gives null.
            if (testRecords == null)
                return null;
            List<TestRecordViewModel> recordViewModelList = new List<TestRecordViewModel>();
            foreach (Model.TestRecord testRecord in testRecords)
            {
                TestRecordViewModel recordViewModel = TestRecords.FirstOrDefault(p => ((TestRecordViewModel)p).TestRecord == testRecord) as TestRecordViewModel;
                if (recordViewModel != null)
                    recordViewModelList.Add(recordViewModel);
            }
            return recordViewModelList.ToArray();
        }

        internal TestViewModel CloneSetup(bool isTemplate, ForceTestDataSource ftDataSource)
        {
            // The copy takes the selected record's setup, or the current setup with no record
            // selected.
            Model.Test forTest = TestProvider.Instance.GetTestInstance(TestInfo, _settings);
            forTest.CopyFrom(_test, SelectedTestRecord, isTemplate);
            // The copy shares this instance's owner, reading sink, communicator, result manager
            // and statistics, and it uses the given data source or this test's own.
            return new TestViewModel(_owner, forTest, _readingSink, _communicator, Test.ResultManager, ResultViewModel.StatisticsViewModel, ftDataSource ?? ForceTestDataSource, _settings);
        }

        internal void Delete() => _test.Delete(ForceTestDataSource);

        internal void DisplayAnnotationErrorMessage(string error) => this.MessageBoxService.ShowMessage(error, "LOCMain_AnnotationTitle".GetLocalizedString(), MessageButton.OK, MessageIcon.Hand);

        public void OnGaugeDisconnected()
        {
            // Any status other than None is stopped as an abort before the command states are
            // requeried.
            if (RunningStatus != ETestStatus.None)
                StopTest(false, EStopOption.Abort);
            CommandManager.InvalidateRequerySuggested();
        }

        public void OnReadingReceived(IReadingPacket[] readings) => ((IReceiver<IReadingPacket[]>)this).Update(readings);

        public void OnLimitReached(Amount value) => OnLimitReached(value, EStopOption.Limit);

        /// <summary>
        /// Reports the packet's time; a gauge-side limit is recorded with a different stop option
        /// from a software limit.
        /// </summary>
        public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge) => OnLimitReached(limitValue?.Time, limitOnGauge ? EStopOption.GaugeLimit : EStopOption.Limit);

        public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge)
        {
            // Break events that arrive while no run is active are ignored.
            if (!IsRunning)
                return;
            _logger.Debug($"{(direction== EPeak.Tension ? "Tension" : "Compression")} break detected @{breakValue.Time}");
            _executingTestRecord.TestRecord.OnBreakDetected(direction, breakValue, breakOnGauge);
            StopTest("Received gauge break event. Sending STOP Test...", breakOnGauge ? EStopOption.GaugeBreak : EStopOption.Break);
        }

        public void OnOverloaded() => StopTest("Received gauge overload event. Sending STOP Test...", EStopOption.Overload);

        /// <summary>
        /// Whether a TCM is connected decides which stop option records the automatic stop.
        /// </summary>
        public void OnTestAutoStopped() => StopTest("Received test stopped event from gauge. Sending STOP Test...", _communicator.TcmConnected ? EStopOption.TcmStop : EStopOption.GaugeStop);

        public void OnError(EResponseError error)
        {
            // The stop happens before the message box, which is shown synchronously on the
            // dispatcher.
            StopTest($"Received test run error due to {error}", EStopOption.Abort);
            Dispatcher.Invoke(() =>
            {
                string messageText = "LOCMain_BurstError".GetLocalizedString();
                this.MessageBoxService.ShowMessage(messageText, "Communication", MessageButton.OK, MessageIcon.Hand);
            });
        }

        public IDataPointAnnotationProxyViewModel[] GetReportAnnotations(
          params int[] testRowId)
        {
            if (testRowId != null)
            {
                // Keeps visible annotations that apply to every record, marked by a null record
                // list, or to at least one of the requested row ids.
                List<IDataPointAnnotationProxyViewModel> annotations = _testSpecificAnnotations.Where(p => p.IsVisible && (p.TestRecords == null || p.TestRecords.FirstOrDefault(q => testRowId.Contains(q.TestRowID)) != null)).ToArray().ToList();
                // Adds the calculated result annotations of each record whose row id was
                // requested.
                foreach (TestRecordViewModel testRecordViewModel in TestRecords.Where(recordVM => testRowId.Contains(((TestRecordViewModel)recordVM).TestRecord.TestRowID)).Select(recordVM => recordVM as TestRecordViewModel).ToArray())
                {
                    if (testRecordViewModel.CalculatedResultAnnotations.Any())
                        annotations.AddRange(testRecordViewModel.CalculatedResultAnnotations.ToArray());
                }
                return annotations.ToArray();
            }
            // A null id array gives null rather than an empty array.
            return null;
        }

        /// <summary>
        /// The setup edited is the test's current one, which the next run takes, not the setup of
        /// the run selected last.
        /// </summary>
        public void BeginSetup(ETestCreation testOption)
        {
            // Clearing the selection makes Setup fall back to the test's current setup.
            SelectedTestRecord = null;
            ResultViewModel.BeginSetup(testOption);
        }

        /// <summary>
        /// The same Load call that the full Load method makes, but with the last argument set to
        /// true.
        /// </summary>
        internal void LoadSetup() => this._test.Load(this.ForceTestDataSource, this.TestInfo, true);
    }
}
