/*
 * Checks that graph axis settings written with the program's own insert and update SQL can be read
 * back per test through ForceTestDataSource. Store binds a full set of axis column values on a
 * second, raw SQLite connection to the same database file, and the test then reads the rows back
 * through the data source. Both connections are opened before any write, and both are closed in
 * the finally block, raw connection first.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AltaRo.DataAccess;
using AltaRo.Framework.Model;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// GraphAxis holds WPF colours, so GraphParamsViewModel, GraphParameter and
    /// ForceTestDataSource.SaveAxisSettings do not load under Mono. These tests store an axis with the
    /// program's own insert and update SQL and the values SaveAxisSettings binds, and read it back
    /// through ForceTestDataSource as GraphAxis.Load does.
    /// </summary>
    public class GraphSettingsTests
    {
        /// <summary>
        /// The data source is opened under this name, and the raw connection reaches the same
        /// database as this name plus ".ft" in the directory above ProgramFolders.AppData.
        /// </summary>
        private const string File = "DradeLixTests_Axis";

        /// <summary>
        /// Binds every axis column for test 6 and runs sql once, asserting that exactly one row was
        /// affected. Only unit and max vary between calls, so a later read shows which statement's
        /// values were kept.
        /// </summary>
        private static void Store(IDBManager db, string sql, string unit, double max)
        {
            var values = new Dictionary<string, object>
            {
                ["@TestID"] = 6, ["@Color"] = "#FF000000", ["@RangeMax"] = max, ["@RangeMin"] = 0.5, ["@IsAutoRange"] = false,
                ["@IsVisible"] = true, ["@Interval"] = double.NaN, ["@IsAutoInterval"] = false, ["@LineWidth"] = 2, ["@Unit"] = unit,
                ["@DataChannel"] = StandardUnits.EQuantity.Force.ToString(), ["@Title"] = "Load", ["@TitleIncludeUnit"] = true,
                ["@TitleIncludeDataSource"] = false, ["@MajorGridVisible"] = true, ["@MajorGridInterval"] = 1.0,
                ["@MajorGridLineWidth"] = 1, ["@MajorGridLineColor"] = "#20777777", ["@MinorGridVisible"] = false,
                ["@MinorGridInterval"] = 0.5, ["@MinorGridLineWidth"] = 1, ["@MinorGridLineColor"] = "#20777777",
            };
            // CreateParameters must be sized before AddParameters fills slots 0 to Count-1 in the
            // dictionary's enumeration order.
            db.CreateParameters(values.Count);
            var i = 0;
            foreach (var value in values)
                db.AddParameters(i++, value.Key, value.Value);
            // For the update statement, one affected row proves that it matched the row the
            // earlier insert wrote for test 6.
            Assert.Equal(1, db.ExecuteNonQuery(CommandType.Text, sql));
        }

        [Fact]
        public void Axis_settings_are_saved_updated_and_read_back_per_test()
        {
            // The getter is read only for its effect, and its value is discarded before the data
            // source is built.
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource(File);
            dataSource.SetConnection();
            var db = new DBManager(DataProvider.SQLite, Path.Combine(Path.GetDirectoryName(ProgramFolders.AppData), File + ".ft"), false);
            db.Open();
            try
            {
                // The Y axis is inserted as N with max 10, then updated to kN with max 12.5. An X
                // axis in s is added so the later delete can be shown to leave it.
                Store(db, FTConstants.SaveGraphYAxis, "N", 10);
                Store(db, FTConstants.UpdateGraphYAxis, "kN", 12.5);
                Store(db, FTConstants.SaveGraphXAxis, "s", 60);

                // Single fails if the update added a second Y row instead of replacing the first.
                var row = dataSource.LoadYAxis(6).Rows.Cast<DataRow>().Single();
                Assert.Equal("kN", row["Unit"].ToString());
                Assert.True(System.Enum.TryParse(row["DataChannel"].ToString(), out StandardUnits.EQuantity channel));
                Assert.Equal(StandardUnits.EQuantity.Force, channel);
                // The value is compared through its text, so the check does not depend on the
                // column's CLR type.
                Assert.Equal(12.5, double.Parse(row["RangeMax"].ToString()));
                // A new axis leaves its interval at NaN, which is stored as NULL.
                Assert.Equal(System.DBNull.Value, row["Interval"]);
                // The booleans come back as "1" or "0": IsVisible true gives 1, IsAutoRange false
                // gives 0 and TitleIncludeUnit true gives 1.
                Assert.Equal(new[] { "1", "0", "1" }, new[] { row["IsVisible"], row["IsAutoRange"], row["TitleIncludeUnit"] }.Select(p => p.ToString()).ToArray());

                // Resetting one axis leaves the other.
                dataSource.DeleteAxisSettings(6, false);
                // With false, only the Y axis row of test 6 is removed; the X row still reads "s".
                Assert.Equal(0, dataSource.LoadYAxis(6).Rows.Count);
                Assert.Equal("s", dataSource.LoadXAxis(6).Rows[0]["Unit"].ToString());
            }
            finally
            {
                db.Close();
                dataSource.CloseConnection();
            }
        }
    }
}
