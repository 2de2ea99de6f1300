using System;
using System.Data;

namespace AltaRo.DataAccess
{
    /// <summary>
    /// One database connection with the parameters for the next command, the reader last opened
    /// and the transaction in progress.
    /// </summary>
    public interface IDBManager : IDisposable
    {
        bool Open();

        void Close();

        /// <summary>
        /// Starts a new parameter list of the given size; it is used by every command that follows
        /// until the next call.
        /// </summary>
        void CreateParameters(int paramsCount);

        void AddParameters(int index, string paramName, object objValue);

        int ExecuteNonQuery(CommandType commandType, string commandText);

        object ExecuteScalar(CommandType commandType, string commandText);

        IDataReader ExecuteReader(CommandType commandType, string commandText);

        void CloseReader();

        /// <summary>
        /// A call while a transaction is in progress joins it.
        /// </summary>
        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
