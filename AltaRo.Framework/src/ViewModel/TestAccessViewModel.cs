/*
 * Shows either the stored tests or the test templates from the main view model in a filtered,
 * sorted collection view so one can be chosen. Setting Filter refreshes the view, and setting
 * OrderBy or IsAscending rebuilds its single sort. Reset swaps in a new collection and view and
 * applies the sort again. OK raises TaskCompleted on a thread-pool task and Remove raises
 * RemoveTest, and both need a selected test. While the main view model has not finished loading
 * tests, a progress dialog is shown.
 */
using AltaRo.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel {
    public class TestAccessViewModel : ExtendedViewModelBase {
        public event EventHandler TaskCompleted;
        public event EventHandler RemoveTest;

        private bool _isAscending;
        private string _filter;
        private ETestOrder _orderBy;
        private ProgressViewModel _progressViewModel;
        private MainViewModel _mainViewModel;

        public bool IsAscending {
            get => _isAscending;
            set {
                _isAscending = value;
                OrderTests();
                RaisePropertiesChanged(nameof(IsAscending));
            }
        }

        public string Filter {
            get => _filter;
            set {
                _filter = value;
                // Refresh runs FilterTest again on every item of the view.
                TestCollectionSource.Refresh();
                RaisePropertiesChanged(nameof(Filter));
            }
        }

        public ETestOrder OrderBy {
            get => _orderBy;
            set {
                _orderBy = value;
                OrderTests();
                RaisePropertiesChanged(nameof(OrderBy));
            }
        }

        public ObservableCollection<TestViewModel> Tests { get; private set; }

        public ICollectionView TestCollectionSource { get; private set; }

        public TestViewModel SelectedTestViewModel { get; set; }

        public ICommand OkCommand => new RelayCommand(o => {
            // Task.Run means TaskCompleted handlers run off the UI thread, so any UI work in them
            // has to go through the dispatcher.
            Task.Run(() => {
                TaskCompleted?.Invoke(this, EventArgs.Empty);
            });
        }, o => SelectedTestViewModel != null);

        public ICommand RemoveCommand => new RelayCommand(
            o => {
                RemoveTest?.Invoke(this, EventArgs.Empty);
            }, o => SelectedTestViewModel != null);

        /// <summary>
        /// A blank filter shows everything; otherwise it is a case-insensitive substring match on
        /// the name, so "ten" matches "Tensile".
        /// </summary>
        private bool FilterTest(object metadata)
            => string.IsNullOrWhiteSpace(_filter) || (metadata as TestViewModel).GeneralInfo.Name.IndexOf(_filter, StringComparison.OrdinalIgnoreCase) > -1;

        private void OrderTests() {
            // Clearing first keeps exactly one sort active; each descriptor is a property path
            // resolved against TestViewModel.
            TestCollectionSource.SortDescriptions.Clear();
            var direction = IsAscending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            SortDescription descriptor;
            switch (OrderBy) {
                case ETestOrder.Name:
                    descriptor = new SortDescription("GeneralInfo.Name", direction);
                    break;

                case ETestOrder.Type:
                    descriptor = new SortDescription("TestInfo.Name", direction);
                    break;

                case ETestOrder.Created:
                    descriptor = new SortDescription("Test.CreatedOn", direction);
                    break;

                case ETestOrder.Modified:
                    descriptor = new SortDescription("Test.LastUsed", direction);
                    break;

                case ETestOrder.TestCount:
                    descriptor = new SortDescription("Test.TestCount", direction);
                    break;

                default:
                    // An EQuantity-like value outside the five handled orders throws here,
                    // including when it comes through the OrderBy setter.
                    throw new ArgumentOutOfRangeException();
            }
            TestCollectionSource.SortDescriptions.Add(descriptor);
        }

        public void ShowProgress(bool show) {
            if (show) {
                // The progress model is built on the first show and reused; hiding before any show
                // does nothing.
                _progressViewModel ??=
                    new ProgressViewModel(
                        LanguageManagerBase.GetLocalizedString("LOCTest_LoadTests"),
                        Application.Current.Dispatcher, _mainViewModel.LoadProgressDialogService, null) { IsIndeterminateProgress = true };
                _progressViewModel.ShowDialog();
            }
            else _progressViewModel?.CloseDialog();
        }

        public TestAccessViewModel(MainViewModel mainViewModel, bool isTestTemplates) {
            _mainViewModel = mainViewModel;
            // The fields are set directly because the setters call OrderTests, which needs the
            // TestCollectionSource that Reset creates only afterwards.
            _orderBy = ETestOrder.Modified;
            _isAscending = false;
            Reset(!isTestTemplates ? _mainViewModel.StoredTest.ToArray() : _mainViewModel.TestTemplates.ToArray());
            SelectedTestViewModel = !isTestTemplates ? _mainViewModel.SelectedTestViewModel : _mainViewModel.TestTemplates.FirstOrDefault();

            // Queued on the dispatcher, so the progress decision runs after construction has
            // finished.
            Application.Current.Dispatcher.BeginInvoke(() => ShowProgress(!_mainViewModel.HasTestsLoaded));
        }

        /// <summary>
        /// Each call builds a new view over a new collection, so the filter must be attached again;
        /// the change is raised for TestCollectionSource only, not for Tests.
        /// </summary>
        public void Reset(TestViewModel[] tests) {
            Tests = new ObservableCollection<TestViewModel>(tests);
            TestCollectionSource = CollectionViewSource.GetDefaultView(Tests);
            TestCollectionSource.Filter = FilterTest;
            RaisePropertiesChanged(nameof(TestCollectionSource));
            OrderTests();
        }
    }
}
