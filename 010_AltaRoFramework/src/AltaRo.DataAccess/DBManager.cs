using System;
using System.Configuration;
using System.Data;
using Microsoft.Data.Sqlite;
using NLog;

namespace AltaRo.DataAccess
{
    /// <summary>
    /// Runs commands on one SQLite database file. Commands take part in the transaction in
    /// progress; a nested BeginTransaction joins it, and the first Commit or Rollback ends it, so
    /// a step that fails between its Begin and Commit leaves no transaction open behind it.
    /// </summary>
    public class DBManager : IDBManager
    {
        #region Variables

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private SqliteParameter[] _parameters;
        private IDataReader _dataReader;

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
            _transaction?.Dispose();
            _transaction = null;
            _connection.Close();
        }

        public void CreateParameters(int paramsCount)
        {
            _parameters = new SqliteParameter[paramsCount];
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
            _parameters[index] = new SqliteParameter(paramName, objValue ?? DBNull.Value);
        }

        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            using (var command = CreateCommand(commandType, commandText))
            {
                return command.ExecuteNonQuery();
            }
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            using (var command = CreateCommand(commandType, commandText))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The reader stays open until CloseReader, Close or the next ExecuteReader.
        /// </summary>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            CloseReader();
            var command = CreateCommand(commandType, commandText);
            _dataReader = command.ExecuteReader(CommandBehavior.Default);
            return _dataReader;
        }

        public void CloseReader()
        {
            _dataReader?.Dispose();
            _dataReader = null;
        }

        public void BeginTransaction()
        {
            if (_transaction == null)
                _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            _transaction?.Commit();
            _transaction?.Dispose();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            _transaction?.Rollback();
            _transaction?.Dispose();
            _transaction = null;
        }

        private SqliteCommand CreateCommand(CommandType commandType, string commandText)
        {
            var command = _connection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.Transaction = _transaction;
            if (_parameters != null)
            {
                foreach (var parameter in _parameters)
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
