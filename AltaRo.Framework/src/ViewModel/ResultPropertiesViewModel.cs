/*
 * Edits the configuration of one calculated result on a working copy while keeping hold of the
 * configuration it came from. The constructor finds the matching test result, builds a fresh
 * result through the test's result manager, copies the original configuration into it and selects
 * it. Selecting a result takes its configuration as the working copy, offers only the data sources
 * its range allows and picks the one matching the range's current unit type. Changing that data
 * source converts the range limits, the minimum and maximum commands fill a limit from recorded
 * readings, and commit or cancel copy configuration between the working copy and the original in
 * opposite directions.
 */
using AltaRo.Common;
using ForceTestResults;
using NLog;
using StandardUnits;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
    /// <summary>
    /// Defines view model for a single result properties
    /// </summary>
    public class ResultPropertiesViewModel : ExtendedViewModelBase
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Configuration of the displayed result: commit writes into it, while cancel and Reset
        /// read from it. It is only assigned when the constructor receives a result, so it stays
        /// null with the one-argument constructor.
        /// </summary>
        private ResultConfigBase _originalResultConfigBase;
        private SelectableResult _selectedResult;
        private DataSourceDescriptor _selectedRangeDataSource;
        /// <summary>
        /// Working copy bound to the view; it is the selected result's own configuration object.
        /// </summary>
        private ResultConfigBase _selectedResultConfigBase;

        /// <summary>
        /// Defines reset given name command
        /// </summary>
        public ICommand ResetGivenNameCommand => new RelayCommand(OnResetGivenName);

        /// <summary>
        /// Defines minimum command
        /// </summary>
        public ICommand MinimumCommand => new RelayCommand(OnMinimum);

        /// <summary>
        /// Defines maximum command
        /// </summary>
        public ICommand MaximumCommand => new RelayCommand(OnMaximum);

        /// <summary>
        /// Defines the commit command for result
        /// </summary>
        public ICommand CommitResultCommand => new DevExpress.Mvvm.AsyncCommand(OnCommitResult);

        /// <summary>
        /// Defines cancel command for result
        /// </summary>
        public ICommand CancelResultCommand => new RelayCommand(OnCancelResult);

        /// <summary>
        /// Gets range available data sources
        /// </summary>
        public DataSourceDescriptor[] RangeDataSources { get; private set; }

        /// <summary>
        /// Gets or set selected range data sources
        /// </summary>
        public DataSourceDescriptor SelectedRangeDataSource
        {
            get => _selectedRangeDataSource;
            set
            {
                // The previous source is kept because the range conversion needs both the old and
                // the new quantity type.
                var oldValue = _selectedRangeDataSource;
                _ = SetProperty(ref _selectedRangeDataSource, value, nameof(SelectedRangeDataSource));
                // Runs even when SetProperty reports no change, because its result is discarded;
                // in that case the unit-type check inside finds nothing to convert.
                OnSelectedRangeDataSourceChanged(oldValue, _selectedRangeDataSource);
            }
        }

        /// <summary>
        /// Every assignment reruns OnSelectedResultChanged without an equality check, which
        /// rebuilds RangeDataSources and reselects a range source.
        /// </summary>
        public SelectableResult SelectedResult
        {
            get => _selectedResult;
            set
            {
                _selectedResult = value;
                OnSelectedResultChanged();
            }
        }

        /// <summary>
        /// Gets or sets selected result properties
        /// </summary>
        public ResultConfigBase SelectedResultConfigBase
        {
            get => _selectedResultConfigBase;
            set
            {
                _selectedResultConfigBase = value;
                RaisePropertiesChanged(nameof(SelectedResultConfigBase));
            }
        }

        /// <summary>
        /// Gets test view model
        /// </summary>
        public TestViewModel TestViewModel { get; }

        private void OnSelectedRangeDataSourceChanged(DataSourceDescriptor oldValue, DataSourceDescriptor newValue)
        {
            // Conversion applies only to value configurations with a calculable range, and only
            // when the new source's unit type differs from that of the range start, i.e. the range
            // is still expressed in the previous quantity.
            if (_selectedResultConfigBase is ResultValueConfig resultValueProperty &&
                _selectedResultConfigBase.RangeCalculable &&
                _selectedRangeDataSource is not null &&
                _selectedRangeDataSource.Unit.UnitType != resultValueProperty.CalculationRange.Start.Unit.UnitType)
            {
                var rangeStart = resultValueProperty.CalculationRange.Start;
                var rangeEnd = resultValueProperty.CalculationRange.End;


                // Asks the test data source to convert both limit amounts for this test from the
                // old quantity type to the new one; on success the converted amounts replace both
                // limits.
                if (TestViewModel.ForceTestDataSource.ConvertResultRangeLimit(TestViewModel.Test.TestID,
                    resultValueProperty.CalculationRange.Start.Amount,
                    resultValueProperty.CalculationRange.End.Amount,
                    oldValue.QuantityType, newValue.QuantityType,
                    out var newStartRangeAmount, out var newEndRangeAmount)
                    )
                {
                    rangeStart.CopyFrom(new BindableAmount(newStartRangeAmount));
                    rangeEnd.CopyFrom(new BindableAmount(newEndRangeAmount));
                }
                else
                {
                    // When conversion fails, the numbers are kept and only relabelled with the new
                    // source's unit, so a start of 5 stays 5 but in the new unit.
                    rangeStart.CopyFrom(new BindableAmount(rangeStart.Value, _selectedRangeDataSource.Unit));
                    rangeEnd.CopyFrom(new BindableAmount(rangeEnd.Value, _selectedRangeDataSource.Unit));
                }
            }
        }

        private void OnSelectedResultChanged()
        {
            SelectedResultConfigBase = _selectedResult?.SelectedResultConfigBase;
            if (SelectedResult.Object.Rangeable)
            {
                // Force is the default when the configuration is not a value configuration or has
                // no range start.
                var rangeType = EQuantity.Force;
                if (SelectedResultConfigBase is ResultValueConfig resultValueProperty &&
                    resultValueProperty.CalculationRange.Start is not null)
                {
                    rangeType = UnitTypeMapper.FromUnitType(resultValueProperty.CalculationRange.Start.Unit.UnitType);
                }

                // Only data sources whose quantity type is listed in the result's range
                // constraints are offered.
                RangeDataSources = TestViewModel.DataSources
                    .Where(p => _selectedResult.Object.RangeConstraints.Contains(p.QuantityType))
                    .ToArray();

                // Yields null when no offered source matches the range quantity; the null check in
                // the change handler then skips conversion.
                SelectedRangeDataSource = RangeDataSources.FirstOrDefault(p => p.QuantityType == rangeType);
            }
            else
            {
                // Results without a range offer no sources; SelectedRangeDataSource itself is left
                // unchanged.
                RangeDataSources = null;
            }

            // Raised in both branches because RangeDataSources has a plain private setter that
            // does not notify.
            RaisePropertiesChanged(nameof(RangeDataSources));
        }

        private void OnResetGivenName(object obj)
        {
            if (_selectedResultConfigBase is not null)
            {
                _selectedResultConfigBase.GivenName = _selectedResultConfigBase.UniqueName;
            }
        }

        private void OnMinimum(object obj)
        {
            // The command parameter must be a ResultRangeLimit; any other value becomes null and
            // UpdateRange does nothing.
            UpdateRange(obj as ResultRangeLimit, false);
        }

        private void OnMaximum(object obj)
        {
            UpdateRange(obj as ResultRangeLimit, true);
        }

        private async Task OnCommitResult()
        {
            await Task.Run(() =>
            {
                // Runs on a pool thread and copies only when Equals reports that the working copy
                // differs from the original.
                if (!_originalResultConfigBase.Equals(_selectedResultConfigBase))
                {
                    _originalResultConfigBase.CopyFrom(_selectedResultConfigBase);
                }
            });
        }

        private void OnCancelResult(object obj)
        {
            // Reverse direction of commit: the original overwrites the edits in the working copy.
            if (!_originalResultConfigBase.Equals(_selectedResultConfigBase))
            {
                _selectedResultConfigBase.CopyFrom(_originalResultConfigBase);
            }
        }

        private void UpdateRange(ResultRangeLimit rangeLimit, bool max)
        {
            // Requires at least one test record, since the limit is taken from recorded readings.
            if (rangeLimit is not null &&
                TestViewModel.TestRecords.Count > 0)
            {
                // Smallest or largest reading (chosen by max) of the selected range source for
                // this test, in that source's unit.
                float testReading = TestViewModel.ForceTestDataSource.GetTestReadingMinMax(TestViewModel.Test.TestID,
                    SelectedRangeDataSource, max);
                var unit = rangeLimit.Start.Unit;

                // Converted into the unit of the start limit, which is also used when the end
                // limit is written.
                var convertedValue = new TypedUnits.Amount(testReading, SelectedRangeDataSource.Unit)
                    .ConvertedTo(unit);
                if (max)
                {
                    rangeLimit.End.Value = convertedValue.Value;
                }
                else
                {
                    rangeLimit.Start.Value = convertedValue.Value;
                }
            }
        }

        /// <summary>
        /// Reset result custom properties to as default
        /// </summary>
        public void Reset()
        {
            // Restores the original onto the result object's own configuration, not onto the
            // separate working copy.
            if (SelectedResult.Object.Configuration is not null)
                SelectedResult.Object.Configuration.CopyFrom(_originalResultConfigBase);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testVM">Defines test view model</param>
        public ResultPropertiesViewModel(TestViewModel testVM) : this(testVM, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testVM">Defines test view model</param>
        public ResultPropertiesViewModel(TestViewModel testVM, IDisplayResult calculatedResult)
        {
            TestViewModel = testVM;
            if (calculatedResult is not null)
            {
                _originalResultConfigBase = calculatedResult.ColumnConfig;
                // The test result is found by matching configuration Id with the displayed
                // result's column configuration.
                var result = TestViewModel.Results.FirstOrDefault(p => p.Configuration.Id == calculatedResult.ColumnConfig.Id);
                if (result is not null)
                {
                    // A new result instance is created so edits stay off the test's result until
                    // commit copies them back.
                    var forceResult = TestViewModel.Test.ResultManager.CreateResult(result, TestViewModel.TestDataSources);
                    forceResult.Configuration.CopyFrom(_originalResultConfigBase);
                    // Assigning through the property triggers range source setup for the new
                    // entry.
                    SelectedResult = new SelectableResult(forceResult, true);
                }
            }
        }
    }
}
