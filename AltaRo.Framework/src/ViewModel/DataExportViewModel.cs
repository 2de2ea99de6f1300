/*
 * Exports test records to delimited text files, either when the user asks or automatically after a
 * run. Both OnExport and AutoExport go through ExportData, which rejects Excel, gets a path, shows
 * a progress dialog and hands off to ExportAsCsv. ExportAsCsv picks a writer by data type:
 * readings, results, or the statistics table. All export options (the auto-export flags, the
 * separator and the export type) live in SetupParams as a DataExportSetupParams. Any change to
 * them re-raises CanExport and CanPreview, and Save and Load persist them through the test's data
 * source.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.Model.Export;
using DevExpress.Mvvm;
using NLog;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
    public class DataExportViewModel : TestExportViewModelBase
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created on the first ExportAsCsv call and reused by every later export of this instance.
        /// </summary>
        private IReadingExport _stringSeparatedExport = null;
        /// <summary>
        /// Replaced on each ExportData call that has a path, and kept so the finally block can
        /// close the same dialog it opened.
        /// </summary>
        private ProgressViewModel _progressViewModel;

        public TestViewModel TestViewModel { get; private set; }

        /// <summary>
        /// These three flags read and write straight through to the setup parameters. The cast
        /// assumes SetupParams is still the DataExportSetupParams the constructor assigned.
        /// </summary>
        public bool IsAutoExportData
        {
            get
            {
                return ((DataExportSetupParams)SetupParams).IsAutoExport;
            }

            set
            {
                ((DataExportSetupParams)SetupParams).IsAutoExport = value;
            }
        }

        public bool IsAutoExportResults
        {
            get
            {
                return ((DataExportSetupParams)SetupParams).IsAutoExportResults;
            }

            set
            {
                ((DataExportSetupParams)SetupParams).IsAutoExportResults = value;
            }
        }

        public bool IsAutoExportStatistics
        {
            get
            {
                return ((DataExportSetupParams)SetupParams).IsAutoExportStatistics;
            }

            set
            {
                ((DataExportSetupParams)SetupParams).IsAutoExportStatistics = value;
            }
        }

        public AltaRo.Common.IDialogService ProgressDialogService { get; set; }

        /// <summary>
        /// Each read builds a new command around OnCancelExport, and ExportData passes it to the
        /// progress dialog it creates.
        /// </summary>
        public ICommand CancelLoadCommand
        {
            get
            {
                return new RelayCommand(OnCancelExport);
            }
        }

        private void OnCancelExport(object obj)
        {
        }

        /// <summary>
        /// Returns true only when a non-empty path was obtained and ExportAsCsv finished without
        /// throwing. With a null or empty path nothing is shown and the result is false. An
        /// exception from the export still propagates to the caller, after the dialog has closed.
        /// </summary>
        private async Task<bool> ExportData(string fileName, EDataExport exportType, EDataType dataType, params TestRecord[] records)
        {
            bool result = false;

            var prmX = this.TestViewModel.GraphParamsViewModel.PrimaryXAxis;
            var prmY = this.TestViewModel.GraphParamsViewModel.PrimaryYAxis;

            // AutoExport passes the configured export type, so an Excel setting throws here before
            // any dialog appears, and AutoExport's catch logs it.
            if (exportType == EDataExport.Excel)
            {
                throw new NotSupportedException($"Exporting as {exportType} is not supported");
            }

            // A null fileName marks a manual export, so the user is asked for a path with a CSV
            // filter. An auto-export name is used as given.
            string filePath = fileName == null ? GetFileName("Csv files (*.csv)|*.csv|All files (*.*)|*.*") : fileName;

            if ((filePath != null) && (filePath.Any()))
            {
                _progressViewModel = new ProgressViewModel(AltaRo.Common.LanguageManagerBase.GetLocalizedString("LOCTest_DataExport"), Application.Current.Dispatcher, ProgressDialogService, CancelLoadCommand)
                {
                    IsIndeterminateProgress = true,
                };

                _progressViewModel.UpdateProgressText("Exporting...");
                _progressViewModel.ShowDialog();

                // Files chosen by the user are overwritten. Auto-export names are passed with
                // overwriteFile false. The progress dialog closes even when the export fails.
                try
                {
                    await ExportAsCsv(records, filePath, dataType, (null == fileName));
                    result = true;
                }
                finally
                {
                    _progressViewModel.CloseDialog();
                }
            }

            return result;
        }

        /// <summary>
        /// Readings and Results go through the string-separated exporter with the overwrite flag
        /// and the configured separator. Any other data type falls through to the statistics
        /// branch.
        /// </summary>
        private async Task ExportAsCsv(TestRecord[] testRecords, string fileName, EDataType dataType, bool overwriteFile)
        {
            if (_stringSeparatedExport == null)
            {
                _stringSeparatedExport = new StringSeparatedReadingExport();
            }

            // Statistics are written as the statistics page exports its table, over the given runs;
            // the table replaces the file, as the test's statistics change with each run.
            if (dataType == EDataType.Readings)
            {
                await _stringSeparatedExport.ExportReadings(testRecords, fileName, overwriteFile, (SetupParams as DataExportSetupParams).Separator);
            }
            else if (dataType == EDataType.Results)
            {
                await _stringSeparatedExport.ExportResults(this.TestViewModel.Test, testRecords, fileName, overwriteFile, (SetupParams as DataExportSetupParams).Separator);
            }
            else
            {
                System.IO.File.WriteAllLines(fileName, this.TestViewModel.ResultViewModel.StatisticsViewModel.GetStatisticsData(this.TestViewModel, testRecords)
                    .ToString((SetupParams as DataExportSetupParams).Separator, System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Subscribing here means every later change to the export options re-evaluates CanExport
        /// and CanPreview.
        /// </summary>
        public DataExportViewModel(TestViewModel testViewModel)
        {
            this.TestViewModel = testViewModel;
            SetupParams = new DataExportSetupParams(testViewModel.Test);
            SetupParams.PropertyChanged += SetupParams_PropertyChanged;
        }

        /// <summary>
        /// Both properties are raised whichever option changed, since the handler does not look at
        /// e.PropertyName.
        /// </summary>
        private void SetupParams_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertiesChanged("CanExport");
            RaisePropertiesChanged("CanPreview");
        }

        /// <summary>
        /// Any IEnumerable parameter enables export, even when the base check would refuse it.
        /// </summary>
        protected override bool OnCanExport(object obj)
        {
            return obj is IEnumerable || base.OnCanExport(obj);
        }

        /// <summary>
        /// This is async void, so every failure is caught and logged below rather than reaching the
        /// command. The defaults are the view's selected records exported as readings. A
        /// Tuple&lt;bool, object&gt; parameter switches to the data type in Item2 and to the
        /// setup's own record selection; Item1 is not read.
        /// </summary>
        protected override async void OnExport(object obj)
        {
            try
            {
                var records = this.TestViewModel.SelectedTestRecords.Select(p => p.TestRecord).ToArray();

                EDataType dataType = EDataType.Readings;

                if (obj is Tuple<bool, object> param)
                {
                    // Item2 must be a boxed EDataType; anything else throws InvalidCastException,
                    // which the outer catch logs.
                    dataType = (EDataType)param.Item2;

                    if (!SetupParams.SelectedTestRecords.Any())
                    {
                        ShowNoRecordMessage(AltaRo.Common.LanguageManagerBase.GetLocalizedString("LOCTest_DataExport"), LanguageManagerBase.GetLocalizedString("LOCReport_Export"));
                        return;
                    }

                    records = SetupParams.SelectedTestRecords.ToArray();
                }
                else
                {
                    // After logging, the export still runs, using the view's selection as
                    // readings.
                    _logger.Error("Invalid command parameter received while exporting datapoints");
                }

                // A null fileName makes ExportData prompt for the path, and a cancelled prompt
                // returns false, so no success message is shown.
                if (await ExportData(null, EDataExport.StringSeparated, dataType, records))
                {
                    // The data type's name picks the localized label, e.g. Statistics looks up
                    // LOCReport_Statistics.
                    string message = string.Format(LanguageManagerBase.GetLocalizedString("LOCReport_ExportSuccess"), LanguageManagerBase.GetLocalizedString($"LOCReport_{dataType}"));
                    this.MessageBoxService.ShowMessage(message, LanguageManagerBase.GetLocalizedString("LOCReport_Export"), MessageButton.OK);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while Exporting:{0}", ex);
            }
        }

        /// <summary>
        /// Exports one finished record for each enabled kind, in the order readings, results,
        /// statistics. Every step shares one try, so the first failure skips the remaining kinds.
        /// The file extension follows the configured export type.
        /// </summary>
        internal async void AutoExport(TestRecordViewModel testRecordViewModel)
        {
            try
            {
                string extension = ((EDataExport)SetupParams.ExportType) == EDataExport.Excel ? ".xls" : ".csv";

                if (IsAutoExportData)
                {
                    string autoFileName = GetAutoFileName(this.TestViewModel, testRecordViewModel, string.Empty, extension, true);
                    await ExportData(autoFileName, (EDataExport)SetupParams.ExportType, EDataType.Readings, testRecordViewModel.TestRecord);
                }

                if (IsAutoExportResults)
                {
                    string autoFileName = GetAutoFileName(this.TestViewModel, testRecordViewModel, AltaRo.Common.LanguageManagerBase.GetLocalizedString("LOCTest_Results"), extension, false);
                    await ExportData(autoFileName, (EDataExport)SetupParams.ExportType, EDataType.Results, testRecordViewModel.TestRecord);
                }

                if (IsAutoExportStatistics)
                {
                    string autoFileName = GetAutoFileName(this.TestViewModel, testRecordViewModel, AltaRo.Common.LanguageManagerBase.GetLocalizedString("LOCStatistics_Statistics"), extension, false);
                    // Statistics cover all of the test's records, not just the one that triggered
                    // the auto-export.
                    await ExportData(autoFileName, (EDataExport)SetupParams.ExportType, EDataType.Statistics, this.TestViewModel.Test.TestRecords.ToArray());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error while AtoExporting:{0}", ex);
            }
        }

        /// <summary>
        /// Save and Load persist the export options through the test's ForceTestDataSource.
        /// </summary>
        internal void Save()
        {
            SetupParams.Save(this.TestViewModel.ForceTestDataSource);
        }

        internal void Load()
        {
            SetupParams.Load(this.TestViewModel.ForceTestDataSource);
        }
    }
}
