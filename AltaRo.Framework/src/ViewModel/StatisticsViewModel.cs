/*
 * Holds the statistics calculated from a test's results and exposes summary counts and headers for
 * binding, plus CSV export. UpdateStatistics recalculates the whole set, and UpdateTestResult
 * refreshes pass and fail status from the test's records that are not ignored. Every derived
 * property is a computed getter, so both methods, ClearData and a language change call
 * RaiseNotifications to make bindings read them again.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using DevExpress.Mvvm;
using NLog;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using StandardUnits;

namespace AltaRo.Framework.ViewModel {
    public class StatisticsViewModel : TestExportViewModelBase {
        public StatisticsData StatisticsData { get; private set; }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private int _decimalCounts;

        /// <summary>
        /// The counts fall back to 0 while there is no data, so bindings show zero before the first
        /// calculation.
        /// </summary>
        public int TotalRuns => StatisticsData?.TotalRuns ?? 0;

        public int PassedTestCount => StatisticsData?.RowsPassed ?? 0;

        public int FailedTestCount => StatisticsData?.RowsFailed ?? 0;

        public int NoTestRuns => StatisticsData?.NoRunTests ?? 0;

        public int DecimalPoints {
            get => _decimalCounts;
            set {
                _decimalCounts = value;
                RaisePropertiesChanged("DecimalPoints");
            }
        }

        public StatisticManager StatisticManager { get; private set; }

        public EStatistic[] Headers => StatisticsData?.Keys.ToArray();

        /// <summary>
        /// Column headers come from the Maximum entry's items, and the property is null while the
        /// data is missing or empty.
        /// </summary>
        public StatisticsItem[] ResultHeaders
            => StatisticsData?.Count > 0 ? StatisticsData[EStatistic.Maximum] : null;

        protected override bool OnCanExport(object obj) => StatisticsData?.Count > 0;

        protected override void OnExport(object obj) {
            var success = true;
            string fileName = null;
            try {
                fileName = GetFileName("Csv files (*.csv)|*.csv|All files (*.*)|*.*");
                // An empty or null name, as from a cancelled dialog, writes nothing; each line
                // uses the setup's separator and the current culture.
                if (!string.IsNullOrEmpty(fileName))
                    File.WriteAllLines(fileName,
                        StatisticsData.ToString(((DataExportSetupParams)SetupParams).Separator, CultureInfo.CurrentCulture));
            }
            catch (Exception ex) {
                _logger.Error(@"Error while Exporting Statistics "+ex.Message, ex);
                success = false;
            }

            // A message is shown only when a file name was obtained, so a cancelled dialog stays
            // silent and an error raised before a name exists is only logged.
            if (fileName != null && fileName.Any()) {
                var message = success
                    ? string.Format(
                        LanguageManagerBase.GetLocalizedString("LOCReport_ExportSuccess"),
                        LanguageManagerBase.GetLocalizedString("LOCStatistics_Statistics"))
                    : LanguageManagerBase.GetLocalizedString("LOCReport_ExportError");

                MessageBoxService.ShowMessage(message,
                                              LanguageManagerBase.GetLocalizedString("LOCReport_Export"),
                                              MessageButton.OK,
                                              success
                                                  ? MessageIcon.None
                                                  : MessageIcon.Error);
            }
        }

        internal void ClearData() {
            // Only clears and notifies when there is data, which avoids sending notifications when
            // nothing changed.
            if (StatisticsData != null && StatisticsData.Any()) {
                StatisticsData = null;
                RaiseNotifications();
            }
        }

        private void RaiseNotifications() {
            RaisePropertiesChanged("StatisticsData");
            RaisePropertiesChanged("Headers");
            RaisePropertiesChanged("ResultHeaders");
            RaisePropertiesChanged("PassedTestCount");
            RaisePropertiesChanged("FailedTestCount");
            RaisePropertiesChanged("TotalRuns");
            RaisePropertiesChanged("NoTestRuns");
        }

        public StatisticsViewModel(string exportDirectory) {
            StatisticManager = new StatisticManager();
            SetupParams = new DataExportSetupParams(null) {
                                                        DefaultDirectory = exportDirectory
                                                        };
            // After a language switch every bound value is re-read, so localized texts refresh.
            LanguageManagerBase.Instance.LanguageChangedEvent += (s, e) => RaiseNotifications();
        }

        /// <summary>
        /// Returns a new result without storing it in StatisticsData or raising notifications; a
        /// null testRecords array is passed on as null.
        /// </summary>
        public StatisticsData GetStatisticsData(TestViewModel test, TestRecord[] testRecords) {
            var results = test.Test.CalculatedResultManager.ResultCollection;
            return StatisticManager.Calculate(test.Test.CalculatedResultManager,
                                              testRecords?.ToList());
        }

        public void UpdateStatistics(TestViewModel test) {
            // Passes null for the records and replaces the stored data with the result.
            StatisticsData =
                    StatisticManager.Calculate(test.Test.CalculatedResultManager, null);
            RaiseNotifications();
        }

        public void UpdateTestResult(TestViewModel testViewModel) {
            // Records marked as ignored are left out of the pass and fail update.
            StatisticManager.UpdatePassFailStatus(StatisticsData,
                                                  testViewModel.Test.TestRecords
                                                               .Where(p => !p.IsIgnored).ToArray());
            RaiseNotifications();
        }
    }
}
