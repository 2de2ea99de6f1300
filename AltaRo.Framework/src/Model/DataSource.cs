/*
 * Keeps the SQLite database file that holds test data, and the IDBManager connection used to query
 * it. Each constructor fixes the file path once in CONNECTIONSTR and, when needed, calls
 * InitializeDatabase. That method opens a short-lived manager, runs the table, view and index
 * scripts and a version insert, then closes the manager and drops it. Callers must then call one
 * SetConnection overload before ExecuteDBMethod or the transaction methods, because those all go
 * through _dbManager. CloseConnection or Dispose releases the manager again.
 */
using System;
using System.IO;
using System.Data;
using NLog;
using AltaRo.Framework;
using AltaRo.DataAccess;
using System.Windows.Forms;

namespace AltaRo.Framework.Model
{
    public class DataSource : IDisposable
    {
        #region Variables

        /// <summary>
        /// Static, so every instance shares one logger; CreateViews uses it to record failures.
        /// </summary>
        protected static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until a SetConnection call succeeds in creating a manager, and null again after
        /// CloseConnection or Dispose; the query and transaction methods rely on it being set.
        /// </summary>
        protected IDBManager _dbManager;
        private bool _isOpen;
        /// <summary>
        /// Full path of the database file, set once by whichever constructor runs;
        /// SetConnection(bool) hands it to DBManager as the connection string.
        /// </summary>
        private readonly string CONNECTIONSTR;
        protected const string CURRENTVERSION = "2.1.2";
        /// <summary>
        /// Set only by the parameterless constructor, when neither the file nor its AppData folder
        /// exists, in which case no database is created.
        /// </summary>
        private bool _dbPathError;
        #endregion

        #region Properties
        public bool IsOpen
        {
            get { return _isOpen; }
        }

