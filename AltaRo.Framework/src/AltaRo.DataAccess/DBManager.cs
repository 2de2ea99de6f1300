using System;
using System.Configuration;
using System.Data;
using System.Threading;
using Microsoft.Data.Sqlite;
using NLog;

namespace AltaRo.DataAccess
{
    /// <summary>
    /// Runs commands on one SQLite database file. Commands take part in the transaction in
    /// progress; a nested BeginTransaction joins it, and the first Commit or Rollback ends it, so
    /// a step that fails between its Begin and Commit leaves no transaction open behind it.
    /// Threads may share one manager: each has its own parameters and reader, a command runs and
    /// its rows are read under the connection's lock, and a transaction holds that lock from its
    /// Begin to its end, so no other thread's command runs inside it.
    /// </summary>
    public class DBManager : IDBManager
    {
        #region Variables

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private readonly ThreadLocal<SqliteParameter[]> _parameters = new ThreadLocal<SqliteParameter[]>();
        private readonly ThreadLocal<IDataReader> _dataReader = new ThreadLocal<IDataReader>();

        #endregion

        #region Constructors

        /// <summary>
        /// The connection string is the path of the database file, or with isConfigFile the name
        /// of a connection string in the application's config file. A missing file is created on
        /// Open.
        /// </summary>
        public DBManager(DataProvider providerType, string connectionString, bool isConfigFile)
        {
            var dataSource = isConfigFile ? ConfigurationManager.ConnectionStrings[connectionString].ConnectionString : connectionString;
            // Not pooled, so the file is released on Close and can be deleted or replaced. Foreign
            // keys start off, as in plain SQLite: runs with no gauge store GaugeID -1, and the
            // upgrade steps switch the pragma themselves.
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataSource, Pooling = false, ForeignKeys = false }.ToString());
        }

        #endregion

        #region Methods

        public bool Open()
        {
            try
            {
                _connection.Open();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Could not open the database " + _connection.DataSource);
                return false;
            }
        }

        public void Close()
        {
            CloseReader();
            lock (_connection)
            {
                if (_transaction != null)
                    EndTransaction();
                _connection.Close();
            }
        }

        public void CreateParameters(int paramsCount)
        {
            _parameters.Value = new SqliteParameter[paramsCount];
        }

        /// <summary>
        /// A null or NaN value is stored as NULL (Microsoft.Data.Sqlite refuses NaN); a value SQLite
        /// has no type for is stored as its text.
        /// </summary>
        public void AddParameters(int index, string paramName, object objValue)
        {
            if (objValue is double d && double.IsNaN(d) || objValue is float f && float.IsNaN(f))
                objValue = null;
            if (objValue != null && !(objValue is IConvertible || objValue is byte[] || objValue is Guid || objValue is TimeSpan || objValue is DateTimeOffset))
                objValue = objValue.ToString();
            _parameters.Value[index] = new SqliteParameter(paramName, objValue ?? DBNull.Value);
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            lock (_connection)
            using (var command = CreateCommand(commandType, commandText))
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            lock (_connection)
            using (var command = CreateCommand(commandType, commandText))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The rows are read under the lock; the reader over them stays until CloseReader, Close or
        /// this thread's next ExecuteReader.
        /// </summary>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            CloseReader();
            var table = new DataTable();
            lock (_connection)
            using (var command = CreateCommand(commandType, commandText))
            using (var reader = command.ExecuteReader(CommandBehavior.Default))
            {
                table.Load(reader);
            }
            _dataReader.Value = table.CreateDataReader();
            return _dataReader.Value;
        }

        public void CloseReader()
        {
            _dataReader.Value?.Dispose();
            _dataReader.Value = null;
        }

        /// <summary>
        /// The thread that begins a transaction keeps the lock until the transaction ends.
        /// </summary>
        public void BeginTransaction()
        {
            var began = false;
            Monitor.Enter(_connection);
            try
            {
                if (_transaction == null)
                {
                    _transaction = _connection.BeginTransaction();
                    began = true;
                }
            }
            finally
            {
                if (!began)
                    Monitor.Exit(_connection);
            }
        }

        public void CommitTransaction()
        {
            lock (_connection)
            {
                if (_transaction != null)
                    try { _transaction.Commit(); } finally { EndTransaction(); }
            }
        }

        public void RollbackTransaction()
        {
            lock (_connection)
            {
                if (_transaction != null)
                    try { _transaction.Rollback(); } finally { EndTransaction(); }
            }
        }

        /// <summary>
        /// Ends the transaction even when its Commit or Rollback failed, and gives up the lock.
        /// </summary>
        private void EndTransaction()
        {
            try { _transaction.Dispose(); } finally { _transaction = null; Monitor.Exit(_connection); }
        }

        private SqliteCommand CreateCommand(CommandType commandType, string commandText)
        {
            var command = _connection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.Transaction = _transaction;
            if (_parameters.Value != null)
            {
                foreach (var parameter in _parameters.Value)
                {
                    if (parameter != null)
                        command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        public void Dispose()
        {
            Close();
            _connection.Dispose();
        }

        #endregion
    }
}
