/*
 * Models one force test run: it takes live readings from gauge callbacks, streams them to the
 * database on a background consumer, tracks the run's status, and drives result calculation,
 * tolerance evaluation and the pass/fail verdict. OnReadingReceived puts each drive reading both
 * in the in-memory collection and on a blocking queue, which SaveToFTDatabase drains in timed
 * batches over its own connection. Setting the status to Stop runs OnTestStopped, which starts
 * tolerance evaluation, feeds break, limit and sample values into the ForceResultData and
 * completes the readings. Calculations run on worker tasks and land in OnResultUpdated, which
 * stores each value and updates the shared result manager. Readings and results are stored under
 * TestRowID, which Save or Load assigns, and Load rebuilds a stored run whose readings
 * LoadReadings or GetReadings fetch later.
 */
namespace AltaRo.Framework.Model
{
    using AltaRo.Common;
    using AltaRo.Communication;
    using AltaRo.Framework.Enums;
    using RALMEFEN.Jallatix.Devices.Enums;
    using RALMEFEN.Jallatix.Devices.Helpers;
    using RALMEFEN.ResultManager;
    using RALMEFEN.ResultManager.Force;
    using RALMEFEN.Test.Common;
    using RALMEFEN.Devices;
    using ForceTestResults;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using System.Windows.Media;
    using StandardUnits;
    using TypedUnits;
    using RALMEFEN.Jallatix.Devices;
    using Trace = System.Diagnostics.Trace;
    using ServiceStack;
    using System.Collections.Specialized;

    public class TestRecord : ExtendedViewModelBase, IStringConvertible, IForceMeasuringEvents, IDataProvider<IGaugeReading>
    {
        /// <summary>
        /// Period of the timer that sets _writeFlag. A batch is flushed at most about once per this
        /// many milliseconds, and only when a reading arrives after the tick.
        /// </summary>
        private const int DB_EXEC_INTERVAL_MS = 1000;

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so OnResultUpdated calls from every test record share one lock and store their
        /// results one at a time.
        /// </summary>
        private static object _objectSync = new object();
        /// <summary>
        /// Static as well; it covers only the start of a calculation in UpdateResult, because the
        /// calculation itself continues on a worker task after the lock is released.
        /// </summary>
        private static object _objUpdateResultSync = new object();
        private readonly int _testID;
        /// <summary>
        /// The constructor sets this from DateTime.Now and Load overwrites it with the stored
        /// CreatedDate; CreatedOn is rebuilt from it on every read.
        /// </summary>
        private long _startedTicks;
        /// <summary>
        /// Backing field of TestStatus. Ignore writes it directly so that the setter's side effects
        /// are skipped.
        /// </summary>
        private ETestStatus _testStatus;
        private EStopOption _stopReason;
        private bool? _testResult;
        /// <summary>
        /// In-memory readings for this run. OnReadingReceived fills it during a live run,
        /// LoadTestReadings fills it from the database, and UnloadReadings empties it.
        /// </summary>
        private ForceGaugeReadingCollection _readings;
        private bool _isOverlaid = false;
        private string _note;
        private ICalculatedResultManager _calcCalculatedResultManager;
        private Task _testReadingsConsumer;
        /// <summary>
        /// Producer is OnReadingReceived and consumer is SaveToFTDatabase; CompleteAdding, as
        /// called in Ignore, ends the consumer's loop after the queue drains.
        /// </summary>
        private BlockingCollection<IGaugeReading> _testReadingsQ;
        /// <summary>
        /// Written by the timer thread and cleared by the consumer after each flush attempt.
        /// </summary>
        private bool _writeFlag = false;
        /// <summary>
        /// Created at the start of SaveToFTDatabase and disposed at its end; WriteReadings uses
        /// only this source.
        /// </summary>
        private ForceTestDataSource _ftds;
        /// <summary>
        /// Parent record ID passed on when the record, its pre-test question links and its selected
        /// results are saved.
        /// </summary>
        private int _parentID;
        /// <summary>
        /// Source used by the UI side for saving the record, note, status, peaks and results state
        /// and for loading. It is null until the internal constructor assigns it.
        /// </summary>
        private ForceTestDataSource _forceTestDataSource;
        /// <summary>
        /// Break time in milliseconds, parsed from the stored record by Load. Load and
        /// LoadTestReadings use it to rebuild BreakDetectedValue.
        /// </summary>
        private int _breakInterval;
        /// <summary>
        /// Input for result calculation, holding peak registers, break and limit values and sample
        /// parameters. Its CalculationCompleted event is wired to OnResultUpdated.
        /// </summary>
        private ForceResultData _forceResultData;
        private EDirection _direction = EDirection.Unknown;
        private RangeLimit _toleranceLimit;
        private System.Timers.Timer _dbExecuteTimer = new System.Timers.Timer();
        /// <summary>
        /// True for a live run. Load clears it, LoadTestReadings sets it again and UnloadReadings
        /// clears it; it decides whether IsValidRun is recomputed and where
        /// GetTimedReadingOrDefault looks.
        /// </summary>
        private bool _isLoaded = true;
        /// <summary>
        /// A single slot, so only one EvaluateToleranceLimit body runs at a time per record.
        /// </summary>
        private readonly SemaphoreSlim _toleranceEvaluationLock = new SemaphoreSlim(1, 1);
        private Color _color;
        private float _thickness = 1;
        private string _lineDashArray;
        /// <summary>
        /// Replaced by every GetCancellationToken call, so it always holds the source of the most
        /// recently started calculation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by the current token's cancel callback and reset by GetCancellationToken;
        /// OnResultUpdated checks it before storing and before publishing.
        /// </summary>
        private bool _cancelResultCalculation;
        private bool _isValidRun;

        public event EventHandler<EventArgs<CalculatedResult>> ResultAdded;
        public event EventHandler<EventArgs<EResultStatus>> ResultCalculationStatusChanged;
        public event EventHandler TestReadingSaveCompleted;
        public event EventHandler<bool?> TestResultChanged;
        public event EventHandler OverlayChanged;

