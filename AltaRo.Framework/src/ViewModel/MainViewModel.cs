/*
 * Main window view model of a WPF app that talks to a measuring gauge, keeps the saved tests and
 * templates, and switches which test is open. The constructor registers force and torque units,
 * builds the reading sink, gauge link, data source and child view models, then loads the standard
 * test kinds and the stored tests on a background task. Gauge changes from configuration or
 * simulation go through OnGaugeUpdated to the live readings, graph settings, the open test and
 * GaugeConnectEvent subscribers. Switching tests goes through the async OnTestChanged, which
 * unloads the old test, hands the one shared GraphParamsViewModel to the new test, and loads it
 * behind a cancellable progress dialog. The test creation wizard reports back through
 * TaskCompleted and sends each outcome to a new, load or import path.
 */
using DevExpress.Mvvm;
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.Properties;
using AltaRo.Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TypedUnits;
using StandardUnits;
using DevExpress.Mvvm.UI;
using NLog;
using RALMEFEN.Devices;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using ICommand = System.Windows.Input.ICommand;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// Overrides NewFile, OnParentViewModelChanged and OnParameterChanged from CommonCommands and
    /// uses its MessageBoxService, ShowNotification and AssignParentViewModel.
    /// </summary>
    public class MainViewModel : CommonCommands
    {
        /// <summary>
        /// One static logger is shared by every instance of the class.
        /// </summary>
        private static NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        private bool _isStartToggle;
        /// <summary>
        /// UI dispatcher from the constructor. LoadTest runs on a background task and uses it to
        /// add to the bound collections.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Built around the shared reading sink. Its Disconnected event is handled by
        /// OnGaugeDisconnected.
        /// </summary>
        internal AltaRo.Communication.JallatixGaugeCommunication _gaugeCommunication;
        private ConfigurationViewModel _configurationViewModel;
        /// <summary>
        /// Templates and stored tests are kept apart. LoadTest sorts each database row into one of
        /// them by its IsTemplate column.
        /// </summary>
        private ObservableCollection<TestViewModel> _testTemplates;
        private ObservableCollection<TestViewModel> _storedTests;
        /// <summary>
        /// One sink is shared by the gauge link, the live readings and every TestViewModel made
        /// here.
        /// </summary>
        internal ReadingSink _readingSink;
        /// <summary>
        /// A single result manager is given to every Test and TestViewModel created by this class.
        /// </summary>
        private ForceTestResults.ForceResultManager _resultManager;
        private TestViewModel _selectedTestViewModel;
        private AltaRo.Framework.Model.ForceTestDataSource _forceTestDataSource;
        private StatisticsViewModel _statisticViewModel;
        /// <summary>
        /// Pending test of the new-file dialog. FillGeneralInfo commits it and then clears it to
        /// null.
        /// </summary>
        private TestViewModel _lastCreatedTestViewModel;
        /// <summary>
        /// Quantity the connected gauge measures. It is Unknown while no gauge or device is known.
        /// </summary>
        private StandardUnits.EQuantity _connectedGaugeQuantity;
        private EDialogOption _selectedPage;
        /// <summary>
        /// Created on first use by InitiateTestLoadProgress, then reused for every later test load.
        /// </summary>
        private ProgressViewModel _testLoadProgressViewModel;
        /// <summary>
        /// Drives CancelLoadCommand's CanExecute. It is false during a revert, so a revert cannot
        /// itself be cancelled.
        /// </summary>
        private bool _canCancelTestLoad;
        /// <summary>
        /// Replaced on each real test change. OnCancelTestLoad cancels whichever source is current.
        /// </summary>
        private CancellationTokenSource _loadTestCancellationToken;
        private TestCreationViewModel _testCreationViewModel;

        /// <summary>
        /// The order of steps matters. Units are registered before anything converts values.
        /// InitDataSources runs before GraphParamsViewModel, LoadAllTest and the first
        /// OnGaugeUpdated, because all three read SupportedDataSources. LoadAllTest returns at
        /// once, so the rest of the constructor runs while tests are still loading.
        /// </summary>
        public MainViewModel(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            // Registers the units of the assembly holding SIUnitTypes first, because InitUnits
            // defines its units as multiples of ForceUnits.Newton and
            // TorqueUnits.NewtonMillimeter.
            TypedUnits.UnitManager.RegisterByAssembly(typeof(SIUnitTypes).Assembly);
            InitUnits();
            IsStartToggle = false;
            _testTemplates = new ObservableCollection<TestViewModel>();
            _storedTests = new ObservableCollection<TestViewModel>();
            // The sink gets this instance and is then passed to the gauge link, so readings from
            // the link reach the sink.
            _readingSink = new ReadingSink(this);
            _gaugeCommunication = new AltaRo.Communication.JallatixGaugeCommunication(_readingSink);
            _gaugeCommunication.Disconnected += OnGaugeDisconnected;
            _forceTestDataSource = new ForceTestDataSource();
            // The shared data source gets SetConnection(false) before use. OnExportSetupToFile
            // makes the same call on each export source it creates.
            _forceTestDataSource.SetConnection(false);
            _connectedGaugeQuantity = StandardUnits.EQuantity.Unknown;
            // Live readings share the gauge link, data source and sink. Their settings come from
            // Settings.Default here and are written back in SaveConfiguration.
            LiveReadingViewModel = new LiveReadingViewModel(_gaugeCommunication, _forceTestDataSource, _readingSink);
            LiveReadingViewModel.Load(Settings.Default);

            _configurationViewModel = new ConfigurationViewModel(_gaugeCommunication);
            // Gauge changes from the configuration page and, below, from the simulation page both
            // go through OnGaugeUpdated.
            _configurationViewModel.GaugeUpdated +=
                (s, e) => { OnGaugeUpdated(e.Gauge, e.GaugeDevice); };
            _configurationViewModel.ExportDirectoryChanged += OnExportDirectoryChanged;


            InitDataSources();

            _configurationViewModel.SimulationViewModel = new SimulationViewModel(this);
            _configurationViewModel.SimulationViewModel.GaugeUpdated += (s, e) => { OnGaugeUpdated(e.Gauge, e.GaugeDevice); };
            _resultManager = new ForceTestResults.ForceResultManager();
            // Statistics start with the configured export folder and decimal count.
            // SaveConfiguration copies the decimal count back into the settings.
            _statisticViewModel = new StatisticsViewModel(_configurationViewModel.GeneralSettings.DefaultExportDirectory)
            {
                DecimalPoints = _configurationViewModel.GeneralSettings.StatisticsDecimalCounts
            };
            // The single GraphParamsViewModel is built from the four connection descriptors. It is
            // later handed to whichever test is opened.
            GraphParamsViewModel = new GraphParamsViewModel(SupportedDataSources.Select(p => p.Connection).ToArray(), _configurationViewModel.GeneralSettings);
            LoadAllTest();

            LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChangedEvent;
            ThemeManager = new ForceTestXamlForMaterialDesignThemeManager();
            // Pushes the gauge and device already selected through the normal update path, so the
            // start-up state matches a live change. If either is null, the quantity becomes
            // Unknown.
            OnGaugeUpdated(_configurationViewModel.SelectedGauge, _configurationViewModel.ConnectedDevice);
            //So that the new unit conversion also gets considered while displaying the Test Report
            _forceTestDataSource?.UpdateUnitConversionTable();
            LicenseViewModel = new LicenseViewModel();
        }

        /// <summary>
        /// Each unit is a multiple of the newton or the newton millimetre. For example, kg-cm is
        /// 9.80665 N × 10 mm = 98.0665 N-mm, and N-m is 1000 N-mm. Every torque unit is registered
        /// twice with the same name and factor, once with a hyphenated symbol such as "N-cm" and
        /// once without, such as "Ncm".
        /// </summary>
        private void InitUnits()
        {
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("kilogram-force", "kg", 9.80665 * ForceUnits.Newton));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("gram-force", "g", 0.00980665 * ForceUnits.Newton));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("pound-force", "lb", 4.448222 * ForceUnits.Newton));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("ounce-force", "oz", 0.278013851 * ForceUnits.Newton));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton millimeter", "N-mm", TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton centimeter", "N-cm", 10 * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton meter", "N-m", 1000 * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("Kilogram-force millimeter", "kg-mm", 9.80665d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("Kilogram-force centimeter", "kg-cm", 98.0665d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("pound-force inch", "lb-in", 112.984833333d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("ounce-force inch", "oz-in", 7.061552d * TorqueUnits.NewtonMillimeter));
            // Second registration of the same torque units, using symbols without the hyphen.
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton millimeter", "Nmm", TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton centimeter", "Ncm", 10 * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("newton meter", "Nm", 1000 * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("Kilogram-force millimeter", "kgmm", 9.80665d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("Kilogram-force centimeter", "kgcm", 98.0665d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("pound-force inch", "lbin", 112.984833333d * TorqueUnits.NewtonMillimeter));
            TypedUnits.UnitManager.RegisterUnit(new TypedUnits.Unit("ounce-force inch", "ozin", 7.061552d * TorqueUnits.NewtonMillimeter));
        }

        public AltaRo.Communication.JallatixGaugeCommunication Communicator => _gaugeCommunication;

        public ObservableCollection<TestViewModel> StoredTest => _storedTests;

        public ObservableCollection<TestViewModel> TestTemplates => _testTemplates;

        /// <summary>
        /// Raises a change notice on every set, even when the value is unchanged.
        /// </summary>
        public bool IsStartToggle
        {
            get
            {
                return _isStartToggle;
            }
            set
            {
                _isStartToggle = value;
                RaisePropertiesChanged(nameof(IsStartToggle));
            }
        }

        public LiveReadingViewModel LiveReadingViewModel { get; private set; }
        public ConfigurationViewModel ConfigurationViewModel => _configurationViewModel;

        /// <summary>
        /// OnTest replaces this with a new wizard each time a test page is entered. The setter
        /// notifies bindings.
        /// </summary>
        public TestCreationViewModel TestCreationViewModel
        {
            get => _testCreationViewModel;
            set
            {
                _testCreationViewModel = value;
                RaisePropertiesChanged(nameof(TestCreationViewModel));
            }
        }


        /// <summary>
        /// Filled by LoadStandardTest on the background load task. It stays null until that task
        /// has run.
        /// </summary>
        public ITestInfo[] StandardTests { get; private set; }

        public AltaRo.Framework.Model.Test SelectedTestTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Raises no change notice by itself, so LoadStandardTest and OnGaugeUpdated raise one
        /// explicitly. NewPendingTest reads it to choose the kind of a new test.
        /// </summary>
        public ITestInfo SelectedTestInfo { get; set; }

        public TestViewModel SelectedTestViewModel
        {
            get => _selectedTestViewModel;
            set
            {
                _selectedTestViewModel = value;
                RaisePropertiesChanged(nameof(SelectedTestViewModel));
            }
        }

        /// <summary>
        /// The setter is private. Only OnGaugeUpdated changes it, to the gauge's type or to
        /// Unknown.
        /// </summary>
        public StandardUnits.EQuantity ConnectedGaugeQuantityType
        {
            get
            {
                return _connectedGaugeQuantity;
            }
            private set
            {
                _connectedGaugeQuantity = value;
                RaisePropertiesChanged(nameof(ConnectedGaugeQuantityType));
            }
        }

        /// <summary>
        /// Looked up in TestProvider on every get for the current SelectedTestInfo. Nothing is
        /// cached.
        /// </summary>
        public ITestUI SelectedTestUI
        {
            get
            {
                return TestProvider.Instance.GetTestUI(SelectedTestInfo);
            }
        }

        /// <summary>
        /// The dialog services are assigned from inside the assembly. Most callers check for null
        /// and skip the dialog when a service is missing.
        /// </summary>
        public AltaRo.Common.IDialogService TestGeneralDialogService { get; internal set; }
        public AltaRo.Common.IDialogService AboutDialogService { get; internal set; }
        internal ForceTestDataSource ForceTestDataSource => _forceTestDataSource;
        public bool DBError { get; private set; }
        /// <summary>
        /// Step of the new-file dialog. OnNext and OnBack keep it between 0 and 4.
        /// </summary>
        public int CurrentIndex { get; set; }
        public GraphParamsViewModel GraphParamsViewModel { get; private set; }

        /// <summary>
        /// True for the three test pages TestOption, TestSetup and Result.
        /// </summary>
        public bool IsTestOptionEnabled => _selectedPage == EDialogOption.TestOption || _selectedPage == EDialogOption.TestSetup || _selectedPage == EDialogOption.Result;

        /// <summary>
        /// Entering any test page builds a fresh wizard through OnTest before the notices are
        /// raised. Setting the same test page again builds another wizard. Setting None, as the
        /// wizard's completion does, builds none.
        /// </summary>
        public EDialogOption SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                if (IsTestOptionEnabled)
                {
                    OnTest(null);
                }
                RaisePropertyChanged(nameof(SelectedPage));
                RaisePropertyChanged(nameof(ActiveMainPageIndex));
                RaisePropertyChanged(nameof(IsTestOptionEnabled));

            }
        }

        /// <summary>
        /// Derived from SelectedPage: 1 for a test page, 0 otherwise. The empty setter lets a
        /// two-way binding write without effect.
        /// </summary>
        public int ActiveMainPageIndex
        {
            get => IsTestOptionEnabled ? 1 : 0;
            set
            {

            }
        }

        public ForceTestXamlForMaterialDesignThemeManager ThemeManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Each command property returns a new command object on every get.
        /// </summary>
        public ICommand HelpCommand => new RelayCommand(OnHelp);

        public ICommand TestCommand => new RelayCommand(OnTest);

        public ICommand RemoveTestCommand => new RelayCommand(DeleteTest);
        public ICommand OpenTestCommand => new RelayCommand(OpenTest);
        public ICommand ExportSetupToFileCommand => new RelayCommand(OnExportSetupToFile);
        public ICommand ExportAsTemplateCommand => new RelayCommand(OnExportAsTemplate);
        /// <summary>
        /// Does nothing when AboutDialogService is not set.
        /// </summary>
        public ICommand AboutCommand => new RelayCommand(p => AboutDialogService?.ShowDialog(new AboutUsViewModel(this),Array.Empty<object>()));
        public ICommand CreateTestFromTemplateCommand => new RelayCommand(OnCreateFromTemplate);

        /// <summary>
        /// The bool is the pressed state passed on to Jog. CanJog ignores it and needs both the
        /// gauge link and the TCM to be connected.
        /// </summary>
        public ICommand JogUpCommand => new DelegateCommand<bool>(b => OnJog(EJog.Up, b), CanJog);
        public ICommand JogDownCommand => new DelegateCommand<bool>(b => OnJog(EJog.Down, b), CanJog);
        private bool CanJog(bool enabled) => Communicator.IsConnected && Communicator.TcmConnected;
        public ICommand NextCommand => new RelayCommand(OnNext);
        public ICommand BackCommand => new RelayCommand(OnBack);
        /// <summary>
        /// Enabled only while _canCancelTestLoad is true, that is, during a cancellable test load.
        /// </summary>
        public ICommand CancelLoadCommand => new RelayCommand(p => OnCancelTestLoad(), p => _canCancelTestLoad);
        internal StatisticsViewModel StatisticViewModel => _statisticViewModel;
        public LicenseViewModel LicenseViewModel { get; }
        internal Dispatcher Dispatcher => _dispatcher;
        public bool Internal { get; set; }
        /// <summary>
        /// Gives access to the pending test of the new-file dialog. The setter raises no change
        /// notice.
        /// </summary>
        public TestViewModel LastCreatedTestViewModel
        {
            get => _lastCreatedTestViewModel;
            set => _lastCreatedTestViewModel = value;
        }

        /// <summary>
        /// Set to true by LoadTest on the background task, after every row has been added.
        /// </summary>
        public bool HasTestsLoaded { get; set; }

        public ICommand LoadedCommand => new DelegateCommand(OnLoaded);

        /// <summary>
        /// The four descriptors made by InitDataSources. UpdateSupportedDataSources refreshes their
        /// IsConnected and Model.
        /// </summary>
        public DataSourceDescriptorState[] SupportedDataSources { get; private set; }

        public AltaRo.Common.IDialogService LoadProgressDialogService { get; internal set; }
        /// <summary>
        /// Raised by OnTestChanged(TestViewModel) after a test has been loaded or created.
        /// </summary>
        public event EventHandler<TestViewModelEventArgs> TestChanged;

        /// <summary>
        /// Raised from the background load task, not on the UI thread.
        /// </summary>
        public event EventHandler<EventArgs> LoadTestsCompleted;

        /// <summary>
        /// Raised by OnGaugeUpdated with a null sender.
        /// </summary>
        public event EventHandler<GaugeUpdatedEventArgs> GaugeConnectEvent;

        /// <summary>
        /// Parents are assigned before the license is tracked and devices are refreshed. The update
        /// check then runs on its own task.
        /// </summary>
        private void OnLoaded()
        {
            AssignParentViewModel(LicenseViewModel);
            AssignParentViewModel(ConfigurationViewModel);
            LicenseViewModel.TrackLicense();
            ConfigurationViewModel.RefreshDevices();
            NotifyIfSoftwareUpdate();
        }

        /// <summary>
        /// Unhooks the previous wizard before replacing it, so a late TaskCompleted from it cannot
        /// run the handler again. Data sources are refreshed first, so the new wizard sees the
        /// current connection state.
        /// </summary>
        private void OnTest(object obj)
        {
            if (TestCreationViewModel is not null)
            {
                TestCreationViewModel.TaskCompleted -= OnTestCreationTaskCompleted;
            }
            UpdateSupportedDataSources();
            TestCreationViewModel = new TestCreationViewModel(this, _selectedPage);
            AssignParentViewModel(TestCreationViewModel);
            TestCreationViewModel.TaskCompleted += OnTestCreationTaskCompleted;
        }

        /// <summary>
        /// Runs on the background task from LoadAllTest. It selects the first available test kind
        /// and logs each description at debug level.
        /// </summary>
        private void LoadStandardTest()
        {
            StandardTests = TestProvider.Instance.AvailableTests;
            SelectedTestInfo = StandardTests?.FirstOrDefault();
            foreach (var item in StandardTests)
            {
                _logger.Debug("StandardTests: " + item.Description);
            }

            RaisePropertiesChanged(nameof(StandardTests));
            RaisePropertiesChanged(nameof(SelectedTestInfo));
        }

        /// <summary>
        /// Acts only when the wizard closed with DialogResult true. Edit and Cloud need nothing
        /// here, and an unknown option throws. Import runs OnCreateFromTemplate on the dispatcher
        /// thread, where that method shows its modal dialog.
        /// </summary>
        private void OnTestCreationTaskCompleted(object sender, EventArgs e)
        {
            if(TestCreationViewModel.DialogResult==true)
            {
                switch (TestCreationViewModel.TestCreationOption)
                {
                    case ETestCreation.Edit:
                        break;
                    case ETestCreation.Cloud:
                        break;
                    case ETestCreation.New:
                        OnNewTest(TestCreationViewModel.SelectedTestViewModel);
                        break;
                    case ETestCreation.Load:
                        OpenTest(TestCreationViewModel.SelectedTestViewModel);
                        break;
                    case ETestCreation.Import:
                        Dispatcher.Invoke(() => {
                            OnCreateFromTemplate(TestCreationViewModel.SelectedTestViewModel);
                        });
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Whatever the outcome, the open test leaves edit mode.
            if(SelectedTestViewModel is not null)
            {
                SelectedTestViewModel.EditTestEnabled = false;
                // A new test the wizard made and dropped had the shared graph settings; they come
                // back to the open test, so its axes are saved as its own.
                if (TestCreationViewModel.DialogResult != true && TestCreationViewModel.TestCreationOption == ETestCreation.New)
                    SelectedTestViewModel.GraphParamsViewModel = GraphParamsViewModel;
            }

            // None is not a test page, so this closes the test pages without building another
            // wizard.
            SelectedPage=EDialogOption.None;
        }

        /// <summary>
        /// Fire-and-forget. Standard tests load first because LoadTest matches each row's TestType
        /// against StandardTests by Name.
        /// </summary>
        private void LoadAllTest()
        {
            Task.Run(() => 
            {
                LoadStandardTest();
                LoadTest();
            });
        }


        /// <summary>
        /// Turns each stored row into a Test from TestProvider that carries the selected gauge and
        /// the shared result manager, then wraps it in a TestViewModel filled from the row.
        /// Templates also load their setup and go to TestTemplates. Other tests get the export
        /// commands and go to StoredTest. Additions go through _dispatcher.Invoke because this runs
        /// off the UI thread.
        /// </summary>
        private void LoadTest()
        {
            _logger.Debug("Initiating Start-up Test load");
            var dtTests = _forceTestDataSource.LoadTests();

            foreach (System.Data.DataRow dr in dtTests.Rows)
            {
                string testName = dr["TestType"].ToString();
                // If no standard test has this name, the null result is passed on to
                // GetTestInstance unchanged.
                var standardTestInfo = StandardTests.FirstOrDefault(x => x.Name == testName);
                AltaRo.Framework.Model.Test newTestTemplate = TestProvider.Instance.GetTestInstance(standardTestInfo, _configurationViewModel.GeneralSettings);
                newTestTemplate.ConnectedGauge = _configurationViewModel.SelectedGauge;
                newTestTemplate.ResultManager = _resultManager;
                // "1" gives a template. "0", an empty value or "true" all leave isTemplate at 0,
                // so the row becomes a stored test.
                int.TryParse(dr["IsTemplate"].ToString(), out var isTemplate);
                newTestTemplate.IsTemplate = isTemplate == 1;
                TestViewModel newTestViewModel = new TestViewModel(this, newTestTemplate, _readingSink, Communicator, _resultManager, _statisticViewModel, _forceTestDataSource, _configurationViewModel.GeneralSettings);
                newTestViewModel.LoadTestInfo(dr, _forceTestDataSource, SupportedDataSources.Select(p=>p.Connection).ToArray());

                if (newTestTemplate.IsTemplate)
                {
                    newTestViewModel.LoadSetup();
                    _dispatcher.Invoke(() => TestTemplates.Add(newTestViewModel));
                }
                else
                {
                    _dispatcher.Invoke(() =>
                    {
                        newTestViewModel.ExportAsTemplateCommand = ExportAsTemplateCommand;
                        newTestViewModel.ExportSetupToFileCommand = ExportSetupToFileCommand;
                        StoredTest.Add(newTestViewModel);
                    });
                }
            }

            // Completion is flagged only after every row has been dispatched, since each Invoke
            // waits for its add to finish.
            HasTestsLoaded = true;
            LoadTestsCompleted?.Invoke(this, EventArgs.Empty);
            _logger.Debug("Start-up Test load completed");

            // Reopens the test whose ID SaveConfiguration wrote into Settings.Default.LastTestID.
            // The old selection is null, so nothing is unloaded, and the returned task is not
            // awaited.
            if (_configurationViewModel.GeneralSettings.IsLoadLastTestEnabled && StoredTest.Count > 0)
            {
                _logger.Debug("Loading last saved test");
                var previousTest = StoredTest.FirstOrDefault(p=>p.Test.TestID==Settings.Default.LastTestID);
                if(previousTest is not null)
                {
                    _=OnTestChanged(null, previousTest);
                }

            }
        }


        /// <summary>
        /// Writes the test's setup to a separate data source named "&lt;test name&gt;-&lt;record
        /// ID&gt;", for example "Pull-12", or "Pull-" when no record is selected. That source is
        /// closed afterwards. Anything other than a TestViewModel is ignored.
        /// </summary>
        private void OnExportSetupToFile(object obj)
        {
            TestViewModel exportTestViewModel = obj as TestViewModel;
            if (exportTestViewModel != null)
            {
                var testName = exportTestViewModel.GeneralInfo.Name;
                var testrecord = exportTestViewModel.SelectedTestRecord != null ? exportTestViewModel.SelectedTestRecord.TestID.ToString() : string.Empty;
                ForceTestDataSource ftSource = new ForceTestDataSource(string.Format("{0}-{1}", testName, testrecord));
                ftSource.SetConnection(false);
                exportTestViewModel.CloneSetup(false,ftSource).SaveTestInfo(ftSource);
                ftSource.CloseConnection();
                ftSource = null;
            }
        }

        /// <summary>
        /// Clones the template as a normal test and shows it in the general dialog with the stored
        /// tests. On OK the copy gets the selected gauge and the shared graph settings, is saved,
        /// added and opened. Without a dialog service nothing happens.
        /// </summary>
        private void OnCreateFromTemplate(object selectedTemplate)
        {
            TestViewModel testViewModelTemplate = selectedTemplate as TestViewModel;
            if (testViewModelTemplate != null)
            {
                TestViewModel newTestViewModel = testViewModelTemplate.CloneSetup(false,null);
                if (TestGeneralDialogService != null)
                {
                    if (TestGeneralDialogService.ShowDialog(newTestViewModel,new object[] { StoredTest.ToList() }) == true)
                    {
                        newTestViewModel.Test.ConnectedGauge = _configurationViewModel.SelectedGauge;

                        newTestViewModel.GraphParamsViewModel = GraphParamsViewModel;
                        newTestViewModel.SaveTestInfo();
                        newTestViewModel.ExportAsTemplateCommand = ExportAsTemplateCommand;
                        newTestViewModel.ExportSetupToFileCommand = ExportSetupToFileCommand;
                        StoredTest.Add(newTestViewModel);
                        _=OnTestChanged(SelectedTestViewModel, newTestViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Clones the open test as a template. Cancelling the dialog returns with no message. The
        /// error message appears when there is no open test or no dialog service.
        /// </summary>
        private void OnExportAsTemplate(object obj)
        {
            bool addTemplate = false;
            TestViewModel newTestViewModel = SelectedTestViewModel?.CloneSetup(true, null);

            if (newTestViewModel != null && TestGeneralDialogService != null)
            {
                if(TestGeneralDialogService.ShowDialog(newTestViewModel, new object[] { TestTemplates.ToList() }) ==true)
                {
                    newTestViewModel.SaveTestInfo();
                    TestTemplates.Add(newTestViewModel);
                    addTemplate = true;
                }
                else
                {
                    return;
                }
            }

            if (addTemplate)
            {
                string message = string.Format(LanguageManagerBase.GetLocalizedString("LOCReport_ExportSuccess"), LanguageManagerBase.GetLocalizedString("LOCTest_TestTemplate"));
                MessageBoxService.ShowMessage(message, LanguageManagerBase.GetLocalizedString("LOCTestRecordMenu_ExportTemplate"), MessageButton.OK, MessageIcon.Information);
            }
            else
            {
                MessageBoxService.ShowMessage(LanguageManagerBase.GetLocalizedString("LOCReport_ExportError"), LanguageManagerBase.GetLocalizedString("LOCTestRecordMenu_ExportTemplate"), MessageButton.OK, MessageIcon.Information);
            }
        }

        /// <summary>
        /// Moving onto step 1 commits the pending test. FillGeneralInfo clears it, so going back
        /// and forward again commits nothing more. Steps past 4 are clamped: at step 4, Next gives
        /// 5, which becomes 4.
        /// </summary>
        private void OnNext(object obj)
        {
            CurrentIndex++;
            if (CurrentIndex == 1 && _lastCreatedTestViewModel != null)
            {
                // The dialog may have changed the kind after the pending test was made: it is made
                // again of the chosen kind, with the name and description entered.
                if (_lastCreatedTestViewModel.TestInfo != SelectedTestInfo)
                {
                    var generalInfo = _lastCreatedTestViewModel.GeneralInfo;
                    _lastCreatedTestViewModel = NewPendingTest();
                    _lastCreatedTestViewModel.GeneralInfo.Name = generalInfo.Name;
                    _lastCreatedTestViewModel.GeneralInfo.Description = generalInfo.Description;
                }
                FillGeneralInfo(_lastCreatedTestViewModel);
            }

            if (CurrentIndex > 4)
            {
                CurrentIndex = 4;
            }


            RaisePropertiesChanged(nameof(CurrentIndex));
        }

        /// <summary>
        /// Steps below 0 are clamped: at step 0, Back gives -1, which becomes 0.
        /// </summary>
        private void OnBack(object obj)
        {
            CurrentIndex--;
            if (CurrentIndex < 0)
            {
                CurrentIndex = 0;
            }
            RaisePropertiesChanged(nameof(CurrentIndex));
        }

        /// <summary>
        /// Passes the direction and the pressed state to the gauge link.
        /// </summary>
        private void OnJog(EJog direction, bool enabled)
        {
            if (Communicator != null)
                Communicator.Jog(direction, enabled);
        }

        /// <summary>
        /// The load task is started and not awaited, so the command returns while the test is still
        /// loading.
        /// </summary>
        private void OpenTest(object parameter)
        {
            TestViewModel newTestViewModel = parameter as TestViewModel;
            if (newTestViewModel != null)
            {
                TestViewModel oldTest = SelectedTestViewModel;
                OnTestChanged(oldTest, newTestViewModel).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The open test, matched by TestID, cannot be deleted; a warning is shown instead. Any
        /// other test is deleted only after a Yes, then removed from whichever collection matches
        /// its IsTemplate flag. When no test is open, any test may be deleted.
        /// </summary>
        public void DeleteTest(object parameter)
        {
            TestViewModel testViewModelToDelete = parameter as TestViewModel;

            if (testViewModelToDelete != null)
            {
                if (_selectedTestViewModel == null || testViewModelToDelete.Test.TestID != _selectedTestViewModel.Test.TestID)
                {
                    if (MessageBoxService.ShowMessage(string.Format(LanguageManagerBase.GetLocalizedString("LOCMain_TestRemoveWarning"), testViewModelToDelete.GeneralInfo.Name), LanguageManagerBase.GetLocalizedString("LOCMain_TestRemoveHeader"), MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                    {

                        testViewModelToDelete.Delete();

                        if (testViewModelToDelete.Test.IsTemplate)
                        {
                            TestTemplates.Remove(testViewModelToDelete);
                        }
                        else
                        {
                            StoredTest.Remove(testViewModelToDelete);
                        }

                    }
                }
                else
                {
                    MessageBoxService.ShowMessage(LanguageManagerBase.GetLocalizedString("LOCMain_TestDeleteError"), LanguageManagerBase.GetLocalizedString("LOCMain_TestRemoveHeader"), MessageButton.OK, MessageIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Cancels the token of the load in progress. This is reachable only while
        /// CancelLoadCommand is enabled.
        /// </summary>
        private void OnCancelTestLoad()
        {
            _loadTestCancellationToken.Cancel();
        }

        /// <summary>
        /// Builds the progress dialog once, wired to CancelLoadCommand, and shows it again on each
        /// load.
        /// </summary>
        private void InitiateTestLoadProgress()
        {
            if (_testLoadProgressViewModel == null)
            {
                _testLoadProgressViewModel = new ProgressViewModel(LanguageManagerBase.GetLocalizedString("LOCTest_LoadRecordTitle"), Application.Current.Dispatcher, LoadProgressDialogService, CancelLoadCommand);
            }
            _testLoadProgressViewModel.ShowDialog();
        }

        /// <summary>
        /// Does nothing when the selection is unchanged. Unloading, loading and selection run in
        /// one task with a fresh token. After a cancel, the method calls itself with the two tests
        /// swapped and progress turned off, so the revert cannot be cancelled. Example: with A
        /// open, the user picks B and cancels. B becomes selected, then the revert unloads B,
        /// reloads A and raises TestChanged for A.
        /// </summary>
        private async Task OnTestChanged(TestViewModel oldSelection, TestViewModel selectedSelection, bool requireProgress = true)
        {
            if (oldSelection != selectedSelection)
            {
                _canCancelTestLoad = requireProgress;
                if (requireProgress)
                {
                    InitiateTestLoadProgress();
                }

                try
                {
                    _loadTestCancellationToken = new CancellationTokenSource();
                    CancellationToken token = _loadTestCancellationToken.Token;
                    await Task.Factory.StartNew(() =>
                    {
                        _logger.Debug("LOAD TASK STARTED !!!!");
                        // The old test saves its axes before the shared graph settings move to
                        // the new test.
                        oldSelection?.Unload();
                        if (selectedSelection is not null)
                        {
                            _logger.Debug("Loading enire test: {0}:{1}",selectedSelection.TestInfo.Name, selectedSelection.GeneralInfo.Name);
                            if (selectedSelection.GraphParamsViewModel != GraphParamsViewModel)
                            {
                                selectedSelection.GraphParamsViewModel = GraphParamsViewModel;
                            }
                        }
                        // Loads only after the shared graph settings are attached, passing the
                        // progress view model and the token.
                        selectedSelection?.Load(_testLoadProgressViewModel,token);
                        // Set even when the load was cancelled, so the revert call finds the new
                        // test as its old selection.
                        SelectedTestViewModel = selectedSelection;
                        SelectedTestInfo = selectedSelection?.TestInfo;

                        // Gauge device, parent, export folder and the TestChanged event are
                        // applied only to a load that was not cancelled.
                        if (!token.IsCancellationRequested)
                        {
                            _logger.Debug("Test Loaded: {0}:{1}",selectedSelection?.TestInfo.Name, selectedSelection?.GeneralInfo.Name);
                            OnTestChanged(selectedSelection);
                        }
                            
                    }, token);
                    // Checked after the await, on the caller's context, once the load task has
                    // finished.
                    if(token.IsCancellationRequested)
                    {
                        _canCancelTestLoad = false;
                        // The revert reuses the open dialog, showing 0 progress and a reverting
                        // message, because the nested call shows no dialog of its own.
                        _testLoadProgressViewModel.Update(0, LanguageManagerBase.GetLocalizedString("LOCTest_RevertingBack"));
                        await OnTestChanged(selectedSelection, oldSelection, _canCancelTestLoad);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, and the finally block still closes
                    // the dialog.
                    _logger.Error(ex, "Error occured while laoding " + selectedSelection?.GeneralInfo?.Name);
                }
                finally
                {
                    _testLoadProgressViewModel?.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Gives the test the current communication device and its parent, pushes the default
        /// export folder, then raises TestChanged. OnExportDirectoryChanged works on
        /// SelectedTestViewModel, not on the argument. A null test does nothing.
        /// </summary>
        private void OnTestChanged(TestViewModel testViewModel)
        {
            if (testViewModel != null)
            {
                var gaugeDevice = _configurationViewModel.ConfigurationSettings.CommunicationSettings.CurrentDevice;
                if (testViewModel.GaugeDevice != gaugeDevice)
                {
                    testViewModel.GaugeDevice = gaugeDevice;
                }

                AssignParentViewModel(testViewModel);
                OnExportDirectoryChanged(_configurationViewModel, new ExportDirectoryChangedEventArgs(_configurationViewModel.DefaultExportDirectory));
                TestChanged?.Invoke(this, new TestViewModelEventArgs(testViewModel));
            } 
            
        }

        /// <summary>
        /// Raises a change notice for StandardTests so bound descriptions are read again in the new
        /// language.
        /// </summary>
        private void OnLanguageChangedEvent(object sender, AltaRo.Common.LanguageChangedEventArgs e)
        {
            RaisePropertiesChanged(nameof(StandardTests));
        }

        /// <summary>
        /// With both a gauge and a device, the live readings get the gauge only when the device is
        /// an actual gauge and null for a simulated one. The selected test kind resets to the first
        /// standard test, and the quantity follows the gauge type. Without both, live readings are
        /// cleared and the quantity becomes Unknown. Both cases end by refreshing the data sources
        /// and the connection state.
        /// </summary>
        private void OnGaugeUpdated(Gauge gauge, AltaRo.Communication.GaugeDevice gaugeDevice)
        {
            if (gauge != null && gaugeDevice is not null)
            {
                _logger.Trace("Gauge Updated");
                if (_configurationViewModel != null)
                {
                    RaisePropertiesChanged(nameof(StandardTests));
                    QuantityInfo unit = QuantityHelper.GetAppQuantityInfo(gauge.Type);
                    _logger.Trace("Gauge Default Unit: {0}", unit.BaseUnit);
                    LiveReadingViewModel.OnGaugeUpdated(gaugeDevice.IsActual ? gauge : null);
                    _logger.Trace("Live Unit changed: {0}", unit.BaseUnit);
                    SelectedTestInfo = StandardTests?.FirstOrDefault();
                    ConnectedGaugeQuantityType = gauge.Type;
                    GraphParamsViewModel?.OnGaugeChanged(gauge.Type);
                    if (SelectedTestViewModel != null)
                    {
                        SelectedTestViewModel.GaugeDevice = gaugeDevice;
                    }
                    RaisePropertiesChanged(nameof(SelectedTestInfo));
                    _logger.Debug($"Trigger GaugeConnect event for {gauge}");
                    GaugeConnectEvent?.Invoke(null, new GaugeUpdatedEventArgs(gauge, gaugeDevice));
                }
            }
            else
            {
                LiveReadingViewModel.OnGaugeUpdated(null);
                ConnectedGaugeQuantityType=StandardUnits.EQuantity.Unknown;
                _logger.Trace("Couldn't retrieve the Test Informaation");
            }
            UpdateSupportedDataSources();
            ConfigurationViewModel.UpdateConnectionState();

        }

        /// <summary>
        /// Marks every descriptor disconnected, then marks connected each one whose quantity
        /// matches an enabled source of a real, non-simulated gauge link and copies that source's
        /// model. Example: an enabled force source marks "Load" with its model, while a disabled
        /// torque source leaves "Torque" off. Under simulation all four stay off.
        /// </summary>
        private void UpdateSupportedDataSources()
        {
            SupportedDataSources.ForEach(p => p.IsConnected=false);
            if (Communicator.IsConnected && !Communicator.IsSimulation)
            {
                foreach (var connectedDataSources in Communicator.ConnectedDataSources)
                {
                    var dataSource = SupportedDataSources.FirstOrDefault(p => p.QuantityType == connectedDataSources.DataSource.QuantityType && connectedDataSources.IsEnabled);
                    if (dataSource is not null)
                    {
                        dataSource.IsConnected = true;
                        dataSource.Model = connectedDataSources.Model;
                    }
                }
            }

        }

        /// <summary>
        /// Stores the open test's ID for the next start-up, when LoadTest reads it, and copies the
        /// statistics decimal count into the general settings. Then the live reading and
        /// configuration settings are saved.
        /// </summary>
        internal void SaveConfiguration()
        {
            if(SelectedTestViewModel is not null)
                Settings.Default.LastTestID=SelectedTestViewModel.Test.TestID;

            if(_statisticViewModel is not null)
            {
                _configurationViewModel.GeneralSettings.StatisticsDecimalCounts=_statisticViewModel.DecimalPoints;
            }

            LiveReadingViewModel.Save(Settings.Default);
            _configurationViewModel.SaveConfig();
        }

        /// <summary>
        /// Commits the wizard's pending test. The current test is unloaded, the new one is made the
        /// selection before OnTestChanged so it receives the export folder, it gets the shared
        /// graph settings and export commands, statistics are cleared, its general info is saved
        /// through its own data source, and it joins StoredTest.
        /// </summary>
        private void FillGeneralInfo(TestViewModel testViewModel)
        {
            SelectedTestViewModel?.Unload();

            SelectedTestViewModel = testViewModel;
            testViewModel.GraphParamsViewModel = GraphParamsViewModel;
            testViewModel.ExportAsTemplateCommand = ExportAsTemplateCommand;
            testViewModel.ExportSetupToFileCommand = ExportSetupToFileCommand;
            _statisticViewModel.ClearData();

            SelectedTestViewModel.SaveGeneralInfo(SelectedTestViewModel.ForceTestDataSource);
            StoredTest.Add(testViewModel);
            OnTestChanged(testViewModel);
            _lastCreatedTestViewModel = null;
        }

        /// <summary>
        /// Returns null when a stored test already has exactly this name. Otherwise it builds a
        /// test with the chosen sources, the shared graph settings, the export commands and the
        /// current device. The test is not saved or added to StoredTest here.
        /// </summary>
        internal TestViewModel CreateNewFile(ITestInfo testInfo, string testName, RALMEFEN.Test.Common.DataSourceDescriptor[] selectedDataSources)
        {
            TestViewModel testViewModel = null;
            if (StoredTest.FirstOrDefault(p=>p.GeneralInfo.Name==testName) is null)
            {
                Model.Test newTest = TestProvider.Instance.GetTestInstance(testInfo, _configurationViewModel.GeneralSettings);
                newTest.ConnectedGauge = _configurationViewModel.SelectedGauge;
                newTest.ResultManager = _resultManager;
                newTest.DataSources = selectedDataSources;

                testViewModel = new TestViewModel(this, newTest, _readingSink, _gaugeCommunication, _resultManager, _statisticViewModel, _forceTestDataSource, _configurationViewModel.GeneralSettings)
                {
                    GraphParamsViewModel = GraphParamsViewModel,
                    ExportAsTemplateCommand = ExportAsTemplateCommand,
                    ExportSetupToFileCommand = ExportSetupToFileCommand,
                    GaugeDevice = _configurationViewModel.ConfigurationSettings.CommunicationSettings.CurrentDevice
                };
                AssignParentViewModel(testViewModel);
            }

            return testViewModel;
        }

        /// <summary>
        /// As in FillGeneralInfo, the selection is set before OnTestChanged runs, so the new test gets
        /// the export folder. The shared graph settings, which CreateNewFile gave the new test for
        /// its setup, go back to the old test while it unloads, so its axes are saved as its own.
        /// </summary>
        private void OnNewTest(TestViewModel testViewModel)
        {
            if (SelectedTestViewModel is not null)
                SelectedTestViewModel.GraphParamsViewModel = GraphParamsViewModel;
            // Unloads only after the shared graph settings have been given back to the old test.
            SelectedTestViewModel?.Unload();

            testViewModel.GraphParamsViewModel = GraphParamsViewModel;
            testViewModel.ExportAsTemplateCommand = ExportAsTemplateCommand;
            testViewModel.ExportSetupToFileCommand = ExportSetupToFileCommand;
            _statisticViewModel.ClearData();

            // Saves general info through the test's own data source before it joins StoredTest.
            testViewModel.SaveGeneralInfo(testViewModel.ForceTestDataSource);
            StoredTest.Add(testViewModel);
            SelectedTestViewModel = testViewModel;
            OnTestChanged(testViewModel);
        }


        /// <summary>
        /// The pending test lives in _lastCreatedTestViewModel only while the modal dialog is open;
        /// each dialog starts at step 0.
        /// </summary>
        protected override void NewFile(object parameter)
        {
            // Each dialog starts from a fresh pending test. Selecting None first keeps the test
            // pages, and their wizard, closed. The pending test is cleared after the modal dialog
            // returns, but it stays set when there is no dialog service.
            CurrentIndex = 0;
            _lastCreatedTestViewModel = NewPendingTest();
            if (TestGeneralDialogService is not null)
            {
                SelectedPage = EDialogOption.None;
                TestGeneralDialogService.ShowDialog(this, new object[] { StoredTest.ToList() });
                _lastCreatedTestViewModel = null;
            }
        }

        /// <summary>
        /// A test of the kind SelectedTestInfo names. Force tests exclude torque sources and all
        /// other tests exclude force sources; time and extension are always offered.
        /// </summary>
        private TestViewModel NewPendingTest()
        {
            var dataSources = SelectedTestInfo.PrimarySource==StandardUnits.EQuantity.Force?
                        SupportedDataSources.Where(p => p.Connection.QuantityType != StandardUnits.EQuantity.Torque):
                        SupportedDataSources.Where(p => p.Connection.QuantityType != StandardUnits.EQuantity.Force);

            Model.Test newTest = TestProvider.Instance.GetTestInstance(SelectedTestInfo, _configurationViewModel.GeneralSettings);
            newTest.ConnectedGauge = _configurationViewModel.SelectedGauge;
            newTest.ResultManager = _resultManager;
            // Only the connection descriptors are stored. Their connection state and model are not
            // carried into the test.
            newTest.DataSources = dataSources.Select(p => p.Connection).ToArray();

            // The test gets no graph settings or export commands here. FillGeneralInfo adds them
            // when the test is committed.
            return new TestViewModel(this, newTest, _readingSink, _gaugeCommunication, _resultManager, _statisticViewModel, _forceTestDataSource, _configurationViewModel.GeneralSettings);
        }

        /// <summary>
        /// The running state is read before the test handles the disconnect, since that handling
        /// may change it. Dispatcher.Invoke waits until the error box is dismissed, and only then
        /// is the test stopped. A simulated device gets the simulation error text.
        /// </summary>
        private void OnGaugeDisconnected(object sender, GaugeDeviceEventArgs e)
        {
            if (_selectedTestViewModel != null)
            {
                var isRunning = _selectedTestViewModel.RunningStatus is ETestStatus.Start or ETestStatus.Pause or ETestStatus.Resume;
                _selectedTestViewModel.OnGaugeDisconnected();
                if (isRunning)
                {
                    Dispatcher.Invoke(() =>
                    {
                        var message = e.Device.IsActual ? LanguageManagerBase.GetLocalizedString("LOCMain_DeviceDisconnected") : LanguageManagerBase.GetLocalizedString("LOCMain_SimulationRunError");
                        MessageBoxService.ShowMessage(message, "Communication", MessageButton.OK, MessageIcon.Error);
                    });
                    _selectedTestViewModel.StopCommand?.Execute(null);
                }
            }
            UpdateSupportedDataSources();
        }

        /// <summary>
        /// Only a non-template open test takes the folder, together with the shared statistics view
        /// model. With a template or no test open, nothing changes.
        /// </summary>
        private void OnExportDirectoryChanged(object sender, ExportDirectoryChangedEventArgs e)
        {
            string directory = e.Directory;
            if (SelectedTestViewModel != null && !SelectedTestViewModel.Test.IsTemplate)
            {
                SelectedTestViewModel.DataExportViewModel.SetupParams.DefaultDirectory = directory;
                _statisticViewModel.SetupParams.DefaultDirectory = directory;
                SelectedTestViewModel.ReportViewModel.SetupParams.DefaultDirectory = directory;
            }
        }

        /// <summary>
        /// Unloads the open test before disposing the gauge link. Errors are logged and not
        /// rethrown, so exit continues.
        /// </summary>
        internal void SafeExit()
        {
            _logger.Trace("Initiating Safe Exit");
            try
            {
                SelectedTestViewModel?.Unload();
                _gaugeCommunication?.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Trace("Error while unloading ");
                _logger.Error(ex);
            }
            _logger.Trace("Safe Exit completed");
        }

        /// <summary>
        /// Passes the parameter's text to the shell, which opens it with its associated handler. A
        /// null parameter does nothing, and a failure is logged at debug level.
        /// </summary>
        private void OnHelp(object obj)
        {
            try
            {
                if (obj != null)
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = obj.ToString(),
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex,$"Couldn't start the process for {obj}");
            }
        }

        /// <summary>
        /// Passes the statistics and configuration view models to AssignParentViewModel whenever
        /// this view model's parent changes.
        /// </summary>
        protected override void OnParentViewModelChanged(object parentViewModel)
        {
            AssignParentViewModel(StatisticViewModel, ConfigurationViewModel);
        }

        /// <summary>
        /// A true bool opens the TestSetup page, which builds a wizard through the SelectedPage
        /// setter. Any other parameter goes straight to the base class.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            if (parameter is bool isVisible && isVisible)
            {
                SelectedPage= EDialogOption.TestSetup;
            }
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Each source ID is EDataSource.Primary plus the integer value of its quantity. For
        /// example, Load is Primary + (int)Force. Only Time is built with true as its fourth
        /// argument, and all four start disconnected.
        /// </summary>
        private void InitDataSources()
        {
            SupportedDataSources = new[]
            {
                new DataSourceDescriptorState(new RALMEFEN.Test.Common.DataSourceDescriptor("Time",(RALMEFEN.Test.Common.EDataSource)((int)RALMEFEN.Test.Common.EDataSource.Primary + (int)StandardUnits.EQuantity.Time),StandardUnits.EQuantity.Time,true,Array.Empty<RALMEFEN.Test.Common.DataSourceDescriptor>()),false),
                new DataSourceDescriptorState(new RALMEFEN.Test.Common.DataSourceDescriptor("Load",(RALMEFEN.Test.Common.EDataSource)((int)RALMEFEN.Test.Common.EDataSource.Primary + (int)StandardUnits.EQuantity.Force),StandardUnits.EQuantity.Force,false,Array.Empty<RALMEFEN.Test.Common.DataSourceDescriptor>()),false),
                new DataSourceDescriptorState(new RALMEFEN.Test.Common.DataSourceDescriptor("Torque",(RALMEFEN.Test.Common.EDataSource)((int)RALMEFEN.Test.Common.EDataSource.Primary + (int)StandardUnits.EQuantity.Torque),StandardUnits.EQuantity.Torque,false,Array.Empty<RALMEFEN.Test.Common.DataSourceDescriptor>()),false),
                new DataSourceDescriptorState(new RALMEFEN.Test.Common.DataSourceDescriptor("Extension",(RALMEFEN.Test.Common.EDataSource)((int)RALMEFEN.Test.Common.EDataSource.Primary + (int)StandardUnits.EQuantity.Distance),StandardUnits.EQuantity.Distance,false,Array.Empty<RALMEFEN.Test.Common.DataSourceDescriptor>()),false),
            };
        }

        /// <summary>
        /// Runs on its own task. The version is null if there is no entry assembly. A notification
        /// appears only when the update scan returns true, and the scan's out value is ignored.
        /// </summary>
        private void NotifyIfSoftwareUpdate()
        {
            Task.Factory.StartNew(() =>
            {
                var currVersion = Assembly.GetEntryAssembly()?.GetName().Version;
                _logger.Info($"ForceTest {currVersion} is installed in the system.");
                if (AboutUsViewModel.TryScanSoftwareUpdate(currVersion, out _))
                {
                    string title = LanguageManagerBase.GetLocalizedString("LOCAbout_UpdateAvailable");
                    string message = LanguageManagerBase.GetLocalizedString("LOCAbout_NotificationInfo");
                    ShowNotification(title, message);
                }
            });
        }
    }
}
