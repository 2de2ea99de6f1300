/*
 * Manages the results chosen for a test and the catalogue they are chosen from. Construction fills
 * the catalogue with one entry per category of each available result, exposes it through a
 * filtered collection view that is grouped or sorted, and recreates the test's saved results as
 * selected entries without counting them as added. Creating a result first checks that one of its
 * dependencies is already selected, then disables the other entries and links point and dependency
 * results; removing one can also remove the results that depend on it after confirmation. Added
 * and removed lists track changes relative to what was loaded, and Save commits each entry and
 * writes it through the force test data source. Every selection change is passed on to the
 * dependency and properties view models.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using ForceTestResults;
using NLog;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
    public class ResultSelectionViewModel : DialogHelperObservableObject, IReceiver<ETestStatus>
    {
        /// <summary>
        /// A result listed under several categories appears once per category here.
        /// </summary>
        private ObservableCollection<CategoryForceResultPair> _resultMetadataList = new ObservableCollection<CategoryForceResultPair>();
        private ObservableCollection<SelectableResult> _selectedResults = new ObservableCollection<SelectableResult>();
        private SelectableResult _selectedResult;

        /// <summary>
        /// View over either the full catalogue or a name-distinct projection of it, depending on
        /// SortType.
        /// </summary>
        private ICollectionView _resultCollectionView;

        private ForceTestDataSource _forceTestDataSource;
        private EResultOrder _sortType;
        private string _filterString;

        /// <summary>
        /// Gets result meta data list
        /// </summary>
        public ObservableCollection<CategoryForceResultPair> ResultMetadataList => _resultMetadataList;

        /// <summary>
        /// Gets result manager
        /// </summary>
        public ForceResultManager ResultManager { get; private set; }

        /// <summary>
        /// Returns create command
        /// </summary>
        public ICommand CreateResultCommand => new DevExpress.Mvvm.DelegateCommand<IForceResult>(CreateResult);

        /// <summary>
        /// Returns remove result command
        /// </summary>
        public ICommand RemoveResultCommand => new DevExpress.Mvvm.DelegateCommand<object>(RemoveResult);

        /// <summary>
        /// Refreshes the custom properties of the dependency view model's current result, which the
        /// SelectedResult setter has just set to this same entry, then hands the entry to the
        /// properties view model. A null selection leaves the properties view model unchanged.
        /// </summary>
        private void OnSelectedResultChanged(SelectableResult selectedResult)
        {
            if (selectedResult is not null)
            {
                UpdateResultCustomProperty(ResultDependencyViewModel.CurrentResult.Object);
                ResultPropertiesViewModel.SelectedResult = selectedResult;
            }
        }

        /// <summary>
        /// Gets test view model
        /// </summary>
        public TestViewModel TestViewModel { get; private set; }

        /// <summary>
        /// Gets test parameters
        /// </summary>
        public TestSetupParams TestParameters => TestViewModel.TestParameters;

        /// <summary>
        /// Gets selected results
        /// </summary>
        public ObservableCollection<SelectableResult> SelectedResults => _selectedResults;

        /// <summary>
        /// Gets result properties view model
        /// </summary>
        public ResultPropertiesViewModel ResultPropertiesViewModel { get; private set; }

        /// <summary>
        /// Gets list of results been added
        /// </summary>
        public List<SelectableResult> AddedResults { get; private set; } = new List<SelectableResult>();

        /// <summary>
        /// Gets list of results been removed
        /// </summary>
        public List<SelectableResult> RemovedResults { get; private set; } = new List<SelectableResult>();

        public SelectableResult SelectedResult
        {
            get => _selectedResult;
            set
            {
                _selectedResult = value;
                // Must be set before OnSelectedResultChanged, which reads CurrentResult back from
                // the dependency view model.
                ResultDependencyViewModel.CurrentResult = value;
                RaisePropertiesChanged(new string[] { nameof(SelectedResult) });
                // update result custom properties before show
                OnSelectedResultChanged(value);
            }
        }
        public EResultOrder SortType
        {
            get => _sortType;
            set
            {
                _sortType = value;
                // Needs the collection view created by ResetCollection, which Reset does before it
                // first sets SortType.
                OrderCollectionView();
                RaisePropertiesChanged(new string[] { nameof(SortType) });
            }
        }
        public ICollectionView ResultCollectionView
        {
            get => _resultCollectionView;
            private set
            {
                _resultCollectionView = value;
                RaisePropertiesChanged(new string[] { nameof(ResultCollectionView) });
            }
        }
        public string FilterString
        {
            get => _filterString;
            set
            {
                _filterString = value;
                RaisePropertiesChanged(new string[] { nameof(FilterString) });
                // Refresh reruns ResultFilter over the view with the new text.
                _resultCollectionView.Refresh();
            }
        }

        /// <summary>
        /// Gets available data sources
        /// </summary>
        public DataSourceDescriptor[] DataSources => TestViewModel.DataSources;

        /// <summary>
        /// Gets data source array for custom property selection
        /// </summary>
        public DataSourceDataPoint[] SelectedDataSourceDataPoints { get; private set; }

        /// <summary>
        /// Gets result dependency message box service
        /// </summary>
        public IDialogService ResultDependencyMessageBoxService { get; private set; }

        /// <summary>
        /// Gets result dependency view model
        /// </summary>
        public ResultDependencyViewModel ResultDependencyViewModel { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testViewModel">Defines test view model</param>
        /// <param name="dependencyResultDialogService">Defines result dependency dialog service</param>
        /// <param name="cloneResults"></param>
        public ResultSelectionViewModel(TestViewModel testViewModel, IDialogService dependencyResultDialogService,
            bool cloneResults = true)
        {
            ResultManager = testViewModel.Test.ResultManager;
            ResultDependencyMessageBoxService = dependencyResultDialogService;
            // The dependency view model receives this instance.
            ResultDependencyViewModel = new ResultDependencyViewModel(this);
            // Created without a result; entries are pushed into it later through selection.
            ResultPropertiesViewModel = new ResultPropertiesViewModel(testViewModel);
            TestViewModel = testViewModel;
            // get data source data points
            SelectedDataSourceDataPoints = DataSourceDataPoint.GetDataSourceDataPoints(DataSources);

            _forceTestDataSource = testViewModel.ForceTestDataSource;
            LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChanged;
            // Registers for test status updates, which arrive through Update.
            TestViewModel.Register(this);
            // Called last because it relies on TestViewModel, the data source points and
            // ResultPropertiesViewModel when it recreates and selects results.
            Reset();
        }

        #region Implementation of IReceiver<ETestStatus>

        /// <summary>
        /// Any status change just re-raises TestParameters; the status value is not used.
        /// </summary>
        public void Update(ETestStatus data)
        {
            OnTestRecordSelectionChanged();
        }

        #endregion Implementation of IReceiver<ETestStatus>

        private void OrderCollectionView()
        {
            // Both grouping and sorting are cleared so that switching modes does not stack
            // descriptions.
            _resultCollectionView.GroupDescriptions.Clear();
            _resultCollectionView.SortDescriptions.Clear();

            switch (_sortType)
            {
                case EResultOrder.Name:
                    // Name mode shows each result once: Distinct with the name comparer keeps the
                    // first pair per name, so a result filed under categories A and B is listed
                    // once. ResetCollection replaces the view and reattaches the filter.
                    ResetCollection(_resultMetadataList.Distinct(new CategoryResultMetadataComparer()));
                    _resultCollectionView.SortDescriptions.Add(new SortDescription(
                        "Result.Name", System.ComponentModel.ListSortDirection.Ascending));
                    break;

                case EResultOrder.Category:
                    // Category mode views the full catalogue grouped by CategoryName, so a result
                    // appears under each of its categories.
                    ResetCollection(_resultMetadataList);
                    _resultCollectionView.GroupDescriptions.Add(new PropertyGroupDescription("CategoryName"));
                    break;
            }
        }

        private void CreateResult(IForceResult forceResult)
        {
            // Refused only when the result has dependencies and no selected entry's metadata Id is
            // among them; one satisfied dependency is enough.
            if (forceResult.HasDependency
                && !_selectedResults.Any(p => forceResult.Dependencies.Contains(p.Metadata.Id)))
            {
                // The error names the first catalogue result that is one of the dependencies, or
                // an empty string when none is found.
                var resultMetadata = _resultMetadataList.FirstOrDefault(p => forceResult.Dependencies
                    .Contains(p.Result.Id))?.Result;
                var message = string.Format(LanguageManagerBase.GetLocalizedString("LOCResult_RequireDependencyError"),
                    forceResult.Name, resultMetadata is not null ? resultMetadata.Name : "");
                DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(MessageBoxService, message, LanguageManagerBase.GetLocalizedString("LOCTest_Results"),
                    DevExpress.Mvvm.MessageButton.OK, DevExpress.Mvvm.MessageIcon.Error);
            }
            else
            {
                CreateResult(forceResult, true);
            }
        }

        private void CreateResult(IForceResult forceResult, bool createNew)
        {
            if (forceResult is not null)
            {
                // A new instance is built from the catalogue result with the test's data sources.
                var result = ResultManager.CreateResult(forceResult, DataSources);
                // disable result
                _selectedResults.ForEach(p => p.IsEnabled = false);
                UpdateResultCustomProperty(result);
                var selectableResult = new SelectableResult(result, true);
                selectableResult.UpdateProperties(SelectedDataSourceDataPoints);
                // Re-enabling an entry later makes it the selection through this handler.
                selectableResult.IsEnabledChanged += SelectableResult_IsEnabledChanged;
                _selectedResults.Add(selectableResult);
                SelectedResult = selectableResult;
                // Tag is the entry's zero-based position in the list, e.g. 2 when it becomes the
                // third entry.
                selectableResult.Tag = _selectedResults.Count - 1;
                UpdateSelectedResult(selectableResult, result);
                if (createNew)
                {
                    // Entries recreated from saved test results pass false and are not counted as
                    // added.
                    AddedResults.Add(selectableResult);
                }
            }
        }

        /// <summary>
        /// Only enabling selects the entry; disabling is ignored.
        /// </summary>
        private void SelectableResult_IsEnabledChanged(object sender, Communication.EventArgs<bool> e)
        {
            if (e.Value)
            {
                SelectedResult = sender as SelectableResult;
            }
        }

        private void UpdateSelectedResult(SelectableResult selectableResult, IForceResult result)
        {
            UpdatePointResults(selectableResult, result);
            UpdateDependencyResults(selectableResult, result);
        }

        private void UpdatePointResults(SelectableResult selectableResult, IForceResult result)
        {
            var pointColumns = _selectedResults.Where(p => p is not null && p.Object.IsPointResult);
            // Only results with at least one RangeCustom property receive the list of point
            // results; the filter includes the new entry itself if it is a point result.
            if (result.Properties.Where(p => p.Value.Type == EPropertyType.RangeCustom).Any())
            {
                // assign all get object to point results
                selectableResult.PointResults = pointColumns.Select(p => p.Object.Result).ToList();
            }
        }


        /// <summary>
        /// Update selectable result if it has dependent column
        /// </summary>
        /// <param name="selectableResult">Defines result view model</param>
        /// <param name="result">Defines result</param>
        private void UpdateDependencyResults(SelectableResult selectableResult, IForceResult result)
        {
            if (result.HasDependency)
            {
                // Only entries with a lower SNo than this one qualify, so an entry is linked only
                // to results ahead of it whose metadata Id it depends on.
                selectableResult.DependencyResults = _selectedResults.Where(
                    p => p.SNo < selectableResult.SNo && result.Dependencies.Contains(p.Metadata.Id))
                    .Select(p => p.Object).ToList();
            }
        }

        /// <summary>
        /// Relinks point and dependency results for all entries after the list has changed.
        /// </summary>
        private void UpdatePointResults()
        {
            foreach (var result in _selectedResults)
            {
                if (result is not null)
                {
                    UpdateSelectedResult(result, result.Object);
                }
            }
        }

        /// <summary>
        /// Update result custom property and its underlying source
        /// </summary>
        /// <param name="result">Defines calculated result</param>
        private void UpdateResultCustomProperty(IForceResult result)
        {
            // Each property holding a ResultCustomProperty gets the test's current data sources
            // and has its data points cleared.
            result.Result.Properties.ForEach(p =>
            {
                if (p.Value.Value is ResultCustomProperty)
                {
                    ((IResultCustomProperty)p.Value.Value).DataSources = TestViewModel.DataSources;
                    ((IResultCustomProperty)p.Value.Value).DataPoints = null;
                }
            });
        }

        private void RemoveResult(object resultObject)
        {
            if (resultObject is SelectableResult removeResult)
            {
                // Position just before the removed entry, or -1 when the first entry is removed;
                // after removing the entry at 3, the entry now at 2 is selected.
                var index = _selectedResults.IndexOf(removeResult) - 1;
                var removedResult = new List<SelectableResult>() { removeResult };
                // Entries whose Dependency is the object of the entry being removed.
                var dependedResults = _selectedResults.Where(p => p.Dependency == removeResult.Object).ToArray();
                if (dependedResults.Any())
                {
                    var message = string.Format(LanguageManagerBase.GetLocalizedString("LOCResult_RemoveDependencyWarning"), removeResult.Object.GetLocalizedName());
                    var result = DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(MessageBoxService, message, LanguageManagerBase.GetLocalizedString("LOCTest_Results"),
                        DevExpress.Mvvm.MessageButton.YesNoCancel, DevExpress.Mvvm.MessageIcon.Warning);
                    // Only an explicit Yes continues; No and Cancel both leave the list unchanged.
                    if (result != DevExpress.Mvvm.MessageResult.Yes)
                    {
                        return;
                    }
                    else
                    {
                        removedResult.AddRange(dependedResults);
                    }
                }

                for (var i = 0; i < removedResult.Count; i++)
                {
                    _selectedResults.Remove(removedResult[i]);
                }
                if (index >= 0)
                {
                    SelectedResult = _selectedResults[index];
                }
                else
                {
                    // Falls back to the first remaining entry, or null when the list is now empty.
                    SelectedResult = _selectedResults.FirstOrDefault();
                }

                // Tags are renumbered before the links are rebuilt.
                UpdateResultIndex();
                UpdatePointResults();
                foreach (var result in removedResult)
                {
                    // An entry added and removed in the same session cancels out: it leaves
                    // AddedResults and is never recorded as removed, so only entries loaded
                    // earlier reach RemovedResults.
                    if (AddedResults.FirstOrDefault(p => p == result) is null)
                    {
                        RemovedResults.Add(result);
                    }
                    _ = AddedResults.Remove(result);
                }
            }
        }
        private void UpdateResultIndex()
        {
            for (var i = 0; i < _selectedResults.Count; i++)
            {
                if (_selectedResults[i] is not null)
                {
                    _selectedResults[i].Tag = i;
                }
            }
        }

        private void ResetCollection(IEnumerable<CategoryForceResultPair> metadataList)
        {
            // A new view is taken on each call, so the filter predicate has to be attached again.
            ResultCollectionView = CollectionViewSource.GetDefaultView(metadataList);
            _resultCollectionView.Filter = new Predicate<object>(ResultFilter);
        }

        private bool ResultFilter(object metadata)
        {
            // Empty or whitespace text shows every entry; otherwise the match is a
            // case-insensitive substring of the result name, so "max" matches a name containing
            // "MAX".
            if (string.IsNullOrWhiteSpace(_filterString))
            {
                return true;
            }
            return (metadata as CategoryForceResultPair).Result.Name.IndexOf(_filterString, StringComparison.OrdinalIgnoreCase) > -1;
        }

        private void Reset()
        {
            // result metadata
            var resultMetadata = TestViewModel.Test.GetResults();
            for (var i = 0; i < resultMetadata.Length; i++)
            {
                var forceResult = resultMetadata[i];
                // One pair is added per category of each result.
                forceResult.Categories.ForEach(q => _resultMetadataList.Add(new CategoryForceResultPair(q, forceResult)));
            }

            ResetCollection(_resultMetadataList);
            // Switches the view to category grouping before the saved results are recreated.
            SortType = EResultOrder.Category;
            ResetTestResults();
        }

        private void ResetTestResults()
        {
            var testResults = TestViewModel.Test.Results;
            for (var i = 0; i < testResults.Length; i++)
            {
                var result = testResults[i];
                // Passing false keeps recreated entries out of AddedResults; each one is selected
                // in turn, so the last one stays selected.
                CreateResult(result, false);
                // The entry just appended by CreateResult.
                var selectedResult = _selectedResults.LastOrDefault();
                if (selectedResult is not null)
                {

                    // The saved configuration and database reference replace those of the freshly
                    // created result.
                    selectedResult.SelectedResultConfigBase.CopyFrom(result.Configuration);
                    selectedResult.Object.DbReferenceId = result.DbReferenceId;
                    foreach (var property in result.Properties)
                    {
                        selectedResult.Result.Properties[property.Key] = property.Value.Clone();
                    }

                    // ActualResult keeps the saved result, whose DbReferenceId SaveResult reads.
                    selectedResult.ActualResult = result;
                    // find dependency
                    if (selectedResult.Object.HasDependency)
                    {
                        // The dependency is looked up by database reference among the entries
                        // created so far; if it has not been recreated yet, null is stored.
                        selectedResult.Dependency = _selectedResults
                            .FirstOrDefault(p => p.Object.DbReferenceId == result.Dependency.DbReferenceId)?.Object;
                    }
                }
            }
            // Sends the final selection to the properties view model again, after all saved values
            // have been copied in.
            OnSelectedResultChanged(SelectedResult);
        }

        private void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            // Re-raised so that bindings read localized names again.
            RaisePropertiesChanged(nameof(ResultMetadataList));
            RaisePropertiesChanged(nameof(SelectedResults));
        }

        private void SaveResult(SelectableResult selectableResult)
        {
            // New entries are first registered as selected results for the test, with their
            // dependency's reference if there is one, and the returned id is stored on the result;
            // the entry's own Save then writes with that id.
            var resultID = selectableResult.ActualResult.DbReferenceId;
            if (selectableResult.IsNew)
            {
                resultID = _forceTestDataSource.SaveSelectedResults(selectableResult.Metadata.Id,
                    selectableResult.Metadata.Name, selectableResult.Dependency?.DbReferenceId, TestViewModel.Test.TestID);
                selectableResult.Object.DbReferenceId = resultID;
            }

            selectableResult.Save(_forceTestDataSource, resultID);
        }

        /// <summary>
        /// Inserts a new entry at index without adding it to AddedResults, renumbers the Tags from
        /// index onward, then reassigns the previous selection, which reruns the selection flow.
        /// </summary>
        internal SelectableResult CreateDependentResult(IForceResult forceResult, int index)
        {
            var result = SelectedResult;
            var selectableResult = new SelectableResult(ResultManager.CreateResult(forceResult, DataSources), false);
            selectableResult.UpdateProperties(SelectedDataSourceDataPoints);
            _selectedResults.Insert(index, selectableResult);
            // update tag here
            for (var i = index; i < _selectedResults.Count; i++)
            {
                if (_selectedResults[i] is not null)
                {
                    _selectedResults[i].Tag = i;
                }
            }

            SelectedResult = result;
            return selectableResult;
        }

        internal void OnTestRecordSelectionChanged()
        {
            RaisePropertiesChanged(nameof(TestParameters));
        }

        public void UpdateResultDependencies()
        {
            // Only entries whose result has dependencies write their dependency to the data
            // source.
            _selectedResults.Where(p => p.Object.HasDependency).ForEach(p => p.UpdateDbDependency(_forceTestDataSource));
        }

        public void Save()
        {
            foreach (var selectableResult in _selectedResults)
            {
                // Each entry commits its changes against the full list before it is saved.
                selectableResult.CommitChanges(_selectedResults);
                SaveResult(selectableResult);
            }
        }

        public void Load()
        {
            var results = TestViewModel.Test.CurrentTestSetup.Results
                .Select((p, i) => { var o = new SelectableResult(p, true); o.Tag = i; return o; });
            if (results.Any())
            {
                DevExpress.Xpf.CodeView.Extensions.AddRange(SelectedResults, results);
            }
        }
    }

    /// <summary>
    /// Defines category and force result pair
    /// </summary>
    public class CategoryForceResultPair
    {
        /// <summary>
        /// Gets or sets category name
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets result
        /// </summary>
        public IForceResult Result { get; set; }

        public CategoryForceResultPair(string category, IForceResult metadata)
        {
            CategoryName = category;
            Result = metadata;
        }
    }

    /// <summary>
    /// Pairs are equal when their result names match; the hash is taken from the same name, so
    /// Distinct groups pairs the same way Equals does.
    /// </summary>
    public class CategoryResultMetadataComparer : IEqualityComparer<CategoryForceResultPair>
    {
        public bool Equals(CategoryForceResultPair x, CategoryForceResultPair y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
            {
                return false;
            }

            return x.Result.Name == y.Result.Name;
        }

        public int GetHashCode(CategoryForceResultPair obj)
        {
            return obj.Result.Name.GetHashCode();
        }
    }
}