        /// <summary>
        /// UpdateSampleInfo, UpdateResultCalculationParameters or Load sets this, and
        /// UpdateSampleInfoResults shows it as a sample column.
        /// </summary>
        public Amount SampleInfo { get; private set; }
        public ForceGaugeReadingCollection Readings => _readings;
        /// <summary>
        /// Null means no verdict. Every set raises both the property change and TestResultChanged,
        /// even when the value is unchanged.
        /// </summary>
        public bool? TestResult
        {
            get => _testResult;
            private set
            {
                _testResult = value;
                RaisePropertiesChanged(nameof(TestResult));
                TestResultChanged?.Invoke(this, value);
            }
        }
        public bool IsWithinToleranceLimit { get; private set; }
        /// <summary>
        /// -1 means no data source ID is known. It is taken from the first enabled active data
        /// source or from the stored GaugeID, and InsertGaugeInformation queries only when it is
        /// above -1.
        /// </summary>
        public int GaugeId { get; private set; } = -1;
        /// <summary>
        /// This setter and the Color and LineDashArray setters push the new look to the database
        /// through OnSeriesAppearanceChanged before notifying. Load writes the backing fields
        /// directly, so restoring a run saves nothing.
        /// </summary>
        public float Thickness
        {
            get => _thickness;
            set
            {
                _thickness = value;
                OnSeriesAppearanceChanged();
                RaisePropertiesChanged(nameof(Thickness));
            }
        }
        /// <summary>
        /// The setter also rewrites the "Color" default result. In the private constructor
        /// _forceTestDataSource is still null, so the first colour set there saves nothing.
        /// </summary>
        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnSeriesAppearanceChanged();
                RaisePropertiesChanged(nameof(Color));
            }
        }
        public string Description { get; set; }
        public TestSetupParams TestSetupParams => TestSetup.TestSetupParams;
        /// <summary>
        /// Each read copies the setup's results into a new array.
        /// </summary>
        public IForceResult[] Results => TestSetup.Results.ToArray();
        public PreTestQuestion[] PreTestQuestions => TestSetup.PreTestQuestions.ToArray();
        public ITestSetup TestSetup { get; private set; }
        public PreTestAnswerCollection Answers { get; internal set; }
        /// <summary>
        /// OnTestStatusChanged runs on the caller's thread before the notifications are dispatched,
        /// so stop handling starts before the UI sees the new status.
        /// </summary>
        public ETestStatus TestStatus
        {
            get => _testStatus;
            private set
            {
                var oldValue = _testStatus;
                _testStatus = value;
                OnTestStatusChanged(oldValue, value);
                DispatcherInvoke(() => RaisePropertiesChanged(nameof(TestStatus)));
                DispatcherInvoke(() => RaisePropertiesChanged(nameof(IsIgnored)));
            }
        }
        /// <summary>
        /// Rebuilt from _startedTicks on every read. After Load it reflects the stored creation
        /// time.
        /// </summary>
        public DateTime CreatedOn => new DateTime(_startedTicks);
        public int TestID => _testID;
        public IGaugeReading BreakDetectedValue { get; internal set; }
        public Amount LimitValue { get; internal set; }
        /// <summary>
        /// Start, Pause and Resume count as running and Stop and Ignore as stopped; any other
        /// status is neither.
        /// </summary>
        public bool IsRunning => (_testStatus == ETestStatus.Start) || (_testStatus == ETestStatus.Pause) || (_testStatus == ETestStatus.Resume);
        public bool HasStopped => (_testStatus == ETestStatus.Stop) || (_testStatus == ETestStatus.Ignore);
        public bool IsValidRun
        {
            get => _isValidRun;
            private set => SetProperty(ref _isValidRun, value);
        }
        /// <summary>
        /// Both flags read StopReason, which Stop sets only after it has changed the status.
        /// </summary>
        public bool IsAborted => _stopReason == EStopOption.Abort;
        public bool IsManualStop => _stopReason == EStopOption.Manual;
        public string Name => $"Test#{_testID}";
        public bool IsOverlaid
        {
            get => _isOverlaid;
            set
            {
                _isOverlaid = value;
                RaisePropertiesChanged(nameof(IsOverlaid));
                OnOverlayChanged();
            }
        }
        /// <summary>
        /// A new array on every read; GetReadings reads it several times per call.
        /// </summary>
        public IGaugeReading[] TestReadings => _readings.ToArray();
        /// <summary>
        /// Asks the result manager on every read, so the answer follows results added or removed
        /// since the last read.
        /// </summary>
        public bool HasCalculatedResult => _calcCalculatedResultManager.GetTestResults(this).FirstOrDefault(p => p is CalculatedResult) != null;
        public DisplayResultCollection ResultCollection => _calcCalculatedResultManager.GetTestResults(this);
        public ICalculatedResultManager CalculatedCalculatedResultManager => _calcCalculatedResultManager;
        public BlockingCollection<IGaugeReading> TestReadingsQ => _testReadingsQ;
        public int TestRowID { get; private set; }
        public Gauge Gauge { get; set; }
        public bool IsIgnored => (TestStatus == ETestStatus.Ignore);
        public bool IsLoaded => _isLoaded;
        /// <summary>
        /// The setter saves straight away through SaveNote under TestRowID; Load fills _note
        /// directly so that reading a stored note does not write it back.
        /// </summary>
        public string Note
        {
            get => _note;
            set
            {
                _note = value;
                RaisePropertiesChanged(nameof(Note));
                SaveNote();
            }
        }
        /// <summary>
        /// These four peak properties read _forceResultData, which UpdatePeakRegisterResult fills
        /// during a run and Load fills from stored values.
        /// </summary>
        public float? ExtensionAtNegativeDirectionPeakRegister => _forceResultData.ExtensionAtNegativeDirectionPeakRegister;
        public float? ExtensionAtPositiveDirectionPeakRegister => _forceResultData.ExtensionAtPositiveDirectionPeakRegister;
        public float? NegativeDirectionPeakRegister => _forceResultData.NegativeDirectionPeakRegister;
        public float? PositiveDirectionPeakRegister => _forceResultData.PositiveDirectionPeakRegister;
        /// <summary>
        /// Assigning a limit moves the LimitChanged subscription to it and re-evaluates a stopped
        /// run through OnUpdateToleranceLimit.
        /// </summary>
        public RangeLimit ToleranceLimit
        {
            get => _toleranceLimit;
            set
            {
                var oldLimit = _toleranceLimit;
                _toleranceLimit = value;
                OnUpdateToleranceLimit(oldLimit, _toleranceLimit);
                RaisePropertiesChanged(nameof(ToleranceLimit));
            }
        }
        public RALMEFEN.Test.Common.DataSourceDescriptor[] DataSources { get; set; }

        public ForceTestDataSource DbDataSource => _forceTestDataSource;

        public string LineDashArray
        {
            get => _lineDashArray;
            set
            {
                _lineDashArray = value;
                OnSeriesAppearanceChanged();
                RaisePropertiesChanged(nameof(LineDashArray));
            }
        }

        /// <summary>
        /// SetProperty stores the value and notifies. It takes no part in OnTestStatusChanged.
        /// </summary>
        public EStopOption StopReason { get => _stopReason; set => SetProperty(ref _stopReason, value); }

        /// <summary>
        /// Does nothing until a data source exists. It saves the series look, then copies the new
        /// colour into the "Color" default result; any failure is logged at debug level and
        /// swallowed.
        /// </summary>
        private void OnSeriesAppearanceChanged()
        {
            if (_forceTestDataSource != null)
            {
                try
                {
                    _forceTestDataSource.UpdateTestGraphAppearance(this);
                    DisplayResultCollection displayResults = _calcCalculatedResultManager.GetTestResults(this);
                    if (displayResults != null && displayResults.Any())
                    {
                        // "Color" is the unique name given to that column in InsertDefaultResults.
                        IDisplayResult configResult = displayResults.FirstOrDefault(p => p.ColumnConfig.UniqueName == "Color");
                        if (configResult != null)
                        {
                            (configResult as DefaultResult).ResultValue = _color;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "Error occured while saving color and thickness of the series");
                }
            }
        }

        /// <summary>
        /// Rebuilds Answers with one answer per setup question, each bound to TestRowID and the
        /// data source, so TestRowID must already be set, as Load does first.
        /// </summary>
        private void LoadPretestAnswers()
        {
            _logger.Debug("Begin - Load Pre-test answers");
            Answers.Clear();
            foreach (var item in this.TestSetup.PreTestQuestions)
            {
                PreTestAnswer ans = new PreTestAnswer(item, TestRowID, _forceTestDataSource);
                Answers.Add(ans);
            }
            _logger.Debug("End - Load Pre-test asnwers");
        }

        /// <summary>
        /// Sets up state shared by every record. It picks the colour from settings, or else a
        /// bright colour indexed by testID - 1, so test 1 gets index 0 and test 3 gets index 2. It
        /// subscribes to result additions and removals, registers handlers on each existing result
        /// and creates ForceResultData with its completion hooked to OnResultUpdated.
        /// </summary>
        private TestRecord(int testID, EDirection direction, ITestSetup setup, ICalculatedResultManager calculatedResultManager, GeneralSettings settings)
        {
            _direction = direction;
            _testID = testID;
            _startedTicks = DateTime.Now.Ticks;
            _readings = new ForceGaugeReadingCollection();
            TestSetup = setup;
            _calcCalculatedResultManager = calculatedResultManager;
            Answers = new PreTestAnswerCollection(setup.PreTestQuestions);
            Color = settings.IsCustomColor ? ColorProvider.FromRGB(settings.LineColor) : ColorProvider.GetBrightColor(testID-1);
            TestSetup.Results.CollectionChanged += Results_CollectionChanged;
            RegisterResults(TestSetup.Results);
            _forceResultData = new ForceResultData(_testID, this, setup.TestSetupParams.DataSources);
            _forceResultData.CalculationCompleted += OnResultUpdated;
        }

        /// <summary>
        /// Adds the queue, data source and gauge to the base state, then inserts the default result
        /// columns unless noDefaultResults is set.
        /// </summary>
        internal TestRecord(int testID, int parentID, EDirection direction, ITestSetup setup, Gauge gauge, ICalculatedResultManager resultManager, ForceTestDataSource forceTestDataSource, GeneralSettings settings, bool noDefaultResults = false) : this(testID, direction, setup, resultManager, settings)
        {
            _direction = direction;
            _parentID = parentID;
            _testReadingsQ = new BlockingCollection<IGaugeReading>();
            _forceTestDataSource = forceTestDataSource;
            Gauge = gauge;
            if(Gauge != null && Gauge.ActiveDataSources != null)
            {
                // Only the first enabled active data source counts; with none enabled GaugeId
                // stays -1 and the gauge columns show N/A.
                var enabledDataSource = this.Gauge.ActiveDataSources.FirstOrDefault(p => p.IsEnabled);
                if (enabledDataSource != null)
                {
                    GaugeId = enabledDataSource.Id;
                }
            }
            if (!noDefaultResults)
            {
                InsertDefaultResults(direction);
            }
        }
        
        /// <summary>
        /// Runs on the task started by StartReadingTask and uses its own ForceTestDataSource and
        /// connection, separate from _forceTestDataSource used by the UI side.
        /// </summary>
        private void SaveToFTDatabase()
        {
            _ftds = new ForceTestDataSource();

            // The timer starts before the connection opens. Ticks that arrive early only set the
            // flag, because no reading has been buffered yet.
            _dbExecuteTimer.AutoReset = true;
            _dbExecuteTimer.Interval = DB_EXEC_INTERVAL_MS;
            _dbExecuteTimer.Elapsed += DbExecuteTimer_Elapsed;
            _dbExecuteTimer.Enabled = true;
            _ftds.SetConnection();

            // The buffer is owned by this thread and grows past its initial capacity if flushes
            // fail.
            var readings = new List<IGaugeReading>(1000);

            // The outer loop only ends once CompleteAdding has been called and the queue drained;
            // GetConsumingEnumerable blocks while the queue is empty, so readings are buffered
            // until a timer tick or until adding completes.
            while (!_testReadingsQ.IsCompleted)
            {
                foreach (var reading in _testReadingsQ.GetConsumingEnumerable())
                {
                    readings.Add(reading);
                    // The timer sets _writeFlag once a second, so readings are committed in
                    // batches roughly every DB_EXEC_INTERVAL_MS, checked only when a new reading
                    // arrives; a failed batch stays in the list and is retried with the next
                    // flush.
                    if (_writeFlag)
                    {
                        WriteReadings(readings);
                        _writeFlag = false;

                    }
                }
                Thread.Sleep(1);
            }
            // The final flush is tried up to ten times because WriteReadings keeps the list on
            // failure; after that the remaining readings are only logged by count.
            var success = false;
            // Each attempt reuses the same buffer, so a partial failure never drops readings
            // between attempts.
            for (var writettl = 0; writettl < 10; writettl++)
            {
                success = WriteReadings(readings);
                if (success)
                    break;
            }
            _logger.Debug($"SaveToFTDatabase - finished readings, thread={Thread.CurrentThread.ManagedThreadId}, succeeded={success}");
            if (!success)
            {
                _logger.Debug($"SaveToFTDatabase - failed to write: {readings.Count}");
            }
            _ftds.CloseConnection();
            _ftds.Dispose();
            _dbExecuteTimer.Enabled = false;
            // Raised only after the consumer has drained and closed its own connection, so
            // TestReadingSaveCompleted means the readings have been written or given up on.
            OnTestReadingsSaved();
        }

        /// <summary>
        /// Writes the whole buffer under TestRowID in one transaction, so a batch is stored
        /// entirely or not at all. It returns false after rolling back on any error.
        /// </summary>
        private bool WriteReadings(List<IGaugeReading> readings)
        {
            // An empty batch counts as success so the retry loop ends without opening a
            // transaction.
            if (readings.Count == 0)
            {
                return true;
            }
            try
            {
                _ftds.BeginTransaction();

                foreach (var reading in readings)
                {
                    _ftds.SaveTestReading(TestRowID, reading);
                }

                _ftds.CommitTransaction();
                // The buffer is cleared only after commit, so a rollback leaves every reading in
                // place for the next attempt.
                readings.Clear();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"WriteReadings - Failed to write readings: {ex.Message}");
                _ftds.RollbackTransaction();
                return false;
            }
        }
        /// <summary>
        /// Runs on a timer thread; it only raises the flag and never touches the buffer, which
        /// belongs to the consumer thread.
        /// </summary>
        private void DbExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _writeFlag = true;
        }

        /// <summary>
        /// Stores the in-memory reading count rather than the number actually written, logs any
        /// failure, and then raises TestReadingSaveCompleted in every case.
        /// </summary>
        private void OnTestReadingsSaved()
        {

            try
            {
                _forceTestDataSource.UpdateReadingsCount(this, _readings.Count);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured while updating the reading count");
            }

            TestReadingSaveCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tolerance evaluation is started without waiting, so parameter update and readings
        /// completion go ahead while it runs.
        /// </summary>
        private void OnTestStopped()
        {
            _ = EvaluateToleranceLimit().ConfigureAwait(false);
            UpdateResultCalculationParameters();
            _readings.OnCollectionCompleted();
        }

        /// <summary>
        /// For each removed setup result, drops the display result whose column config is the same
        /// object, then recomputes the verdict without re-evaluating tolerance.
        /// </summary>
        private async void RemoveResults(IForceResult[] result)
        {
            if (result != null)
            {
                var displayResults = _calcCalculatedResultManager.GetTestResults(this);
                if (displayResults != null)
                {
                    for (int i = 0; i < result.Count(); i++)
                    {
                        var displayResult = displayResults.FirstOrDefault(p => p.ColumnConfig == result[i].Configuration);
                        if (displayResult != null)
                        {
                            _calcCalculatedResultManager.RemoveResult(displayResult);
                        }
                    }
                    await UpdateResultStatus(false);
                }
            }
        }

        /// <summary>
        /// Every call adds a new pair of handlers, so a result registered twice would be calculated
        /// twice per event.
        /// </summary>
        private void RegisterResults(IEnumerable<IForceResult> results)
        {
            foreach (var result in results)
            {
                // Each event takes a fresh token, which also becomes the one
                // CancelResultCalculation cancels.
                result.ResultPropertyChanged += async (s, e) => await OnResultPropertyChanged(s as IForceResult);
                result.DependencyChanged += async (s, e) => await OnDependencyChanged(s as IForceResult);
            }
        }

        private async Task OnDependencyChanged(IForceResult result)
        {
            await CalculateResults(GetCancellationToken(), result);
        }

        private async Task OnResultPropertyChanged(IForceResult result)
        {
            await CalculateResults(GetCancellationToken(), result);
        }

        /// <summary>
        /// Only additions and removals are handled; other collection actions leave the registered
        /// results as they are.
        /// </summary>
        private void Results_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Results added during a run are not registered or calculated here; that
                    // happens once the run ends.
                    if (!IsRunning)
                    {
                        var results = e.NewItems.Cast<IForceResult>().ToArray();
                        RegisterResults(results);
                        // The calculation is started and not awaited.
                        CalculateResults(GetCancellationToken(), results).ConfigureAwait(false);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Removal is applied whether or not the run is in progress.
                    RemoveResults(e.OldItems.Cast<IForceResult>().ToArray());
                    break;
            }
        }

        /// <summary>
        /// Get the time range for which the calculation has to be done via the dependent result.
        /// </summary>
        private void GetResultTimeRange(IForceResult result, out Amount start, out Amount end)
        {
            start = null;
            end = null;
            IForceResult effectiveResult = result;

            // A dependent result is calculated over the time range of the result it depends on,
            // not its own.
            if (result.HasDependency)
            {
                var dependentResult = TestSetup.Results.FirstOrDefault(p => p == result.Dependency);
                // If the dependency is not found in the setup, the result's own range is used
                // instead.
                if (dependentResult != null)
                    effectiveResult = dependentResult;
            }

            // Start and end are ordered so a range entered backwards still yields start <= end;
            // both stay null when the range is off or incompatible, meaning the full run.
            var calculationRange = ((ResultValueConfig)effectiveResult.Configuration).CalculationRange;
            if (calculationRange != null && calculationRange.IsEnabled && calculationRange.IsCompatible())
            {
                start = calculationRange.Start.Amount < calculationRange.End.Amount ? calculationRange.Start.Amount : calculationRange.End.Amount;
                // For example, a range entered as 8 s to 3 s gives start 3 s and end 8 s.
                end = calculationRange.Start.Amount < calculationRange.End.Amount ? calculationRange.End.Amount : calculationRange.Start.Amount;
            }
        }
        /// <summary>
        /// Raises Calculating for a non-empty list and runs the results one after another on a
        /// single pool task, checking the token between them. A continuation then recomputes the
        /// verdict and raises Completed unless the token was cancelled. Because the continuation is
        /// itself async, the awaited task finishes when the continuation reaches its first await
        /// rather than when the status update ends.
        /// </summary>
        private async Task CalculateResults(CancellationToken token, params IForceResult[] results)
        {
            if (results == null)
                return;
            if (results.Any())
            {
                ResultCalculationStatusChanged?.Invoke(this, new EventArgs<EResultStatus>(EResultStatus.Calculating));
            }
            try
            {
                await Task.Run(() =>
                {
                    for (int i = 0; i < results.Count(); i++)
                    {
                        if (token.IsCancellationRequested)
                            break;

                        // Null entries are skipped; UpdateResult can pass a null dependent result
                        // here.
                        if (results[i] == null)
                            continue;

                        Amount start;
                        Amount end;
                        GetResultTimeRange(results[i], out start, out end);
                        CalculateResult(results[i], start, end);
                    }
                }, token).ContinueWith(async p =>
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    _logger.Debug($"Result Monitoring completed for Test#{_testID}");
                    await UpdateResultStatus(false);
                    ResultCalculationStatusChanged?.Invoke(this, new EventArgs<EResultStatus>(EResultStatus.Completed));
                }, token);
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, $"Error occured while calculating the result for test-{TestID}");
            }
            finally
            {
                // Cancelled is reported here only if the token was cancelled before the method got
                // past its await.
                if (token.IsCancellationRequested)
                {
                    ResultCalculationStatusChanged?.Invoke(this, new EventArgs<EResultStatus>(EResultStatus.Cancelled));
                }
            }
        }

        private void CalculateResult(IForceResult result, Amount start, Amount end)
        {
            // Only NoDependentResult is pushed here by hand; other outcomes are expected to arrive
            // through CalculationCompleted.
            if (result.Calculate(_forceResultData, start, end) == EResultError.NoDependentResult)
            {
                // The result's own current value is passed with an empty calculation ID, and
                // OnResultUpdated stores NaN if no calculation item is found for it.
                OnResultUpdated(this, new ResultCalculationEventArgs(result.Result, Guid.Empty));
            }
        }

        /// <summary>
        /// Acts only when the status really changes. Setting the same status again still notifies
        /// through the setter but does nothing here, and any exception is logged and swallowed.
        /// </summary>
        private void OnTestStatusChanged(ETestStatus oldValue, ETestStatus value)
        {
            try
            {
                if (oldValue != value)
                {
                    // Stop triggers tolerance evaluation, parameter update and completion of the
                    // readings; Ignore also counts as stopped but skips that work.
                    if (HasStopped && value != ETestStatus.Ignore)
                    {
                        OnTestStopped();
                    }
                    // _isLoaded is false while a saved run is being reloaded, so IsValidRun is
                    // then taken from the stored reading count in Load rather than from the empty
                    // _readings.
                    if (_isLoaded)
                    {
                        DispatcherInvoke(() =>
                        {
                            // A run is valid only when it has stopped and holds at least one
                            // reading; with zero readings TestResult stays null.
                            IsValidRun = HasStopped && _readings.Count > 0;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error occured while storing the BreakDetectorvalue @ OnTestStatusChanging");
            }
        }

        private async Task EvaluateToleranceLimit()
        {
            // Serialises evaluations, since stop, reload and limit edits can each start one and
            // all write IsWithinToleranceLimit.
            await _toleranceEvaluationLock.WaitAsync();
            try
            {
                var toleranceLimit = ToleranceLimit;
                // With no tolerance limit the run is treated as within tolerance, so only the
                // per-result pass flags decide the outcome.
                IsWithinToleranceLimit = toleranceLimit == null;
                if (toleranceLimit == null)
                    return;

                // The quantity comes from the start value's unit and is used for the end value as
                // well.
                var quantity = StandardUnits.UnitTypeMapper.FromUnitType(toleranceLimit.Start.Unit.UnitType);
                var start = toleranceLimit.Start.Amount;
                var end = toleranceLimit.End.Amount;

                float min;
                float max;

                // Time limits are compared in milliseconds, other quantities in their default base
                // unit, to match the stored readings the range query checks.
                if (quantity == EQuantity.Time)
                {
                    // For example, a limit of 1 s to 3 s is checked as 1000 to 3000 milliseconds.
                    min = Convert.ToSingle(Convert.ToDecimal(start.ConvertedTo(TimeUnits.MilliSecond).Value));
                    max = Convert.ToSingle(Convert.ToDecimal(end.ConvertedTo(TimeUnits.MilliSecond).Value));
                }
                else
                {
                    min = Convert.ToSingle(Convert.ToDecimal(start.ConvertedTo(QuantityHelper.GetDefaultBaseUnit(quantity)).Value));
                    max = Convert.ToSingle(Convert.ToDecimal(end.ConvertedTo(QuantityHelper.GetDefaultBaseUnit(quantity)).Value));
                }

                // Swapped so a limit entered as 10..5 checks the same band as 5..10.
                if (min > max)
                {
                    var tmp = min;
                    min = max;
                    max = tmp;
                }

                // The range check runs on a pool thread against the readings stored under
                // TestRowID, not against the in-memory collection.
                IsWithinToleranceLimit = await Task.Run(() => _forceTestDataSource.InToleranceRange(TestRowID, quantity.ToString(), min, max));
            }
            finally
            {
                _toleranceEvaluationLock.Release();
            }
            
        }

        /// <summary>
        /// Each call replaces the token source, so CancelResultCalculation only cancels the latest
        /// calculation; earlier ones keep their own tokens.
        /// </summary>
        private CancellationToken GetCancellationToken()
        {
            _cancelResultCalculation = false;
            _cancellationTokenSource = new CancellationTokenSource();
            // OnResultUpdated checks this flag, so a cancel stops results from being stored or
            // shown even if a calculation is still running.
            _cancellationTokenSource.Token.Register(() => _cancelResultCalculation = true);
            return _cancellationTokenSource.Token;
        }

        /// <summary>
        /// An amount whose unit type matches the gram's is converted to grams; any other is
        /// converted to the base unit BaseUnits gives for its unit.
        /// </summary>
        private Amount ToBaseUnit(Amount sampleInfo)
        {
            return sampleInfo.Unit.UnitType == MassUnits.Gram.UnitType
                ? sampleInfo.ConvertedTo(MassUnits.Gram)
                : sampleInfo.ConvertedTo(BaseUnits.GetBaseUnit(sampleInfo.Unit));
        }

        /// <summary>
        /// Does nothing when SampleInfo is null. The localized parameter name is both the column's
        /// unique name and its caption, so each update replaces that one column.
        /// </summary>
        private void UpdateSampleInfoResults(ETestParameter testParameter)
        {
            if (SampleInfo != null)
            {
                var resultName = LanguageManagerBase.GetLocalizedString($"LOCTest_{testParameter}");
                _calcCalculatedResultManager.UpdateResults(this, new IDisplayResult[]
                {
                    new DefaultResult()
                    {
                        ColumnConfig = new ResultConfigBase(resultName, resultName, true),
                        ResultValue = SampleInfo.ToString(),
                        ResultType = EResultType.Sample,
                        ResultValueType = TypeCode.String
                    }
                });
            }
        }

        /// <summary>
        /// Builds the fixed columns in order: SNo, Color, Started on, then Direction (except for
        /// peel and friction setups), StartAt, Speed and StopAt where enabled, then gauge model and
        /// serial number. It then registers the whole set with the result manager as this record's
        /// entry.
        /// </summary>
        internal void InsertDefaultResults(EDirection direction)
        {
            _logger.Debug("Insert default results");
            List<IDisplayResult> defaultResults = new List<IDisplayResult>();

            #region ######### Test Index ########

            DefaultResult resultTestIndex = new DefaultResult() { ColumnConfig = new ResultConfigBase("SNo", "SNo", true), ResultValue = _testID, ResultType = EResultType.Default, ResultValueType = TypeCode.Int32 };
            defaultResults.Add(resultTestIndex);

            #endregion

            #region ######### Color ########        

            DefaultResult resultColor = new DefaultResult() { ColumnConfig = new ResultConfigBase("Color", "Color", true), ResultValue = this.Color, ResultType = EResultType.Default, ResultValueType = TypeCode.Object };
            defaultResults.Add(resultColor);

            #endregion

            #region ######### Started On Time ########

            DefaultResult resultStartedTime = new DefaultResult() { ColumnConfig = new ResultConfigBase("Started on", "Started on", true), ResultValue = this.CreatedOn, ResultType = EResultType.Default, ResultValueType = TypeCode.DateTime };
            defaultResults.Add(resultStartedTime);

            #endregion

            #region ######### Clockwise/CounterClockwise ########
            if (!(TestSetupParams is PeelTestSetupParams || TestSetupParams is FrictionTestSetupParams))
            {
                var dirValue = string.Empty;
                if(TestSetupParams.DataSources.FirstOrDefault(p=>p.QuantityType == EQuantity.Force) != null)
                {
                    // With a Force data source, Positive gives "Compression" and any other
                    // direction, Unknown included, gives "Tension". Without one the pair is
                    // "Clockwise" and "CounterClockwise".
                    dirValue = direction == EDirection.Positive ? "Compression" : "Tension";
                }
                else
                {
                    dirValue = direction == EDirection.Positive ? "Clockwise" : "CounterClockwise";
                }
                DefaultResult resultDirection = new DefaultResult()
                {
                    ColumnConfig = new ResultConfigBase("Direction", "Direction", true),
                    ResultValue = dirValue,
                    ResultType = EResultType.Default,
                    ResultValueType = TypeCode.String
                };
                defaultResults.Add(resultDirection);
            }
            #endregion

            #region ######### Start Load ########
            if (TestSetupParams.StartLimit.IsEnabled)
            {
                DefaultResult resultStartAt = new DefaultResult()
                {
                    ColumnConfig = new ResultConfigBase("StartAt", "Start At", true),
                    ResultValue = TestSetupParams.StartLimit.LimitValue,
                    ResultType = EResultType.Default,
                    ResultValueType = TypeCode.String
                };
                defaultResults.Add(resultStartAt);
            }
            #endregion

            #region ######### Extension Speed ########
            // The column is shown when the setup has extension, and its value is the StartLimit's
            // Speed.
            if (TestSetupParams.HasExtension)
            {
                DefaultResult resultspeed = new DefaultResult()
                {
                    ColumnConfig = new ResultConfigBase("Speed", "Speed", true),
                    ResultValue = TestSetupParams.StartLimit.Speed,
                    ResultType = EResultType.Default,
                    ResultValueType = TypeCode.String
                };
                defaultResults.Add(resultspeed);
            }
            #endregion
            #region ######### Stop Load ########

            if (TestSetupParams.StopLimit.IsEnabled)
            {
                DefaultResult resultStopAt = new DefaultResult()
                {
                    ColumnConfig = new ResultConfigBase("StopAt", "Stop At", true),
                    ResultValue = TestSetupParams.StopLimit.LimitValue,
                    ResultType = EResultType.Default,
                    ResultValueType = TypeCode.String
                };
                defaultResults.Add(resultStopAt);
            }
            _logger.Debug("Add gauge information");
            #endregion
            InsertGaugeInformation(defaultResults);
            _logger.Debug("Adding gauge information completed");
            _calcCalculatedResultManager.AddTestRecordEntry(this, defaultResults);
            _logger.Debug("Added test record entry with default results");
        }

        /// <summary>
        /// Model and serial default to "N/A". They are replaced by the MNo and SNo columns of the
        /// first returned row; a failed lookup is logged and the defaults are kept.
        /// </summary>
        private void InsertGaugeInformation(List<IDisplayResult> defaultResults )
        {
            string model = "N/A", serialNo = "N/A";
            try
            {
                if(GaugeId > -1)
                {
                    var gaugeInfo = _forceTestDataSource.GetDataSourceInfo(GaugeId);
                    if(gaugeInfo.Rows.Count > 0)
                    {
                        model = gaugeInfo.Rows[0]["MNo"].ToString();
                        serialNo = gaugeInfo.Rows[0]["SNo"].ToString();
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Debug(ex, "Error occured while extracting gauge information for the test record");
            }

            DefaultResult IGaugeModel = new DefaultResult()
            {
                ColumnConfig = new ResultConfigBase("DeviceModel", "GaugeModel", true),
                ResultValue = model,
                ResultType = EResultType.Gauge,
                ResultValueType = TypeCode.String
            };
            defaultResults.Add(IGaugeModel);

            DefaultResult IGaugeSNo = new DefaultResult()
            {
                ColumnConfig = new ResultConfigBase("DeviceSerialNo", "GaugeSNo", true),
                ResultValue = serialNo,
                ResultType = EResultType.Gauge,
                ResultValueType = TypeCode.String
            };
            defaultResults.Add(IGaugeSNo);
        }

        /// <summary>
        /// Turns each pre-test answer into a result column keyed by question text plus answer type,
        /// so a Boolean question "Calibrated?" becomes "Calibrated?Boolean" with the value "Yes" or
        /// "No". Numeric answers are typed Double and all others String, and nothing is sent when
        /// there are no answers.
        /// </summary>
        internal void UpdatePreTestInfoResults()
        {
            _logger.Debug("Update pre-test info results");
            List<IDisplayResult> defaultResults = new List<IDisplayResult>();
            if (Answers.Count > 0)
            {
                foreach (var ans in Answers)
                {
                    object answer = ans.Answer;

                    if (ans.Question.AnswerDataType == EPreTestAnswer.Boolean)
                    {
                        answer = ((bool)ans.Answer) ? "Yes" : "No";
                    }
                    var uniqueName = $"{ans.Question.Question}{ans.Question.AnswerDataType.ToString()}";
                    DefaultResult ansResult = new DefaultResult()
                    {
                        ColumnConfig = new ResultConfigBase(uniqueName, ans.Question.Question, true),
                        ResultValue = answer,
                        ResultType = EResultType.PreTestQuestion,
                        ResultValueType = ans.Question.AnswerDataType == EPreTestAnswer.Numeric ? TypeCode.Double : TypeCode.String
                    };
                    defaultResults.Add(ansResult);
                }

                _calcCalculatedResultManager.UpdateResults(this, defaultResults.ToArray());
            }
        }

        /// <summary>
        /// Optionally re-runs tolerance evaluation first, then combines the tolerance flag with
        /// every result's pass flag, and stores the verdict both on the property and in the
        /// database.
        /// </summary>
        internal async Task UpdateResultStatus(bool requireToleranceEvaluation)
        {
            _logger.Debug("Begin - Update result status");
            if (requireToleranceEvaluation)
                await EvaluateToleranceLimit();
            // The run passes only if it is within tolerance and every result in its collection
            // passed; one failed result fails the run.
            var testRunPassed = IsWithinToleranceLimit;
            var resultCollection = CalculatedCalculatedResultManager.TestRecordsResultCollections.FirstOrDefault(p => p.TestRecord == this);
            resultCollection?.ForEach(p =>
            {
                testRunPassed = testRunPassed && p.IsPassed;
            });
            // An invalid run gets null rather than false, so it shows neither passed nor failed.
            DispatcherInvoke(() => TestResult = IsValidRun ? (bool?)testRunPassed : (bool?)null);
            // Skipped when no data source is set.
            _forceTestDataSource?.UpdateTestResult(this, TestResult);
        }

        /// <summary>
        /// Recalculates every setup result under a new token, which replaces the one
        /// CancelResultCalculation would cancel.
        /// </summary>
        public async Task CalculateResults() => await CalculateResults(GetCancellationToken(), TestSetup.Results.ToArray());
        /// <summary>
        /// Cancels only the most recent calculation; before any calculation has started this does
        /// nothing.
        /// </summary>
        public void CancelResultCalculation() => _cancellationTokenSource?.Cancel();

        /// <summary>
        /// Keeps only staged packets flagged as drive readings and drops all others. Each kept
        /// reading goes to memory and to the save queue, and adding to the queue after it has been
        /// completed throws.
        /// </summary>
        public void OnReadingReceived(IReadingPacket[] readings)
        {
            for (int i = 0; i < readings.Count(); i++)
            {
                if (readings[i] is StagedReadingPacket reading && reading.IsDriveReading)
                {
                    IGaugeReading packet = new CalculatedGaugeReading(TestID, reading, reading.DriveOffset);
                    _readings.Add(packet);
                    _testReadingsQ.Add(packet);
                }
            }
        }

        /// <summary>
        /// With auto-detection off, the stored limit is the setup's stop limit value; with it on,
        /// it is the value reported here.
        /// </summary>
        public void OnLimitReached(Amount limitValue)
        {
            var stopLimit = TestSetup.TestSetupParams.StopLimit;
            LimitValue = !stopLimit.DriveLimit.AutoDetectionEnabled ? stopLimit.LimitValue.Amount : limitValue;
        }

        /// <summary>
        /// The reported packet's time becomes the limit, so an auto-detected limit is a time
        /// amount.
        /// </summary>
        public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge)
        {
            OnLimitReached(limitValue.Time);
        }

        /// <summary>
        /// The drive offset is taken only when the packet is a staged reading; otherwise it is
        /// null.
        /// </summary>
        public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge)
        {
            BreakDetectedValue = new CalculatedGaugeReading(TestID, breakValue as ReadingPacket, (breakValue as StagedReadingPacket)?.DriveOffset);
        }

        public void OnOverloaded()
        {
        }

        public void OnTestAutoStopped()
        {
        }

        public void OnError(EResponseError error)
        {
        }

        #region The following will include the actions to be taken once a respective event has been occured

        /// <summary>
        /// The value set here survives only when the setup has variable data. Otherwise
        /// UpdateResultCalculationParameters replaces it with the setup's sample value.
        /// </summary>
        public void UpdateSampleInfo(ETestParameter testParameter, Amount value)
        {
            SampleInfo = value;
        }

        /// <summary>
        /// Copies break and limit values into the calculation data, then uses only the first sample
        /// info entry. Its value is converted to base units under its parameter key and shown as a
        /// column.
        /// </summary>
        public void UpdateResultCalculationParameters()
        {
            _forceResultData.BreakDetectedValue = BreakDetectedValue;
            _forceResultData.LimitValue = LimitValue;
            var sampleInfos = TestSetupParams.GetSampleInfo();
            var testParameter = sampleInfos?.FirstOrDefault();
            if (testParameter != null)
            {
                // store the value only if the value type is not variable.
                if (!TestSetupParams.HasVariableData())
                {
                    SampleInfo = testParameter.Value.Value.Amount;
                }
                _forceResultData.TestParameter[testParameter.Value.Key] = ToBaseUnit(SampleInfo);
                UpdateSampleInfoResults(testParameter.Value.Key);
            }
        }

        /// <summary>
        /// Store the result value in the database with thread safe
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="eventArgs">The arguments transfer to the OnResultUpdate event</param>
        public void OnResultUpdated(object sender, ResultCalculationEventArgs eventArgs)
        {
            lock (_objectSync)
            {
                // The match requires both an equal Result and the same Tag, so two results of the
                // same kind stay apart.
                var item = TestSetup.Results.FirstOrDefault(p => Equals(p.Result, eventArgs.Result) && p.Result.Tag == eventArgs.Result.Tag);
                // The calculation item is looked up by the event's calculation ID and the unique
                // name built from it; null means no calculation produced a value.
                var calculationItem = _forceResultData.GetCalculation(eventArgs.CalculationId, eventArgs.Result.GetUniqueName(eventArgs.CalculationId));
                if (item != null)
                {
                    _logger.Debug($"Initiating storing of {item.Configuration.UniqueName} for Test#{_testID}");

                    var columnConfig = item.Configuration as ResultValueConfig;
                    // A fresh connection per call, since this can run on calculation threads at
                    // the same time as the readings writer.
                    var forceTestDataSource = new ForceTestDataSource();
                    forceTestDataSource.SetConnection();
                    try
                    {
                        if (!_cancelResultCalculation)
                        {
                            string resultId = item.Metadata.Id.ToString();
                            int columnId = 0;
                            // A result is registered in the database once; later calls reuse
                            // DbReferenceId.
                            if (item.DbReferenceId <= 0 || item.DbReferenceId == default(int))
                            {
                                // The dependency's database ID is passed along so that a dependent
                                // result's row links to its parent's row.
                                item.DbReferenceId = forceTestDataSource.SaveSelectedResults(item.Metadata.Id, item.Metadata.Name, item.Dependency?.DbReferenceId, _parentID);
                            }
                            // Zero means no column config is stored yet for this result, in which
                            // case the next step saves one.
                            columnId = forceTestDataSource.GetResultColumnConfigID(resultId, item.DbReferenceId);
                            if (columnId == 0 &&columnConfig != null)
                            {
                                forceTestDataSource.SaveResultConfig(columnConfig, resultId, item.DbReferenceId);
                                columnId = columnConfig.ResultColumnConfigID;
                            }

                            columnConfig.ResultColumnConfigID = Convert.ToInt32(columnId);

                            // Zero means this run has no stored value for the column yet.
                            var calculateResultID = forceTestDataSource.GetCalculatedResultID(TestRowID, columnConfig.ResultColumnConfigID);
                            if (calculationItem == null)
                            {
                                // when no calculation is made, post the reading with double.nan as result value
                                calculationItem = new CalculationItem(new Amount(double.NaN, item.Unit), null, null);
                            }
                            // No stored row yet means insert and announce through ResultAdded;
                            // otherwise the existing in-memory result is updated in place.
                            if (calculateResultID == 0)
                            {
                                var calculatedResult = new CalculatedResult()
                                {
                                    ColumnConfig = columnConfig,
                                    TestID = _testID,
                                    ResultValue = string.IsNullOrEmpty(columnConfig.Unit) ?
                                        Convert.ToSingle(calculationItem.Value.Value) : Convert.ToSingle(calculationItem.Value.ConvertedTo(columnConfig.Unit).Value),
                                    ResultValueType = TypeCode.Single,
                                    TimeValue = calculationItem.ReferencePoint != null ? Convert.ToSingle(calculationItem.ReferencePoint.Value) : -1,
                                    ResultType = EResultType.CalculatedResult
                                };
                                SyncResultDependency(item, calculatedResult);
                                forceTestDataSource.SaveCalculatedResult(calculatedResult, TestRowID);

                                // Checked again after the database write, so a value cancelled
                                // mid-way may be stored but is neither shown nor announced.
                                if (!_cancelResultCalculation)
                                {
                                    _calcCalculatedResultManager.UpdateResults(this, calculatedResult);
                                    ResultAdded?.Invoke(this, new EventArgs<CalculatedResult>(calculatedResult));
                                }
                            }
                            else
                            {
                                // The in-memory result is found by the same column config object;
                                // if none exists, only the lookup happens and nothing is updated.
                                var calResult = _calcCalculatedResultManager.GetTestResults(this).FirstOrDefault(p => p.ColumnConfig == item.Configuration) as CalculatedResult;
                                if (calResult != null)
                                {
                                    var calculatedResult = calResult;

                                    calculatedResult.TimeValue = calculationItem.ReferencePoint != null ? Convert.ToSingle(calculationItem.ReferencePoint.Value) : -1;
                                    // A null value is stored as NaN.
                                    calculatedResult.ResultValue = calculationItem.Value == null ? float.NaN : string.IsNullOrEmpty(columnConfig.Unit) ?
            Convert.ToSingle(calculationItem.Value.Value) : Convert.ToSingle(calculationItem.Value.ConvertedTo(columnConfig.Unit).Value);
                                    calculatedResult.ResultValueType = TypeCode.Single;
                                    forceTestDataSource.UpdateCalculatedResult(calculatedResult, TestRowID);
                                    if (!_cancelResultCalculation)
                                    {
                                        _calcCalculatedResultManager.UpdateResults(this, calculatedResult);
                                    }
                                }
                            }
                            _logger.Debug($"Storing of {item.Configuration.UniqueName} for Test#{_testID} is completed");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Couldn't update the OnResultUpdate() for result {(item as IResultMetadata)?.Name} in test run#{TestID}-{TestRowID}");
                    }
                    finally
                    {
                        forceTestDataSource.CloseConnection();
                    }
                }
            }
        }

        /// <summary>
        /// When the result depends on another and its own column has no unit, copies the Unit
        /// property from the dependency's calculated result. Errors are logged and the value is
        /// kept as it is.
        /// </summary>
        private void SyncResultDependency(IForceResult result, CalculatedResult calculatedResult)
        {
            try
            {
                if (result.HasDependency)
                {
                    var dependentResult = _calcCalculatedResultManager.GetTestResults(this).FirstOrDefault(p => p is CalculatedResult && p.ColumnConfig == result.Dependency.Configuration);
                    if (dependentResult != null)
                    {
                        var columnConfig = calculatedResult.ColumnConfig as ResultValueConfig;
                        if (columnConfig != null && !columnConfig.HasUnit)
                        {
                            calculatedResult.SyncResultProperties(dependentResult as CalculatedResult, ResultPropertyChanged.EResultProperty.Unit);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling SyncResultDependency: {0}", ex);
            }
            
        }

        private void OnOverlayChanged()
        {
            OverlayChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Inserts the record and takes its new row ID as TestRowID, then links each setup question
        /// and saves each answer. Reading writes, notes and results all rely on that ID, so this
        /// must run first.
        /// </summary>
        internal void Save()
        {
            //Insert into test table
            TestRowID = _forceTestDataSource.SaveTestRecord(this, _parentID, TestSetup.TestSetupParams.TestSetupParamID, 
                TestSetup.PreTestQuestions.IsRememberAnswersEnabled);
            
            //Insert into lnkRecordPretestQuestion 
            foreach (var item in TestSetup.PreTestQuestions)
            {
                _forceTestDataSource.SaveRecordPretestQuestionLink(_parentID, TestRowID, item.QuestionID);
            }

            //Insert into RecordPreTestTable if any values
            foreach (var item in Answers)
            {
                item.save(_forceTestDataSource, TestRowID);
            }
        }

        internal void StartReadingTask()
        {
            // The consumer runs until the queue is completed and then raises
            // TestReadingSaveCompleted.
            _testReadingsConsumer = Task.Factory.StartNew(() => SaveToFTDatabase());
        }
        #endregion
        /// <summary>
        /// Restores a stored run from its row: appearance, peaks, note, limit, break, sample and
        /// gauge values first, then default columns, answers, stored results and the verdict, and
        /// the status last. Readings are not loaded here; LoadReadings fetches them and sets
        /// IsLoaded again.
        /// </summary>
        internal void Load(DataRow dRow, int rowID)
        {
            _logger.Debug("Begin - Load Test record");
            TestRowID = rowID;
            long createdTicks;
            // A bad or missing CreatedDate leaves the ticks at zero, i.e. DateTime.MinValue.
            long.TryParse(dRow["CreatedDate"].ToString(), out createdTicks);
            _startedTicks = createdTicks;

            var color = dRow["ColorID"].ToString();
            _color = (Color)ColorConverter.ConvertFromString(color);

            // Written to the fields so that loading does not save the look back; a missing
            // thickness becomes 1.
            _thickness = dRow["GraphThickness"] == DBNull.Value ? 1 : Convert.ToSingle(dRow["GraphThickness"]);
            _color = (Color)ColorConverter.ConvertFromString(color);
            _lineDashArray = dRow["LineStyle"]?.ToString();

            float positivePeak;
            // A stored peak that is missing or fails to parse becomes 0, not null.
            float.TryParse(dRow["CPK"].ToString(), out positivePeak);
            _forceResultData.PositiveDirectionPeakRegister = positivePeak;

            float negativePeak;
            float.TryParse(dRow["TPK"].ToString(), out negativePeak);
            _forceResultData.NegativeDirectionPeakRegister = negativePeak;

            float extPositivePeak;
            float.TryParse(dRow["eCPK"].ToString(), out extPositivePeak);
            // Extension peaks are kept as magnitudes, matching ActualExtensionPeak.
            _forceResultData.ExtensionAtPositiveDirectionPeakRegister = Math.Abs(extPositivePeak);

            float extNegativePeak;
            float.TryParse(dRow["eTPK"].ToString(), out extNegativePeak);
            _forceResultData.ExtensionAtNegativeDirectionPeakRegister = Math.Abs(extNegativePeak);

            // Read back as UTF-8 bytes, the same form SaveNote writes.
            _note = dRow["UserComment"] == DBNull.Value ? string.Empty : Encoding.UTF8.GetString((byte[])dRow["UserComment"]);

            // Commas become dots so a value stored with a comma decimal separator still parses.
            LimitValue = dRow["LimitVal"] == DBNull.Value ? null : new Amount(dRow["LimitVal"].ToString().Replace(",", "."));
            
            // A value that fails to parse leaves 0, which the next check still treats as a break
            // time.
            int.TryParse(dRow["BreakInterval"].ToString(), out _breakInterval);
            
            int readingsCount;
            int.TryParse(dRow["ReadingsCount"].ToString(), out readingsCount);
            // Set from the stored count because the readings are not in memory yet.
            IsValidRun = readingsCount > 0;

            if (dRow["SampleInfo"] != DBNull.Value)
            {
                var row = dRow["SampleInfo"]?.ToString();
                SampleInfo = string.IsNullOrEmpty(row) ? null : new Amount(row);
            }

            if (dRow["GaugeID"] != DBNull.Value)
            {
                var gaugeId = dRow["GaugeID"]?.ToString();
                // An empty stored ID keeps -1, so no gauge lookup is made.
                GaugeId = string.IsNullOrEmpty(gaugeId) ? -1 : Convert.ToInt32(gaugeId);
            }

            // A break interval of zero or more gives a break reading built from the stored force
            // at that time in newtons.
            if (_breakInterval >= 0)
            {
                // For example, a break interval of 1500 gives a reading at 1500 ms holding the
                // stored force at that time, in newtons.
                var forceAtInterval = _forceTestDataSource.GetBreakDetectorValue(rowID, _breakInterval, EQuantity.Force);
                BreakDetectedValue = new GaugeReading(TestID, 
                    new Dictionary<string, Amount>() { { ((int)EQuantity.Time).ToString(), new Amount(_breakInterval, TimeUnits.MilliSecond) }, { ((int)EQuantity.Force).ToString(), new Amount(forceAtInterval, ForceUnits.Newton) } });
            }
            InsertDefaultResults(_direction);
            LoadPretestAnswers();
            UpdatePreTestInfoResults();

            // Cleared before results and status are rebuilt, so the status change below does not
            // recompute IsValidRun from the still-empty readings.
            _isLoaded = false;
            LoadCalculatedResults();

            // Not awaited; tolerance is evaluated in the background after the stored results are
            // loaded.
            _ = UpdateResultStatus(true).ConfigureAwait(false);

            UpdateResultCalculationParameters();
            _logger.Debug("End - Load Test record");

            // Status is set last, after results exist; an unparsable value falls back to the enum
            // default.
            ETestStatus status = default;
            Enum.TryParse(dRow["TestStatus"].ToString(), out status);
            // The status setter runs OnTestStatusChanged, so a stored Stop triggers the stop
            // handling for the loaded run.
            TestStatus = status;

            EStopOption stopReason = default;
            Enum.TryParse(dRow["StopReason"].ToString(), out stopReason);
            StopReason = stopReason;
        }

        /// <summary>
        /// Skipped when the setup has no results. Otherwise each stored row becomes a calculated
        /// result shown for this record, with its unit synced from any dependency.
        /// </summary>
        private void LoadCalculatedResults()
        {
            _logger.Debug("Begin - Load calculated results");
            if (TestSetup.Results.Count > 0)
            {
                var calcResults = _forceTestDataSource.GetCalculatedResults(TestRowID);
                foreach (DataRow dRow in calcResults.Rows)
                {
                    int columnID;
                    int.TryParse(dRow["ColumnConfigID"].ToString(), out columnID);
                    // Stored results are matched to the setup by column config ID; rows with no
                    // match are skipped.
                    var trasResult = TestSetup.Results.FirstOrDefault(x => ((x.Configuration as ResultValueConfig).ResultColumnConfigID == columnID));
                    if (trasResult != null)
                    {
                        var columnConfig = trasResult.Configuration as ResultValueConfig; ;
                        // A value that does not parse becomes NaN rather than 0.
                        var resultStatus = float.TryParse(dRow["ResultValue"].ToString(), out float resultVal);
                        float intervalValue;
                        // A missing interval becomes 0.
                        float.TryParse(dRow["Interval"].ToString(), out intervalValue);

                        var calcResult = new CalculatedResult()
                        {
                            ColumnConfig = columnConfig,
                            TestID = _testID,
                            ResultValue = resultStatus ? resultVal : float.NaN,
                            ResultValueType = TypeCode.Single,
                            TimeValue = intervalValue,
                            ResultType = EResultType.CalculatedResult
                        };
                        _calcCalculatedResultManager.UpdateResults(this, calcResult);
                        SyncResultDependency(trasResult, calcResult);
                    }
                }
            }
            _logger.Debug("End - Load calculated results");
        }

        /// <summary>
        /// Reads one column per data source, named after its quantity type, keys the value by the
        /// source's Type and applies the source's unit; a missing or unparsable value becomes 0.
        /// </summary>
        private ReadingPacket RowReadingsToReadingPacket(DataRow dRow)
        {
            List<KeyValuePair<string, Amount>> rows = new List<KeyValuePair<string, Amount>>(DataSources.Length);
            foreach (var item in DataSources)
            {
                float.TryParse(dRow[item.QuantityType.ToString()].ToString(), out float reading);
                rows.Add(new KeyValuePair<string, Amount>(item.Type.ToString(), new Amount(reading, item.Unit)));
            }
            return new ReadingPacket(rows);
        }

        /// <summary>
        /// Fills memory from every stored reading of the row, sets the break reading when one
        /// matches the break time, then completes the collection and marks the record as loaded.
        /// </summary>
        private void LoadTestReadings(int rowID)
        {
            var readings = _forceTestDataSource.LoadTestReading(rowID);
            foreach (DataRow dRow in readings.Rows)
            {
                IGaugeReading reading = new CalculatedGaugeReading(TestID, RowReadingsToReadingPacket(dRow));
                _readings.Add(reading);
            }
            // Zero is treated as no break time here, although Load builds a break reading for
            // zero.
            if (_breakInterval != 0)
                BreakDetectedValue = Readings.FirstOrDefault(x => x.Time == _breakInterval);
            _readings.OnCollectionCompleted();
            _isLoaded = true;
            RaisePropertiesChanged(nameof(SampleInfo));
        }

        /// <summary>
        /// Moves the LimitChanged handler from the old limit to the new one so that edits to the
        /// current limit re-evaluate the run.
        /// </summary>
        private void OnUpdateToleranceLimit(RangeLimit oldLimit, RangeLimit toleranceLimit)
        {
            if (oldLimit != null)
            {
                oldLimit.LimitChanged -= OnToleranceLimitChanged;
            }
            if (toleranceLimit != null)
            {
                toleranceLimit.LimitChanged += OnToleranceLimitChanged;
            }

            // Called directly so a new or removed limit re-evaluates a stopped run straight away.
            OnToleranceLimitChanged(null, null);
        }
        /// <summary>
        /// Runs only for a stopped run and does a full tolerance re-evaluation followed by a
        /// verdict update.
        /// </summary>
        private async void OnToleranceLimitChanged(object sender, EventArgs e)
        {
            if (HasStopped)
            {
                Console.WriteLine($"<------------{TestID}----------->");
                await UpdateResultStatus(true).ConfigureAwait(false);
            }
        }

        private DataTable RetrieveReadings(ForceTestDataSource forceTestDataSource, string query)
        {
            // Only a connection opened here is closed here; a passed-in source stays open for the
            // caller.
            var needToClose = forceTestDataSource == null;
            if (forceTestDataSource == null)
            {
                forceTestDataSource = new ForceTestDataSource();
                forceTestDataSource.SetConnection();
            }

            var rt = forceTestDataSource.ExecuteDBMethod(query);

            if (needToClose)
            {
                forceTestDataSource.CloseConnection();
            }

            return rt;
        }

        private float ActualExtensionPeak(PeakReading gaugePeak, IReadingPacket gaugeOffset)
        {
            float extension = Math.Abs(Convert.ToSingle(gaugePeak.PrimaryExtension.Value));
            if (gaugeOffset != null)
            {
                // With an offset the extension is measured from the last reading's absolute
                // position, e.g. peak 12 mm and offset 2 mm give 10 mm.
                extension = Convert.ToSingle(AmountExtension.Abs(gaugePeak.PrimaryExtension - gaugeOffset.PrimaryExtension).Value);
            }
            return extension;
        }

        /// <summary>
        /// Save the peak registers value to database.
        /// </summary>
        internal void SavePeakRegistersValue()
        {
            try
            {
                _forceTestDataSource.SavePeakRegisters(this);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while SavePeakRegistersValue : " + ex.Message);
            }
            finally
            {
                _logger.Debug("SavePeakRegistersValue End");
            }
        }

        /// <summary>
        /// Persists the current status through the UI-side data source; errors are logged and not
        /// rethrown.
        /// </summary>
        internal void UpdateStatus()
        {
            try
            {
                _forceTestDataSource.UpdateTestStatus(this);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while SavePeakRegistersValue : " + ex.Message);
            }
            finally
            {
                _logger.Debug("UpdateStatus End");
            }
        }

        internal void LoadReadings()
        {
            LoadTestReadings(TestRowID);
        }

        /// <summary>
        /// Frees the in-memory readings. Afterwards GetReadings and GetTimedReadingOrDefault read
        /// from the database instead.
        /// </summary>
        internal void UnloadReadings()
        {
            Readings.Clear();
            _isLoaded = false;
        }

        internal void Ignore()
        {
            // Set on the field, so no status events fire and the stop handling is skipped.
            _testStatus = ETestStatus.Ignore;
            // Unsubscribing and removing the entry takes the run out of result handling and
            // display.
            TestSetup.Results.CollectionChanged -= Results_CollectionChanged;
            _calcCalculatedResultManager.RemoveTestRecordEntry(this);
            if (!_testReadingsQ.IsCompleted)
            {
                // Completing the queue lets the consumer task flush and exit.
                _testReadingsQ.CompleteAdding();
            }
        }

        /// <summary>
        /// Converts the range to whole milliseconds, orders the bounds and clamps negatives to 0.
        /// For example, 5 s to 2 s becomes 2000 to 5000, and 3 s with no end reads from 3000 to the
        /// last reading. Readings in memory are filtered; otherwise they are queried through the
        /// given source, or a temporary one when none is given, and on failure the error is logged
        /// and what was read is returned.
        /// </summary>
        public virtual IGaugeReading[] GetReadings(ForceTestDataSource forceTestDataSource, RangeLimit timeRange)
        {
            int startTime = 0;
            int endTime = 0;

            if (timeRange != null)
            {
                startTime = timeRange.Start == null ? 0 : (int)timeRange.Start.Amount.ConvertedTo(TimeUnits.MilliSecond).Value;
                endTime = timeRange.End == null ? 0 : (int)timeRange.End.Amount.ConvertedTo(TimeUnits.MilliSecond).Value;
            }

            var tempTime = 0;
            // Bounds are swapped only when the end is set; an end of 0 means up to the last
            // reading.
            if (startTime > endTime && endTime > 0)
            {
                tempTime = endTime;
                endTime = startTime;
                startTime = tempTime;
            }
            if (startTime < 0) { startTime = 0; }
            if (endTime < 0) { endTime = 0; }

            // Load - try to use the existing readings
            if (TestReadings.Any())
            {
                if (endTime == 0)
                {
                    endTime = TestReadings.Last().Time;
                }
                // Uses readings in memory when present and goes to the database only when none are
                // loaded.
                return TestReadings.Where(p => p.Time >= startTime && p.Time <= endTime).ToArray();
            }
            // Load - else connect to the database and retrieve the readings.
            else
            {
                var readings = new List<IGaugeReading>();
                var query = string.Empty;
                try
                {
                    if (endTime == 0)
                    {
                        query = string.Format(FTConstants.GetTestReadings, TestRowID);
                    }
                    else
                    {
                        query = string.Format(FTConstants.GetTestReadingsForRange, TestRowID, startTime, endTime);
                    }
                    var dataTable = RetrieveReadings(forceTestDataSource, query);
                    foreach (DataRow dRow in dataTable.Rows)
                    {
                        readings.Add(new CalculatedGaugeReading(TestID, RowReadingsToReadingPacket(dRow)));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Error while GetReadings from DB: {ex.Message} for TimeRange {startTime} to {endTime}");
                }
                return readings.ToArray();
            }
        }

        /// <summary>
        /// Expects at least two entries; a null entry leaves that register null, and extensions are
        /// set only where a peak carries one.
        /// </summary>
        public void UpdatePeakRegisterResult(PeakReading[] peakReadings)
        {
            // Index 0 is the negative direction and index 1 the positive direction.
            _forceResultData.NegativeDirectionPeakRegister = peakReadings[0]?.Reading;
            _forceResultData.PositiveDirectionPeakRegister = peakReadings[1]?.Reading;
            try
            {
                // The last reading's absolute reading serves as the offset for both extension
                // peaks.
                var lastReading = Readings.LastOrDefault() as CalculatedGaugeReading;
                if (peakReadings[0]?.PrimaryExtension != null)
                {
                    _forceResultData.ExtensionAtNegativeDirectionPeakRegister =
                        ActualExtensionPeak(peakReadings[0], lastReading?.AbsoluteReading);
                }
                if (peakReadings[1]?.PrimaryExtension != null)
                {
                    _forceResultData.ExtensionAtPositiveDirectionPeakRegister =
                        ActualExtensionPeak(peakReadings[1], lastReading?.AbsoluteReading);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Errror occurred while extracting the peak readings for extension : " + ex.Message);
            }
        }

        #region Exporting the test logs - CSV Reports
        /// <summary>
        /// Builds one export row of verdict, result columns and note joined by the separator. For
        /// example, with "," it gives "Passed,&lt;results&gt;,&lt;note&gt;" using the localized
        /// words, and an empty verdict when TestResult is null.
        /// </summary>
        public string ToString(string separator, System.Globalization.CultureInfo cultureInfo)
        {
            string rt = string.Empty;
            string testResult = TestResult.HasValue ? TestResult.Value ? LanguageManagerBase.GetLocalizedString("LOCResult_TestPassed") : LanguageManagerBase.GetLocalizedString("LOCResult_TestFailed") : string.Empty;
            var resultCol = CalculatedCalculatedResultManager.TestRecordsResultCollections.FirstOrDefault(p => p.TestRecord == this);
            if (resultCol != null)
            {
                var collection = resultCol.ToString(separator, cultureInfo);
                if (!string.IsNullOrWhiteSpace(collection))
                {
                    // Empty when the run has no result collection, so such runs give no export
                    // row.
                    rt = $"{testResult}{separator}{collection}{separator}{Note}";
                }
            }
            return rt;
        }

        #endregion

        public void Start()
        {
            TestStatus = ETestStatus.Start;
        }

        public void UpdateStaus(ETestStatus status)
        {
            TestStatus = status;
        }

        /// <summary>
        /// The status is set before StopReason, so stop handling in OnTestStatusChanged runs while
        /// StopReason still holds its previous value.
        /// </summary>
        public void Stop(EStopOption stopReason)
        {
            TestStatus = ETestStatus.Stop;
            StopReason = stopReason;
        }

        #region Update the notes in the database
        /// <summary>
        /// Stores the note as UTF-8 bytes under TestRowID.
        /// </summary>
        private void SaveNote()
        {
            var utf8 = Encoding.UTF8.GetBytes(Note);
            _forceTestDataSource.SaveTestRecordNote(utf8, TestRowID);
        }
        #endregion
        /// <summary>
        /// Finds the setup result by column config ID and recalculates it together with the first
        /// result depending on it; when no result matches, nothing is calculated.
        /// </summary>
        internal void UpdateResult(ResultValueConfig resultValueConfig)
        {
            lock (_objUpdateResultSync)
            {
                var resultToCalculate = TestSetup.Results.FirstOrDefault(x => ((x.Configuration as ResultValueConfig).ResultColumnConfigID == resultValueConfig.ResultColumnConfigID));
                if (resultToCalculate!= null)
                {
                    // Also recalculates one result that depends on this one, so it picks up the
                    // new value.
                    var dependentResult = TestSetup.Results.FirstOrDefault(p => p.Dependency !=null && p.Dependency == resultToCalculate);
                    CalculateResults(GetCancellationToken(), resultToCalculate, dependentResult).ConfigureAwait(false);
                }
            }
        }

        internal void SaveBreak()
        {
            _forceTestDataSource.SaveBreak(this);
        }

        internal void SaveLimitVal()
        {
            _forceTestDataSource.SaveLimitValue(this);
        }

        /// <summary>
        /// For a positive time, returns the exact-time reading from memory when loaded or the first
        /// matching stored row otherwise; null when none matches.
        /// </summary>
        internal CalculatedGaugeReading GetTimedReadingOrDefault (int time)
        {
            CalculatedGaugeReading reading = null;
            if (time > 0)
            {
                if(IsLoaded)
                {
                    reading = _readings.FirstOrDefault(p=>p.Time == time) as CalculatedGaugeReading;
                }
                else
                {
                    var rt = _forceTestDataSource.GetTimedTestReading(TestRowID, time);
                    if (rt.Rows.Count > 0)
                    {
                        reading = new CalculatedGaugeReading(TestID, RowReadingsToReadingPacket(rt.Rows[0]));
                    }
                }
            }
            else
            {
                // A time of zero or less gives an all-zero reading in each data source's unit
                // instead of a lookup.
                reading = new CalculatedGaugeReading(TestID, new ReadingPacket(DataSources.Select(p => new KeyValuePair<string, Amount>(((int)p.QuantityType).ToString(), Amount.Zero(p.Unit))).ToArray()));
            }
            return reading;
        }

        /// <summary>
        /// Returns every reading with no range, from memory when present or from the database over
        /// a temporary connection.
        /// </summary>
        public IQueryable<IGaugeReading> All()
        {
            return GetReadings(null, null).AsQueryable();
        }
    }
}
