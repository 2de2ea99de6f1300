/*
 * Checks the report data kept in the program database. Saving the report setup twice for one test
 * must leave a single row holding the latest values. The TestRunReadings view that CreateViews
 * builds must return a run's reading in the unit of its test's Y axis. Each test uses its own
 * database file and closes its connections in finally.
 */
using System.Data;
using System.IO;
using System.Linq;
using AltaRo.DataAccess;
using AltaRo.Framework.Model;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// ReportViewModel holds TestRecord and TestViewModel, which hold WPF colours and do not
    /// load under Mono. These tests take the report setup rows, and the SQL views the report reads,
    /// which the preview creates first.
    /// </summary>
    public class ReportTests
    {
        private const string File = "DradeLixTests_Report";

        [Fact]
        public void Report_setup_is_kept_once_per_test_and_read_back()
        {
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource(File);
            dataSource.SetConnection();
            try
            {
                var setup = new ReportSetupParams(null) { UseDefaultTemplate = false, CustomReportTemplate = "custom.repx" };
                // The second save for test 4 must replace the first, so the Single read below
                // would fail on two rows.
                dataSource.SaveReportSetup(setup, 4);
                setup.CustomReportTemplate = "other.repx";
                dataSource.SaveReportSetup(setup, 4);

                var row = dataSource.GetReportSetup(4).Rows.Cast<DataRow>().Single();
                // UseDefaultTemplate false is stored and read back as "0".
                Assert.Equal("0", row["UseDefaultTemplate"].ToString());
                Assert.Equal("other.repx", row["CustomReportTemplate"].ToString());
            }
            finally
            {
                dataSource.CloseConnection();
            }
        }

        [Fact]
        public void The_report_reads_a_run_s_readings_in_the_unit_of_the_graph_s_load_axis()
        {
            _ = ProgramFolders.AppData;
            // A separate file keeps these rows apart from the setup test's database.
            var dataSource = new ForceTestDataSource(File + "Views");
            dataSource.SetConnection();
            var db = new DBManager(DataProvider.SQLite, Path.Combine(Path.GetDirectoryName(ProgramFolders.AppData), File + "Views.ft"), false);
            db.Open();
            try
            {
                // The unit conversion rows are filled before any reading is stored and before the
                // views are created.
                dataSource.UpdateUnitConversionTable();
                db.CreateParameters(3);
                db.AddParameters(0, "@TestID", 4);
                db.AddParameters(1, "@Unit", "kN");
                db.AddParameters(2, "@DataChannel", "Force");
                // Test 4 gets a Y axis in kN for the Force channel, and the view reads run 9's
                // readings in this unit.
                db.ExecuteNonQuery(CommandType.Text, "INSERT INTO ChartYAxis(TestID, Unit, DataChannel) VALUES (@TestID, @Unit, @DataChannel)");
                db.CreateParameters(2);
                db.AddParameters(0, "@TestRecordID", 9);
                db.AddParameters(1, "@TestID", 4);
                // Run 9 belongs to test 4, which links its reading to that axis.
                db.ExecuteNonQuery(CommandType.Text, "INSERT INTO TestRecords(TestRecordID, TestID) VALUES (@TestRecordID, @TestID)");
                // The view is expected to turn time 1500 into 1.5 and load 2500 into 2.5 in kN.
                dataSource.SaveTestReading(9, new AltaRo.Common.GaugeReading(0, 1500, 2500f));

                dataSource.CreateViews();

                var row = dataSource.ExecuteDBMethod("SELECT Time, Reading FROM TestRunReadings WHERE TestRecordID = 9").Rows.Cast<DataRow>().Single();
                // The values are compared to six decimal places because they come out of a
                // conversion as doubles.
                Assert.Equal(1.5, System.Convert.ToDouble(row["Time"]), 6);
                Assert.Equal(2.5, System.Convert.ToDouble(row["Reading"]), 6);
            }
            finally
            {
                db.Close();
                dataSource.CloseConnection();
            }
        }
    }
}
