/*
 * Exercises statistics and export: the median helper, the statistics view model's export command
 * with fake dialog and message-box services, and export settings saved per test. SaveDialog
 * behaves as if the user chose Chosen, or cancelled when Chosen is null, and returns itself as the
 * chosen file. MessageBox records only the icon of each message and answers OK. Statistics starts
 * the program host, builds the view model, registers both fakes and, by default, sets two
 * statistics with no items through reflection so that the export has a header to write.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel;
using DevExpress.Mvvm;
using ForceTestResults;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// Under Mono, TestRecord, TestViewModel and ResultValueConfig hold WPF colours and
    /// do not load, so StatisticManager.Calculate, DataExportViewModel and StringSeparatedReadingExport
    /// cannot run here; these tests go through StatisticsViewModel as MainViewModel makes it, the
    /// statistics' median, and the export settings' rows.
    /// </summary>
    public class StatisticsExportTests
    {
        /// <summary>
        /// Creating a directory that already exists is a no-op, so every test instance can run this
        /// and share the folder.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DradeLixStatistics")).FullName;

        internal class SaveDialog : ISaveFileDialogService, IFileInfo
        {
            /// <summary>
            /// When Chosen is null, ShowDialog returns false, which the export treats as a cancel.
            /// </summary>
            public string Chosen;
            public string Filter { get; set; }
            public int FilterIndex { get; set; }
            public string InitialDirectory { get; set; }
            public string Title { get; set; }
            /// <summary>
            /// The dialog stands for its own file, so DirectoryName and Name both come from Chosen.
            /// </summary>
            public IFileInfo File => this;
            public string DirectoryName => Path.GetDirectoryName(Chosen);
            public string Name => Path.GetFileName(Chosen);
            /// <summary>
            /// The fileOK callback is never invoked.
            /// </summary>
            public bool ShowDialog(System.Action<CancelEventArgs> fileOK, string directoryName, string fileName) => Chosen != null;
        }

        internal class MessageBox : IMessageBoxService
        {
            public readonly List<MessageIcon> Shown = new List<MessageIcon>();
            public MessageResult Show(string text, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
            {
                // Only the icon is recorded, and the text and buttons are dropped.
                Shown.Add(icon);
                return MessageResult.OK;
            }
        }

        private StatisticsViewModel Statistics(SaveDialog dialog, MessageBox messages, bool withData = true)
        {
            // The host is started before the view model is built.
            ProgramHost.Start();
            var viewModel = new StatisticsViewModel(_folder) { DecimalPoints = 2 };
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(dialog);
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(messages);
            // Only UpdateStatistics(TestViewModel) fills the statistics, and TestViewModel does not load here.
            if (withData)
                typeof(StatisticsViewModel).GetProperty(nameof(StatisticsViewModel.StatisticsData)).SetValue(viewModel,
                    new StatisticsData { { EStatistic.Maximum, new StatisticsItem[0] }, { EStatistic.Mean, new StatisticsItem[0] } });
            return viewModel;
        }

        /// <summary>
        /// Wraps each value as a double DefaultResult and sorts the results by their own
        /// comparison, so GetMedian receives them in order.
        /// </summary>
        private static IDisplayResult[] Sorted(params double[] values)
            => values.Select(v => (IDisplayResult)new DefaultResult { ResultValue = v, ResultValueType = System.TypeCode.Double }).OrderBy(r => r).ToArray();

        [Fact]
        public void Statistics_median_is_the_middle_result_or_the_mean_of_the_two_middle_ones()
        {
            // 9, 1, 5 sort to 1, 5, 9, and the middle value is 5. 7, 1, 5, 3 sort to 1, 3, 5, 7,
            // giving (3 + 5) / 2 = 4.
            Assert.Equal(5, StatisticManager.GetMedian(Sorted(9, 1, 5)));
            Assert.Equal(4, StatisticManager.GetMedian(Sorted(7, 1, 5, 3)));
        }

        [Fact]
        public void With_no_statistics_there_are_no_runs_and_nothing_to_export()
        {
            var viewModel = Statistics(new SaveDialog(), new MessageBox(), withData: false);

            Assert.Equal(0, viewModel.TotalRuns + viewModel.PassedTestCount + viewModel.FailedTestCount);
            // Without statistics data, the export command cannot run.
            Assert.False(viewModel.ExportCommand.CanExecute(null));
        }

        [Fact]
        public void Statistics_table_and_reading_lines_are_written_with_the_chosen_separator()
        {
            var file = Path.Combine(_folder, "statistics.csv");
            var messages = new MessageBox();
            var viewModel = Statistics(new SaveDialog { Chosen = file }, messages);
            ((DataExportSetupParams)viewModel.SetupParams).Separator = ";";

            Assert.True(viewModel.ExportCommand.CanExecute(null));
            viewModel.ExportCommand.Execute(null);

            // With two statistics and no items, only a header line is written. It starts with ";"
            // and holds two separators, which gives three cells: an empty first one and one per
            // statistic.
            var header = File.ReadAllLines(file).Single();
            Assert.StartsWith(";", header);
            Assert.Equal(2, header.Count(c => c == ';'));
            // A successful export shows exactly one message, and its icon is None.
            Assert.Equal(MessageIcon.None, Assert.Single(messages.Shown));

            // The readings export writes each reading as its values joined by the same separator.
            Assert.Equal("1500;2.5", new AltaRo.Common.GaugeReading(0, 1500, 2.5f).ToString(";", System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void Statistics_export_cancelled_writes_and_says_nothing_and_a_failed_write_shows_an_error()
        {
            var messages = new MessageBox();
            // Chosen is null, so the export is cancelled and no message is shown.
            Statistics(new SaveDialog(), messages).ExportCommand.Execute(null);
            Assert.Empty(messages.Shown);

            // The "missing" subfolder is never created, so the write fails. The message list is
            // shared, so Single also proves that the cancel added nothing.
            Statistics(new SaveDialog { Chosen = Path.Combine(_folder, "missing", "s.csv") }, messages).ExportCommand.Execute(null);
            Assert.Equal(MessageIcon.Error, Assert.Single(messages.Shown));
        }

        [Fact]
        public void Export_settings_are_saved_once_per_test_and_read_back()
        {
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource("DradeLixTests_Export");
            dataSource.SetConnection();
            try
            {
                var setup = new DataExportSetupParams(null) { Separator = "\t", IsAutoExportResults = true };
                // Two saves for test 7 leave one row that holds the second save's AutoExport.
                dataSource.SaveDataExportSetup(setup, 7);
                setup.IsAutoExport = true;
                dataSource.SaveDataExportSetup(setup, 7);

                var row = dataSource.GetDataExportSetup(7).Rows.Cast<System.Data.DataRow>().Single();
                Assert.Equal("\t", row["Separator"].ToString());
                Assert.Equal("1", row["AutoExport"].ToString());
                Assert.Equal("1", row["AutoExportResults"].ToString());
                // AutoExportStatistics is never set, so it reads "0".
                Assert.Equal("0", row["AutoExportStatistics"].ToString());

                // Choosing CSV again gives the comma back.
                setup.ExportType = EDataExport.Csv;
                // Setting ExportType to Csv resets the separator from tab to comma.
                Assert.Equal(",", setup.Separator);
            }
            finally
            {
                dataSource.CloseConnection();
            }
        }
    }
}