        public bool PathError
        {
            get { return _dbPathError; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Uses a fixed file name under CommonApplicationData, company, product and AppData. An
        /// existing file is kept as it is. A missing file is created with the schema only if the
        /// AppData folder already exists; otherwise PathError becomes true and nothing is written.
        /// </summary>
        public DataSource()
        {
            var fileName = "ForceTestData";
            var targetDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName, Application.ProductName, "AppData");
            CONNECTIONSTR = Path.Combine(targetDirectory, fileName);

            if (!File.Exists(CONNECTIONSTR))
            {
                if (Directory.Exists(targetDirectory))
                    InitializeDatabase();
                else
                {
                    _dbPathError = true;
                }
            }
        }

        /// <summary>
        /// Any existing file with this name plus ".ft" is deleted here, so each instance starts
        /// with a new file holding only the schema; the caller opens the connection.
        /// </summary>
        public DataSource(string fileName)
        {
            // Unlike the parameterless constructor, this uses the product folder itself, without
            // AppData, and does not check that the folder exists first.
            string mailboxDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.CompanyName, Application.ProductName);
            CONNECTIONSTR = Path.Combine(mailboxDirectory, fileName + ".ft"); // Construct the full file path
            if (File.Exists(CONNECTIONSTR))
            {
                File.Delete(CONNECTIONSTR);
            }
            InitializeDatabase();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Tables are created first, then the views and indexes, then the version row formatted
        /// from CURRENTVERSION. An exception in CreateTables or CreateIndexes propagates to the
        /// constructor, while CreateViews logs its errors and continues. The manager is closed and
        /// nulled at the end, so IsOpen stays false and SetConnection is still needed.
        /// </summary>
        private void InitializeDatabase()
        {
            _dbManager = new DBManager(DataProvider.SQLite, CONNECTIONSTR, false);
            _dbManager.Open();

            CreateTables();
            CreateViews();
            CreateIndexes();
            _dbManager.ExecuteNonQuery(CommandType.Text, String.Format(FTConstants.InsertVersion, CURRENTVERSION));

            _dbManager.Close();
            _dbManager.Dispose();
            _dbManager = null;
        }

        /// <summary>
        /// Each script runs as its own non-query in the order listed; an exception stops the
        /// remaining scripts and leaves the tables already made in place.
        /// </summary>
        private void CreateTables()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestTable);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateAutoZero);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateBreakDetector);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateStartLimit);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateStopLimit);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestSetupParams);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreatePretestQuestions);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateSelectedResults);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateReportSetup);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateExportSetup);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateSelectedResultForReportLink);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateChartXAxis);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateChartYAxis);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateGaugeCommunicationSettings);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestRecords);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestReading);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateColumnConfig);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateCalculatedResults);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestRecordPretestQuestionLink);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreatePretestAnswers);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateVersion);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateAnnotation);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateUnitConversionTable);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateResultPropertyTable);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateDataSourceInfoTable);
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestDataSourcesTable);
        }

        /// <summary>
        /// Runs DeleteAllViews before recreating the views. Any exception is logged and swallowed,
        /// so views created before the failure remain and the caller is not told.
        /// </summary>
        public virtual void CreateViews()
        {
            try
            {
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.DeleteAllViews);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestUnitConversionView);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreatePreTestInformationView);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestRunReadingsView);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestRunInfoView);
                _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestRunResultsView);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while creating the views");
            }
        }

        /// <summary>
        /// Virtual, so a derived data source can add indexes; the base creates only the reading
        /// index.
        /// </summary>
        protected virtual void CreateIndexes()
        {
            _dbManager.ExecuteNonQuery(CommandType.Text, FTConstants.CreateTestReadingIndex);
        }

        /// <summary>
        /// A null or empty string leaves _dbManager as it was and returns false. Otherwise a new
        /// manager replaces the current one, and the result of Open becomes IsOpen and the return
        /// value.
        /// </summary>
        public bool SetConnection(string connectionString, bool IsConfigFile = false)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                _isOpen = false;
            }
            else
            {
                _dbManager = new DBManager(DataProvider.SQLite, connectionString, IsConfigFile);
                _isOpen = _dbManager.Open();
            }

            return _isOpen;
        }
        /// <summary>
        /// Same as the string overload but with the path fixed by the constructor; read IsOpen
        /// afterwards to see whether Open succeeded.
        /// </summary>
        public void SetConnection(bool IsConfigFile = false)
        {
            _dbManager = new DBManager(DataProvider.SQLite, CONNECTIONSTR, IsConfigFile);
            _isOpen = _dbManager.Open();
        }

        /// <summary>
        /// Does nothing unless a SetConnection call opened the connection; afterwards SetConnection
        /// can be called again.
        /// </summary>
        public void CloseConnection()
        {
            if (_isOpen)
            {
                _dbManager.Close();
                _dbManager.Dispose();
                _dbManager = null;
                GC.Collect();
                _isOpen = false;
            }
        }

        /// <summary>
        /// Copies every row into a new DataTable before closing the reader, so the result stays
        /// usable after CloseReader.
        /// </summary>
        public DataTable ExecuteDBMethod(string query)
        {
            DataTable table = new DataTable();
            IDataReader dataReader = _dbManager.ExecuteReader(CommandType.Text, query);
            table.Load(dataReader);
            _dbManager.CloseReader();
            return table;
        }

        /// <summary>
        /// The transaction calls forward to the current manager, so Begin, Commit and Rollback must
        /// happen with no SetConnection or CloseConnection between them.
        /// </summary>
        public void BeginTransaction()
        {
            _dbManager.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _dbManager.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _dbManager.RollbackTransaction();
        }

        /// <summary>
        /// The disposed flag lets this run only once. The manager is disposed only on the Dispose()
        /// path, not from the finalizer, while IsOpen is cleared in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_dbManager != null)
                    {
                        _dbManager.Dispose();
                        _dbManager = null;
                    }
                }

                _isOpen = false;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        ~DataSource()
        {
            Dispose(false);
        }

        protected bool disposed;
    }
}
