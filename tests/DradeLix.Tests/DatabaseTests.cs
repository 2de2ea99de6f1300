using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AltaRo.Common;
using AltaRo.DataAccess;
using AltaRo.Framework.Model;
using RALMEFEN.Test.Common;
using StandardUnits;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// Database files of the tests' own beside the program's, each made by the schema code of the
    /// .ft export constructor, so tests running side by side share no rows.
    /// </summary>
    internal static class ProgramDatabase
    {
        /// <summary>The time and load channels as MainViewModel.InitDataSources declares them.</summary>
        public static readonly DataSourceDescriptor[] Sources =
        {
            new DataSourceDescriptor("Time", (EDataSource)((int)EDataSource.Primary + (int)EQuantity.Time), EQuantity.Time, true, new DataSourceDescriptor[0]),
            new DataSourceDescriptor("Load", (EDataSource)((int)EDataSource.Primary + (int)EQuantity.Force), EQuantity.Force, false, new DataSourceDescriptor[0]),
        };

        public static string PathOf(string name) => Path.Combine(Path.GetDirectoryName(ProgramFolders.AppData), name + ".ft");

        public static ForceTestDataSource Create(string name)
        {
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource(name);
            dataSource.SetConnection(false);
            return dataSource;
        }

        /// <summary>
        /// Calls an internal member. Under Mono a direct call to DradeLix's internals aborts the
        /// runtime: the InternalsVisibleTo check reads the assembly's attributes and fails on WPF.
        /// </summary>
        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

        public static DataRow[] Rows(object target, string method, params object[] args) => ((DataTable)Call(target, method, args)).Rows.Cast<DataRow>().ToArray();

        public static string Sql(string name) => (string)typeof(ForceTestDataSource).Assembly.GetType("AltaRo.Framework.Model.FTConstants")
            .GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        /// <summary>
        /// The Tests row Test.SaveGeneralInfo writes and the TestRecords row TestRecord.Save
        /// writes, by their SQL: Test and TestRecord hold WPF types, which Mono can't load.
        /// </summary>
        public static int AddTest(string name, string testName, bool isTemplate) => Insert(name, "SaveTestInfo",
            ("@TestName", testName), ("@TestType", "Tension"), ("@CreatedDate", "1"), ("@LastUsedDate", "1"), ("@Direction", "Negative"),
            ("@Description", ""), ("@Icon", null), ("@IsTemplate", isTemplate ? 1 : 0));

        public static int AddRun(string name, int testId, int testSetupParamId) => Insert(name, "SaveTestRecord",
            ("@SequenceNo", 1), ("@CreatedDate", "1"), ("@TestID", testId), ("@ColorID", "#FF0000FF"), ("@GraphThickness", 1),
            ("@LineStyle", null), ("@TestSetupParamID", testSetupParamId), ("@GaugeID", -1), ("@RememberAnswer", false), ("@SampleInfo", null));

        private static int Insert(string name, string sql, params (string, object)[] values)
        {
            using (var db = new DBManager(DataProvider.SQLite, PathOf(name), false))
            {
                db.Open();
                db.CreateParameters(values.Length);
                for (int i = 0; i < values.Length; i++)
                    db.AddParameters(i, values[i].Item1, values[i].Item2);
                db.ExecuteNonQuery(CommandType.Text, Sql(sql));
                return System.Convert.ToInt32(db.ExecuteScalar(CommandType.Text, Sql("LastRowId")));
            }
        }
    }

    public class DatabaseTests
    {
        /// <summary>App.UpgradeDb's steps: upgrade an older version, open an equal or newer one.</summary>
        private static bool UpgradeDb(ForceTestDataSource dataSource, string path)
        {
            bool canOpen = false;
            dataSource.SetConnection(path);
            var version = new object[1];
            if ((bool)ProgramDatabase.Call(dataSource, "VersionExist", version))
                canOpen = new System.Version((string)version[0]) < new System.Version(dataSource.CurrentVersion) ? (bool)ProgramDatabase.Call(dataSource, "UpdateDB", version[0]) : true;
            dataSource.CloseConnection();
            return canOpen;
        }

        private static string Version(ForceTestDataSource dataSource, string path)
        {
            dataSource.SetConnection(path);
            var version = new object[1];
            ProgramDatabase.Call(dataSource, "VersionExist", version);
            dataSource.CloseConnection();
            return (string)version[0];
        }

        [Fact]
        public void Start_OpensTheProgramDatabase_AtTheCurrentVersion()
        {
            _ = ProgramFolders.AppData;
            var dataSource = new ForceTestDataSource();
            Assert.False(dataSource.PathError);
            dataSource.SetConnection(false);
            var version = new object[1];
            Assert.True((bool)ProgramDatabase.Call(dataSource, "VersionExist", version));
            Assert.False(new System.Version((string)version[0]) < new System.Version(dataSource.CurrentVersion));
            Assert.NotNull(ProgramDatabase.Rows(dataSource, "LoadTests"));
            dataSource.CloseConnection();
        }

        // A database as 2.0.9 left it (runs without the extension peaks, the gauge of each test
        // in SelectedGauge) is upgraded in place: its runs are kept and its gauges become data
        // sources.
        [Fact]
        public void AnOlderDatabase_IsUpgraded()
        {
            const string name = "DradeLix.Tests-upgrade";
            var path = ProgramDatabase.PathOf(name);
            var dataSource = ProgramDatabase.Create(name);
            var run = ProgramDatabase.AddRun(name, ProgramDatabase.AddTest(name, "old", false), 0);
            dataSource.ExecuteDBMethod(ProgramDatabase.Sql("DeleteAllViews"));
            dataSource.ExecuteDBMethod("ALTER TABLE TestRecords DROP COLUMN eTPK");
            dataSource.ExecuteDBMethod("ALTER TABLE TestRecords DROP COLUMN eCPK");
            dataSource.ExecuteDBMethod("CREATE TABLE SelectedGauge (Model TEXT, TestID INTEGER)");
            dataSource.ExecuteDBMethod("INSERT INTO SelectedGauge VALUES ('DFS2-010', 1)");
            dataSource.ExecuteDBMethod(string.Format(ProgramDatabase.Sql("InsertVersion"), "2.0.9"));
            dataSource.CloseConnection();

            Assert.True(UpgradeDb(dataSource, path));

            Assert.Equal(dataSource.CurrentVersion, Version(dataSource, path));
            dataSource.SetConnection(path);
            Assert.Equal(run, System.Convert.ToInt32(dataSource.ExecuteDBMethod("SELECT TestRecordID, eTPK, eCPK FROM TestRecords").Rows.Cast<DataRow>().Single()[0]));
            Assert.Equal("DFS2-010", dataSource.ExecuteDBMethod("SELECT MNo FROM DataSourceInfo").Rows.Cast<DataRow>().Single()[0]);
            dataSource.CloseConnection();
        }

        // Start fails on a database older than the upgrade chain or with no version record.
        [Fact]
        public void ADatabaseWithNoKnownVersion_DoesNotOpen()
        {
            const string name = "DradeLix.Tests-noversion";
            var dataSource = ProgramDatabase.Create(name);
            dataSource.ExecuteDBMethod(string.Format(ProgramDatabase.Sql("InsertVersion"), "1.0.0"));
            dataSource.CloseConnection();
            Assert.False(UpgradeDb(dataSource, ProgramDatabase.PathOf(name)));

            dataSource.SetConnection(ProgramDatabase.PathOf(name));
            dataSource.ExecuteDBMethod(ProgramDatabase.Sql("DeleteVersion"));
            dataSource.CloseConnection();
            Assert.False(UpgradeDb(dataSource, ProgramDatabase.PathOf(name)));
        }

        // At start LoadTest reads the main data source on a worker thread while the UI thread
        // fills the unit conversion table in a transaction; commands of both keep their own
        // parameters, readers and transaction.
        [Fact]
        public void TwoThreads_OnOneDataSource_KeepTheirCommandsApart()
        {
            const string name = "DradeLix.Tests-threads";
            var dataSource = ProgramDatabase.Create(name);
            var run = ProgramDatabase.AddRun(name, ProgramDatabase.AddTest(name, "threads", false), 0);
            var done = false;
            var worker = Task.Run(() =>
            {
                while (!Volatile.Read(ref done))
                    Assert.Single(ProgramDatabase.Rows(dataSource, "LoadTests"));
            });
            ProgramDatabase.Call(dataSource, "UpdateUnitConversionTable");
            for (var i = 0; i < 300; i++)
                ProgramDatabase.Call(dataSource, "SaveTestReading", run, new GaugeReading(0, i, i));
            Volatile.Write(ref done, true);
            worker.Wait();

            Assert.Equal(Enumerable.Range(0, 300), ProgramDatabase.Rows(dataSource, "LoadTestReading", run).Select(p => System.Convert.ToInt32(p["Force"])));
            Assert.NotEqual(0L, dataSource.ExecuteDBMethod(ProgramDatabase.Sql("UnitConversionRowCount")).Rows[0][0]);
            dataSource.CloseConnection();
        }

        [Fact]
        public void ADeletedTest_NoLongerLoads()
        {
            const string name = "DradeLix.Tests-delete";
            var dataSource = ProgramDatabase.Create(name);
            var kept = ProgramDatabase.AddTest(name, "kept", false);
            var deleted = ProgramDatabase.AddTest(name, "deleted", true);

            ProgramDatabase.Call(dataSource, "MarkAsDelete", deleted);

            Assert.Equal(new[] { kept }, ProgramDatabase.Rows(dataSource, "LoadTests").Select(p => System.Convert.ToInt32(p["TestID"])));
            dataSource.CloseConnection();
        }
    }
}
