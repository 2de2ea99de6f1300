/*
 * Applies result selection changes to a test and tracks the per-record result calculations that
 * follow, showing a progress dialog while they run. BeginSetup creates a ResultSelectionViewModel.
 * EndSetup then applies its added and removed results: a new test only appends, and an edited test
 * removes results along with their dependents before appending. Records hooked up through
 * RegisterResultCalculations report status changes. An InProgress status opens the dialog, and
 * every other status increments a counter under a lock. When the counter reaches the expected row
 * count, or that count is zero, statistics are recomputed, or the selection is reverted after a
 * cancel, and then the dialog closes. GetResultReportItems flattens records into report rows.
 */
using AltaRo.Common;
using AltaRo.Framework.Converters;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using ForceTestResults;
using NLog;
using SciChart.Charting.Model.ChartSeries;
using RALMEFEN.ResultManager;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
	public class ResultViewModel : DialogHelperObservableObject
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Read once during type initialization, so an Application must already exist when this
		/// type is first used.
		/// </summary>
		private static System.Windows.Threading.Dispatcher Dispatcher = Application.Current.Dispatcher;
		/// <summary>
		/// Guards the two row counters, which completion events from several records update.
		/// </summary>
		private readonly object _syncObject = new object();

		#region Members
		private ForceTestDataSource _forceTestDataSource;
		/// <summary>
		/// Expected number of completion events in the current batch. AppendResults sets it to the
		/// record count, RegisterResultCalculations sets it to 1, and TestLoadCompleted sets it to
		/// 0. Zero lets the next started calculation supply the count.
		/// </summary>
		private int _rowsToCalculateResults;
		/// <summary>
		/// Completion events received so far in the current batch; reset to zero when the batch
		/// ends.
		/// </summary>
		private int _rowsResultCalculated;
		/// <summary>
		/// Deferred because ProgressDialogService is assigned through its internal setter after
		/// construction; the factory reads the service only on first access to Value.
		/// </summary>
		private readonly Lazy<ProgressViewModel> _resultCalculationProgressViewModel;
		private bool _resultCalculationInProgress = false;
		/// <summary>
		/// Feeds CancelResultsCommand's can-execute; it is cleared on cancel, so a second press is
		/// refused.
		/// </summary>
		private bool _canCancelResultCalculation;
		/// <summary>
		/// Set by BeginSetup and read by EndSetup to pick between appending and a full add/remove
		/// update.
		/// </summary>
		private ETestCreation _testOption;
		#endregion

		#region Events
		public event EventHandler<EResultStatus>? ResultCalculationStatusChanged;
		public event EventHandler<IForceResult[]> ResultsAdded;
		public event EventHandler<IForceResult[]> ResultsRemoved; 
		#endregion

		#region Properties
		public TestViewModel TestViewModel { get; }
		public Test? Test => TestViewModel.Test;
		public TestSetupParams TestParameters => TestViewModel.TestParameters;
		public StatisticsViewModel StatisticsViewModel { get; }

		public IForceResult[] Results => Test.Results;

		/// <summary>
		/// Indicates whether result calculation is in progress
		/// </summary>
		public bool IsResultCalculationInProgress
		{
			get => _resultCalculationInProgress;
			internal set
			{
				_resultCalculationInProgress = value;
				RaisePropertiesChanged(nameof(IsResultCalculationInProgress));
			}
		}

		/// <summary>
		/// Gets ResultSelectionViewModel
		/// </summary>
		public ResultSelectionViewModel ResultSelectionViewModel { get; private set; }

		/// <summary>
		/// Gets or sets a shared instance of <see cref="IDialogService"></see>
		/// </summary>
		public IDialogService ProgressDialogService { get; internal set; }


		/// <summary>
		/// Represents a command to cancel the result calculation progress
		/// </summary>
		public ICommand CancelResultsCommand => new RelayCommand(
			p => OnCancelResultCalculation(),
			p => _canCancelResultCalculation
		);
		#endregion

		#region Constructor
		public ResultViewModel(TestViewModel testViewModel, StatisticsViewModel statisticsViewModel)
		{
			TestViewModel = testViewModel;
			StatisticsViewModel = statisticsViewModel;
			_forceTestDataSource = testViewModel.ForceTestDataSource;

			_resultCalculationProgressViewModel = new Lazy<ProgressViewModel>(
					() => new ProgressViewModel(
						LanguageManager.GetLocalizedString("LOCResult_ResultCalcTitle"),
						Application.Current.Dispatcher,
						ProgressDialogService,
						CancelResultsCommand)
			);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Marks the cancel on the progress model before asking each record to stop, so the
		/// completion handler sees HasCancelRequested and reverts the selection instead of updating
		/// statistics.
		/// </summary>
		private void OnCancelResultCalculation()
		{
			_canCancelResultCalculation = false;
			_resultCalculationProgressViewModel.Value.HasCancelRequested = true;
			TestViewModel.TestRecords.ForEach(p => ((TestRecordViewModel)p).TestRecord.CancelResultCalculation());
		}

		/// <summary>
		/// Removals run before additions. Each removed result is extended with the selected results
		/// whose Dependencies contain its id, so dependents are not left behind. Only direct
		/// dependents are collected; dependents of those dependents are not searched.
		/// </summary>
		private void UpdateAndCalculateResults(IEnumerable<SelectableResult> addedResults, IEnumerable<SelectableResult> removedResults)
		{
			try
			{
				bool recalculateStats = false;

				if (removedResults.Any())
				{
					var resultsToRemove = new List<SelectableResult>();
					foreach (var result in removedResults)
					{
						resultsToRemove.Add(result);

						// Remove reliant results
						var reliantResults = ResultSelectionViewModel.SelectedResults
							.Where(p => p.Result.Dependencies != null &&  p.Result.Dependencies.Contains(result.Metadata.Id)).ToArray();
						if (reliantResults.Any())
							resultsToRemove.AddRange(reliantResults);
					}
					RemoveResults(resultsToRemove.ToArray());
					recalculateStats = true;
				}

				if(addedResults.Any())
				{
					AppendResults(addedResults.ToArray());
					recalculateStats = true;
				}

				// Reached only when both lists are empty. The selection is saved and statistics
				// refreshed here, work that AppendResults (save) and RemoveResults (statistics) do
				// otherwise.
				if (!recalculateStats)
				{
					ResultSelectionViewModel.Save();
					StatisticsViewModel.UpdateStatistics(TestViewModel);
				}
				
				// Runs whether or not anything changed, so dependency choices always reflect the
				// final selection.
				ResultSelectionViewModel.UpdateResultDependencies();
			}
			catch (Exception e)
			{
				_logger.Error(e, "Error occured while updating the results from ResultProperties ExtendedViewModel");
				// The in-progress flag is cleared when an update throws, so the screen is not
				// left locked.
				IsResultCalculationInProgress = false;
			}
		}

		private void Configuration_ColumnModified(object sender, ResultPropertyEventArgs e)
		{
			// Events from senders that are not a ResultValueConfig are ignored; otherwise the
			// changed config is persisted through the test.
			if (sender is not ResultValueConfig config) return;
			Test.UpdateResultConfig(_forceTestDataSource, config);
		}

		private void TestRecordResultCalculationStatusChanged(object sender, TestRecordViewModel.ResultStatusEventArgs resultStatusEventArgs)
		{
			if (resultStatusEventArgs.ResultStatus == EResultStatus.InProgress)
			{
				// The expected count defaults to all records and is narrowed to the records
				// carrying the given result config. It is used only if no count is set yet (see
				// OnResultCalculationStarted).
				var resultRunCount = TestViewModel.TestRecords.Count;
				if (resultStatusEventArgs.ResultConfig != null)
				{
					resultRunCount = TestViewModel.Test.GetTestRecordsWithResult(resultStatusEventArgs.ResultConfig);
				}
				OnResultCalculationStarted(resultRunCount, resultStatusEventArgs.IsCancellable);
				return;
			}

			// Increment the calculation count, for processing while concurrently calculating the measurements
			lock (_syncObject)
			{
				// Example: AppendResults on 4 records sets the expected count to 4. The first
				// three completions report progress, and the fourth ends the batch.
				_rowsResultCalculated++;
				_logger.Debug($"Received result completion event for Test#{((TestRecordViewModel)sender).TestRecord.TestID} with total count {_rowsResultCalculated}");

				// Note: whenever the test->result configuration changed while calculating results, the _rowsToCalculateResults is set to zero.
				// In such cases, the statistics calculations get ignored by the below condition.
				if (_rowsToCalculateResults == 0 || _rowsResultCalculated >= _rowsToCalculateResults)
				{
					try
					{
						// After a cancel, the partially applied selection is undone instead of
						// computing statistics on incomplete results.
						if (!_resultCalculationProgressViewModel.Value.HasCancelRequested)
						{
							_logger.Debug("All result calculations are completed. Calculation of Statistics begins...");
							StatisticsViewModel?.UpdateStatistics(TestViewModel);
							Test.UpdateBreakAndLimit();
						}
						else
						{
							RevertResults();
						}
					}
					catch (Exception e)
					{
						_logger.Error($"Error on Data Calculation Complete {e.Message}", e);
					}
					finally
					{
						// Both counters are reset, so the next batch starts from zero. Listeners
						// get Error after a cancel and None otherwise, and the dialog closes even
						// if the work above threw.
						_rowsResultCalculated = 0;
						_rowsToCalculateResults = 0;
						ResultCalculationStatusChanged?.Invoke(this, _resultCalculationProgressViewModel.Value.HasCancelRequested ? EResultStatus.Error : EResultStatus.None);

						OnResultCalculationCompleted();
					}
				}
				else
				{
					// The double cast avoids integer division. For 3 of 4, the progress is 3.0 / 4
					// * 100 = 75 instead of 0.
					OnResultCalculationProgress((double)_rowsResultCalculated / _rowsToCalculateResults * 100, 
						string.Format(LanguageManager.GetLocalizedString("LOCResult_ResultCalcProgress"), _rowsResultCalculated, _rowsToCalculateResults));
					IsResultCalculationInProgress = true;
				}
			}
		}

		/// <summary>
		/// While a batch runs, the per-record update is skipped, because the batch end recomputes
		/// all statistics.
		/// </summary>
		private void OnTestResultChanged(object sender, bool? testResult)
		{
			// Update statistics if there is no result calculation in progress.
			if (!IsResultCalculationInProgress)
			{
				StatisticsViewModel.UpdateTestResult(TestViewModel);
			}
		}

		/// <summary>
		/// Queued on the UI dispatcher, so it runs asynchronously to the caller. It removes what
		/// the selection added and re-appends what it removed, and the re-append starts a new
		/// calculation batch.
		/// </summary>
		private void RevertResults()
		{
			Application.Current.Dispatcher.BeginInvoke(() =>
			{
				RemoveResults(ResultSelectionViewModel.AddedResults.ToArray());
				AppendResults(ResultSelectionViewModel.RemovedResults.ToArray());
			});
		}

		/// <summary>
		/// Null or empty input returns before any dialog opens. The expected count is set before
		/// OnResultCalculationStarted, so that method's fallback does not overwrite it. Observers
		/// receive the original ActualResult instances, not the edited objects.
		/// </summary>
		private void AppendResults(IEnumerable<SelectableResult> results)
		{
			if (results is null || !results.Any()) return;
			_rowsToCalculateResults = TestViewModel.TestRecords.Count;
			OnResultCalculationStarted(_rowsToCalculateResults, true);
			ResultSelectionViewModel.Save();
			Test.AppendResults(results.Select(p => p.Object).ToArray());

			ResultsAdded?.Invoke(this, results.Select(p => p.ActualResult).ToArray());
		}

		/// <summary>
		/// With no test records, nothing happens. The dialog opens and the progress is reset to 0
		/// only for the first start of a batch; later starts just update whether cancelling is
		/// allowed.
		/// </summary>
		private void OnResultCalculationStarted(int resultRunCount, bool canCancel)
		{
			// Open the dialog only if atleast one record
			if (TestViewModel.TestRecords.Any())
			{
				_canCancelResultCalculation = canCancel;
				if (!IsResultCalculationInProgress)
				{
					OnResultCalculationProgress(0, LanguageManager.GetLocalizedString("LOCResult_ResultCalculationProgress"));
					_resultCalculationProgressViewModel.Value.ShowDialog();

					if (_rowsToCalculateResults <= 0)
					{
						_rowsToCalculateResults = resultRunCount;
					}
				}
				IsResultCalculationInProgress = true;
			}
		}

		private void OnResultCalculationProgress(double percentage, string? text)
		{
			_resultCalculationProgressViewModel.Value.Update(percentage, text);
		}

		private void OnResultCalculationCompleted()
		{
			_resultCalculationProgressViewModel.Value?.CloseDialog();
			IsResultCalculationInProgress = false;
		}

		/// <summary>
		/// Intialize the ResultSelectionViewModel
		/// </summary>
		/// <param name="testOption">The parameter notifies whether this method is called in new or copy of test or in edit test situation</param>
		public void BeginSetup(ETestCreation testOption)
		{
			_testOption = testOption;
			ResultSelectionViewModel = new ResultSelectionViewModel(TestViewModel, null, true);
			AssignParentViewModel(ResultSelectionViewModel);

			RaisePropertiesChanged(nameof(ResultSelectionViewModel));
		}

		/// <summary>
		/// Does nothing before BeginSetup has run, or for any option other than New and Edit.
		/// </summary>
		public void EndSetup()
		{
			if (ResultSelectionViewModel is not null)
			{
				if (_testOption == ETestCreation.New)
				{
					AppendResults(ResultSelectionViewModel.AddedResults);
				}
				else if(_testOption == ETestCreation.Edit)
				{
					UpdateAndCalculateResults(ResultSelectionViewModel.AddedResults, ResultSelectionViewModel.RemovedResults);
				}
			}
		}

		/// <summary>
		/// Register calculation events to listen for calculation initiated and completed events to show result calculation loader dialog.
		/// </summary>
		/// <param name="testRecordViewModel">The <see cref="TestRecordViewModel"/> of the measurement</param>
		public void RegisterResultCalculations(TestRecordViewModel testRecordViewModel)
		{
			testRecordViewModel.ResultCalculationStatusChanged += TestRecordResultCalculationStatusChanged;
			testRecordViewModel.TestRecord.TestResultChanged += OnTestResultChanged;
			_rowsToCalculateResults = 1;
		}

		/// <summary>
		/// With the count at zero, the next InProgress event sets the expected count. A completion
		/// arriving while it is still zero ends the batch at once.
		/// </summary>
		public void TestLoadCompleted()
		{
			_rowsToCalculateResults = 0;
		}

		/// <summary>
		/// Results are matched to the current setup by Metadata.Id, and ids not found are skipped.
		/// The ResultsRemoved event still lists every passed result.
		/// </summary>
		public void RemoveResults(params SelectableResult[] results)
		{
			if(results is not null && results.Any())
			{
				foreach (var r in results)
				{
					var result = Test.CurrentTestSetup.Results.FirstOrDefault(x => x.Metadata.Id == r.Metadata.Id);
					if (result is not null)
					{
						Test.DeleteResult(result);
						_forceTestDataSource.RemoveSelectedResult(result.Metadata.Id, Test.TestID);
					}
				}
				ResultsRemoved?.Invoke(this, results.Select(p => p.ActualResult).ToArray());
				StatisticsViewModel.UpdateStatistics(TestViewModel);
				Test.UpdateLastUsedDate(_forceTestDataSource);
			}
		}

		public void UpdateStatistics()		
		{
			StatisticsViewModel.UpdateStatistics(TestViewModel);
		}

		/// <summary>
		/// The status value is not used; only the TestParameters binding is refreshed.
		/// </summary>
		public void Update(ETestStatus data)
		{
			RaisePropertiesChanged(nameof(TestParameters));
		}

		/// <summary>
		/// Ignored records are skipped. Status and stop reason are inserted at positions 0 and 1 of
		/// the shared list, while the other rows are appended. Example: for records A then B, the
		/// list is B status, B stop, A status, A stop, A's rows, then B's rows.
		/// </summary>
		public ResultReportItem[] GetResultReportItems(TestRecord[] records)
		{
			var reportItems = new List<ResultReportItem>();
			var validRecords = records.Where(p => !p.IsIgnored).ToArray();
			for (int i = 0; i < validRecords.Count(); i++)
			{
				var record = validRecords[i];
				// Test Result
				reportItems.Insert(0, new ResultReportItem(record.TestRowID, LanguageManager.GetLocalizedString("LOCResult_Status"), record.TestResult) { Type = TypeCode.Boolean });

				// Stop Reason
				reportItems.Insert(1, new ResultReportItem(record.TestRowID, LanguageManager.GetLocalizedString("LOCResult_StopReason"), record.StopReason) { Type = TypeCode.String });

				var resultCollection = record.ResultCollection;
				for (var c = 0; c < resultCollection.Count; c++)
				{
					try
					{
						// The config is taken by the same index from the manager's collection. A
						// failure at an index is logged, and only that row is left out.
						var configuration = record.CalculatedCalculatedResultManager.ResultCollection[c].ColumnConfig;
						var result = resultCollection[c];

						var reportItem =
							new ResultReportItem(record.TestRowID,
							IDToLocalizedStringConverter.GetLocalizedString("LOCResult_", configuration.GivenName), result.FormattedResultValue)
							{
								IsPassed = result.IsPassed,
								Type = result.ResultValueType,
								Unit = (configuration as ResultValueConfig)?.DisplayUnit
							};
						reportItems.Add(reportItem);
					}
					catch (Exception e)
					{
						_logger.Debug(e, $"Error occured while creating result report item at {c} index for test run#{record.TestID}");
					}
				}
				// A record with no tolerance limit counts as passed.
				reportItems.Add(new ResultReportItem(record.TestRowID, LanguageManager.GetLocalizedString("LOCResult_ToleranceRange"), record.ToleranceLimit?.ToString()) { IsPassed = record.ToleranceLimit is null || record.IsWithinToleranceLimit });
				reportItems.Add(new ResultReportItem(record.TestRowID, LanguageManager.GetLocalizedString("LOCResult_Note"), record.Note));
			}

			return reportItems.ToArray();
		}
		#endregion
	}
}
