/*
 * Drives a wizard dialog that either creates a new test or edits the test already loaded in
 * MainViewModel. The constructor chooses the mode and the starting page. In New mode, enabling
 * data sources re-filters which standard tests can be picked, and Next on page 0 builds the test
 * through MainViewModel.CreateNewFile. Moves between pages go through the WizardIndex setter,
 * which can ask before discarding work. Each change re-raises the CanNavigateBack, CanNavigateNext
 * and CanCommitChanges flags. Ok, Cancel or a pick in an open/template panel set DialogResult and
 * raise TaskCompleted; on success in New or Edit mode they also end setup on the selected test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using RALMEFEN.Test.Common;
using StandardUnits;

namespace AltaRo.Framework.ViewModel
{
    public class TestCreationViewModel : DialogHelperObservableObject
    {
        #region Private Member
        /// <summary>
        /// Current wizard page. Page 0 holds the name, data sources and standard test, and
        /// CanNavigateNext stops forward moves at index 4.
        /// </summary>
        private int _wizardIndex;
        private TestViewModel _selectedTestViewModel;
        private ETestCreation _testCreationOption;
        private bool? _dialogResult;
        private string _testName;
        private SelectableObject<ITestInfo> _selectedTestInfo;
        #endregion

        #region Public Member

        /// <summary>
        /// Raised by OnTaskCompleted after DialogResult has been set, so handlers can read the
        /// outcome.
        /// </summary>
        public event EventHandler TaskCompleted;
        public SelectableObject<ITestInfo>[] StandardTests { get; private set; }
        public SelectableObject<DataSourceDescriptorState>[] SelectableDataSources { get; private set; }

        /// <summary>
        /// Returns MainViewModel's own collection, so changes made there show here.
        /// </summary>
        public ObservableCollection<TestViewModel> StoredTest { get { return MainViewModel.StoredTest; } }

        public CloudSyncViewModel CloudSyncViewModel { get; private set; }
        #endregion

        #region Calculated Property
        public bool CanNavigateBack
        {
            get
            {
                // Edit mode never reaches the creation page, so Back needs index 2 or more there;
                // in New mode index 1 is enough.
                return _testCreationOption == ETestCreation.Edit ? _wizardIndex > 1 : _wizardIndex > 0;
            }
        }

        public bool CanNavigateNext
        {
            get
            {
                if (_testCreationOption != ETestCreation.Edit)
                {
                    // New mode needs a name, at least one enabled data source and a selected
                    // standard test before any forward move; then index 3 still allows Next (to
                    // 4), but index 4 does not.
                    if (!string.IsNullOrEmpty(TestName) && SelectableDataSources.Any(p => p.IsEnabled) && SelectedTestInfo != null)
                        return _wizardIndex < 4;
                    else
                        return false;
                }

                // Edit mode ignores the creation inputs and allows Next only from pages 1 to 3.
                return _wizardIndex > 0 && _wizardIndex < 4;
            }
        }

        public bool CanCommitChanges
        {
            // New mode can commit as soon as a test exists; Edit mode also needs CanEditSetup, or
            // a page past 2.
            get { return SelectedTestViewModel != null && (_testCreationOption != ETestCreation.Edit || SelectedTestViewModel.CanEditSetup || _wizardIndex > 2); }
        }

        public string TestName
        {
            get { return _testName; }
            set 
            { 
                SetProperty(ref _testName, value, nameof(TestName));
                // CanNavigateNext reads TestName, so the flag is re-raised with each name change.
                RaisePropertiesChanged(nameof(CanNavigateNext));
            }
        }

        public string TestDescription { get; set; }

        public bool HasAnyTestLoaded
        {
            get
            {
                return MainViewModel.SelectedTestViewModel != null;
            }
        }

        public TestAccessViewModel OpenTestViewModel { get; private set; }
        public TestAccessViewModel TestTemplateViewModel { get; private set; }

        public bool IsEditing => TestCreationOption == ETestCreation.Edit;
        
        #region Properties
        public ETestCreation TestCreationOption
        {
            get
            {
                return _testCreationOption;
            }
            set
            {
                _testCreationOption = value;
                RaisePropertiesChanged(nameof(TestCreationOption));
                RaisePropertiesChanged(nameof(IsEditing));
            }
        }

        /// <summary>
        /// Index for navigation in wizard
        /// </summary>
        public int WizardIndex
        {
            get
            {
                return _wizardIndex;
            }
            set
            {
                // A refused change leaves the index as it is but still raises the notifications,
                // so bindings re-read the unchanged value.
                if (CanChangeWizardIndex(value))
                {
                    _wizardIndex = value;
                }
                RaisePropertiesChanged(nameof(WizardIndex));
                RaiseNavigationEvents();
            }
        }

        public MainViewModel MainViewModel { get; private set; }

        public SelectableObject<ITestInfo> SelectedTestInfo
        {
            get
            {
                return _selectedTestInfo;
            }
            set
            {
                SetProperty(ref _selectedTestInfo, value, nameof(SelectedTestInfo));
                // CanNavigateNext depends on the selection, so it is re-raised as well.
                RaisePropertiesChanged(nameof(CanNavigateNext));
            }
        }

        public TestViewModel SelectedTestViewModel 
        { 
            get
            {
                return _selectedTestViewModel;
            } 
            // Set only when a test is created or loaded, in Edit mode, by an open/template panel,
            // or cleared when the user discards the new test.
            private set
            {
                _selectedTestViewModel = value;
                RaisePropertiesChanged(nameof(SelectedTestViewModel));
            }
        }

        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                RaisePropertiesChanged(nameof(DialogResult));
            }
        }
        #endregion

        #endregion

        #region Commands

        public ICommand BackCommand 
        { 
            // Each get returns a new command with no can-execute check; the decrement goes through
            // the WizardIndex setter, so stepping back to page 0 brings up the discard prompt.
            get { return new DevExpress.Mvvm.DelegateCommand(() =>
            {
                WizardIndex--;
            }); } 
        }

        public ICommand NextCommand 
        { 
            get 
            { 
                return new DevExpress.Mvvm.DelegateCommand(() =>
                {
                    // Only on page 0 does Next first create the test; if creation fails the wizard
                    // stays on page 0.
                    if(_wizardIndex == 0 && !OnCreateTest(null))
                        return;
                    
                    WizardIndex++;
                }); 
            }
        }

        public ICommand OkCommand
        {
            get 
            {
                return new DevExpress.Mvvm.DelegateCommand(OnOk);
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new DevExpress.Mvvm.DelegateCommand(OnCancel);
            }
        }

        #endregion

        #region Private or Protected Method

        private bool CanGoBack()
        {
            // Same rule as CanNavigateBack.
            return _testCreationOption == ETestCreation.Edit ? _wizardIndex > 1 : _wizardIndex > 0;
        }

        private bool CanChangeWizardIndex(int value)
        {
            bool returnValue = true;
            // Only a move back to page 0 from a later page asks. Yes clears the name and the
            // created test; No blocks the move. Any other move is always allowed.
            if(value == 0 && _wizardIndex > 0) // user is back to first panel, data can be lost
            {
                if (MessageBoxService.ShowMessage(
                    String.Format(LanguageManager.GetLocalizedString("LOCTest_IgnoreNewTest"), TestName), 
                    LanguageManager.GetLocalizedString("LOCMain_Test"), DevExpress.Mvvm.MessageButton.YesNo) 
                    == DevExpress.Mvvm.MessageResult.Yes)
                {
                    ClearTestInformation();
                }
                else
                {
                    returnValue = false;
                }
            }
            return returnValue;
        }

        private void ClearTestInformation()
        {
            TestName = string.Empty;
            SelectedTestViewModel = null;

            RaisePropertiesChanged(nameof(TestName));
        }

        private void OnTestAccessTaskCompleted(object sender, EventArgs e)
        {
            // The panel's selected test becomes this dialog's test (null if the sender is not a
            // TestAccessViewModel), and completion is reported as a success.
            SelectedTestViewModel = (sender as TestAccessViewModel)?.SelectedTestViewModel;
            OnTaskCompleted(true);
        }

        private void OnTaskCompleted(bool dialogResult)
        {
            // DialogResult is set before the event fires. EndSetup runs after the handlers, only
            // on success, only in New or Edit mode, and only when a test exists.
            DialogResult = dialogResult;
            TaskCompleted?.Invoke(this, EventArgs.Empty);

            if (dialogResult && (_testCreationOption == ETestCreation.New || _testCreationOption == ETestCreation.Edit))
            {
                SelectedTestViewModel?.EndSetup();
            }
        }

        private void OnRemoveTest(object sender, EventArgs e)
        {
            if (sender is TestAccessViewModel control)
            {
                MainViewModel.DeleteTest(control.SelectedTestViewModel);
                // After the delete, the panel is refilled from stored tests in Load mode and from
                // templates in any other mode.
                control.Reset(_testCreationOption == ETestCreation.Load ? MainViewModel.StoredTest.ToArray() : MainViewModel.TestTemplates.ToArray());
            }
        }

        private void OnOk()
        {
            // Saves the pre-test questions before success is reported, so SelectedTestViewModel
            // must already be set.
            SelectedTestViewModel.PreTestQuestionsViewModel.SaveCommand.Execute(null);
            OnTaskCompleted(true);
        }

        private void OnCancel()
        {
            OnTaskCompleted(false);
        }

        private bool OnCreateTest(object o)
        {
            // Missing inputs bring up an error box, but the method goes on; only a non-empty name
            // lets creation proceed.
            if (string.IsNullOrEmpty(TestName) || !SelectableDataSources.Any(p => p.IsEnabled) || SelectedTestInfo == null)
            {
                MessageBoxService.ShowMessage(LanguageManager.GetLocalizedString("LOCTest_CreateInfoError"), LanguageManager.GetLocalizedString("LOCMain_Test"), DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
            }


            if (!string.IsNullOrEmpty(TestName))
            {
                // Force sources picked by the user are dropped here, because the force connection
                // is decided only by the primary source below. Example: Mass and Force enabled
                // gives just Mass in the list.
                var activeDataSources = SelectableDataSources.Where(p => p.IsEnabled && p.Object.QuantityType != EQuantity.Force).Select(q => q.Object).ToList();

                // A force test always has the first force data source first in its connection
                // list, whether or not it was selected; other tests take none, as NewFile does.
                if (SelectedTestInfo.Object.PrimarySource == EQuantity.Force)
                    activeDataSources.Insert(0, MainViewModel.SupportedDataSources
                        .FirstOrDefault(p => p.Connection.QuantityType == EQuantity.Force));

                // Only the connections of the chosen descriptors are passed. A null result means
                // creation failed, and the method returns false.
                var testViewModel = MainViewModel.CreateNewFile(SelectedTestInfo.Object, TestName, activeDataSources.Select(p => p.Connection).ToArray());

                if (testViewModel != null)
                {
                    SelectedTestViewModel = testViewModel;
                    SelectedTestViewModel.GeneralInfo.Name = TestName;
                    SelectedTestViewModel.GeneralInfo.Description = TestDescription;
                    // Starts setup on the new test; OnTaskCompleted calls EndSetup on success.
                    SelectedTestViewModel.BeginSetup(TestCreationOption);
                    return true;
                }
            }

            return false;
        }

        private void OnDataSourceSelected(object sender, Communication.EventArgs<bool> e)
        {
            // Only enabling a source applies the exclusivity rule: enabling a Distance source
            // disables all other sources, and enabling any other source disables every Distance
            // source.
            if (e.Value)
            {
                // if dynamometer, remove sensors
                var dataSource = sender as SelectableObject<DataSourceDescriptorState>;
                if(dataSource?.Object.QuantityType == EQuantity.Distance)
                    SelectableDataSources.Where(p=>p.Object.QuantityType != EQuantity.Distance).ForEach(p=>p.IsEnabled=false);
                else
                    SelectableDataSources.Where(p => p.Object.QuantityType == EQuantity.Distance).ForEach(p => p.IsEnabled = false);
            }

            // A standard test stays enabled only if every one of its dependency quantities is
            // among the enabled sources, and a test with no dependencies stays enabled. Example:
            // with only Mass enabled, a test depending on Mass and Force is disabled.
            var activeDataSources = SelectableDataSources.Where(p => p.IsEnabled).Select(p => p.Object.QuantityType);
            if (activeDataSources.Any())
            {
                foreach (var test in StandardTests)
                {
                    var result = true;

                    foreach (var sensor in test.Object.Dependencies)
                    {
                        result = result && activeDataSources.Contains(sensor);
                    }

                    test.IsEnabled = result;
                }
            }
            else
            {
                // With no sources enabled, no standard test can be picked.
                StandardTests.ForEach(p => p.IsEnabled = false);
            }

            // If the current choice was just disabled, the selection falls back to the first
            // enabled test, or to null, which blocks Next.
            if (SelectedTestInfo != null && !SelectedTestInfo.IsEnabled)
            {
                SelectedTestInfo = StandardTests.FirstOrDefault(p => p.IsEnabled);
            }

            RaisePropertiesChanged(nameof(SelectedTestInfo), nameof(CanNavigateNext));
        }

        private List<EQuantity> GetActiveDataSources()
        {
            List<EQuantity> quantities = new List<EQuantity>();

            // Works out which quantities to enable at start from the connected sources. Any
            // connected Distance source gives Distance alone, keeping the exclusivity rule;
            // otherwise every connected type is used. With nothing connected the result is Mass.
            var activeDataSources = MainViewModel.SupportedDataSources.Where(p => p.IsConnected).ToArray();

            if (activeDataSources.Any())
            {
                var isDynamometer = activeDataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Distance);
                if (isDynamometer != null)
                {
                    quantities.Add(EQuantity.Distance);
                }
                else
                {
                    quantities.AddRange(activeDataSources.Select(p => p.QuantityType));
                }
            }
            else
            {
                quantities.Add(EQuantity.Mass);
            }

            return quantities;
        }

        private void RaiseNavigationEvents()
        {
            RaisePropertiesChanged(nameof(CanNavigateNext),
                nameof(CanNavigateBack),
                nameof(CanCommitChanges));
        }

        #endregion

        #region Constructor
        public TestCreationViewModel(MainViewModel mainViewModel, EDialogOption option)
        {
            // TestSetup and Result edit the loaded test and open at pages 1 and 3; every other
            // option, or either of them with no test loaded, creates a new test from page 0.
            if (mainViewModel.SelectedTestViewModel == null) option = EDialogOption.TestOption;
            _testCreationOption = option is EDialogOption.TestSetup or EDialogOption.Result ? ETestCreation.Edit : ETestCreation.New;
            // Starting page: 1 for TestSetup, 3 for Result, and 0 otherwise.
            _wizardIndex = option switch
            {
                EDialogOption.TestSetup => 1,
                EDialogOption.Result => 3,
                _ => 0,
            };

            MainViewModel = mainViewModel;
            CloudSyncViewModel = new CloudSyncViewModel(mainViewModel);
            // Every supported source starts disabled; New mode then enables the connected ones.
            SelectableDataSources = mainViewModel.SupportedDataSources.Select(q => new SelectableObject<DataSourceDescriptorState>(q, false)).ToArray();

            if (_testCreationOption == ETestCreation.Edit)
            {
                SelectedTestViewModel = MainViewModel.SelectedTestViewModel;
                SelectedTestViewModel.BeginSetup(TestCreationOption);
                // CanCommitChanges reads CanEditSetup, so the navigation flags are re-raised when
                // it changes.
                SelectedTestViewModel.PropertyChanged += (s, e) =>
                {
                    if(e.PropertyName == nameof(TestViewModel.CanEditSetup))
                    {
                        RaiseNavigationEvents();
                    }
                };
            }
            else // if test is new or load from files, company standard tests should be enable or not
            {
                // All standard tests start enabled, and the first one is selected.
                StandardTests = mainViewModel.StandardTests.Select(p => new SelectableObject<ITestInfo>(p, true)).ToArray();

                SelectedTestInfo = StandardTests.FirstOrDefault();

                // The handlers are attached before the connected sources are enabled. That way the
                // initial enabling runs OnDataSourceSelected and filters the standard tests.
                foreach (var ds in SelectableDataSources)
                {
                    ds.IsEnabledChanged += OnDataSourceSelected;
                }

                // Initially enable the connected data sources
                GetActiveDataSources().ForEach(p => SelectableDataSources.ForEach(q =>
                {
                    if (q.Object.QuantityType == p)
                        q.IsEnabled = true;
                }));

                OpenTestViewModel = new TestAccessViewModel(mainViewModel, false);
                TestTemplateViewModel = new TestAccessViewModel(mainViewModel, true);

                // Both panels share one completion handler and one removal handler.
                OpenTestViewModel.TaskCompleted += OnTestAccessTaskCompleted;
                TestTemplateViewModel.TaskCompleted += OnTestAccessTaskCompleted;

                OpenTestViewModel.RemoveTest += OnRemoveTest;
                TestTemplateViewModel.RemoveTest += OnRemoveTest;

                // When MainViewModel finishes loading tests, OnLoadTestsCompleted refills the open
                // panel and hides its progress indicator.
                MainViewModel.LoadTestsCompleted += OnLoadTestsCompleted;

            }
        }

        private void OnLoadTestsCompleted(object sender, EventArgs e)
        {
            OpenTestViewModel.Reset(MainViewModel.StoredTest.ToArray());
            OpenTestViewModel.ShowProgress(false);
        }

        #endregion
    }
}
