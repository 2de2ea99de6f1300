using System;
using System.Data;

namespace AltaRo.DataAccess
{
    /// <summary>
    /// One database connection with each thread's parameters for its next command and the reader
    /// it last opened, and the transaction in progress.
    /// </summary>
    public interface IDBManager : IDisposable
    {
        bool Open();

        void Close();

        /// <summary>
        /// Starts a new parameter list of the given size; it is used by every command of this
        /// thread that follows until its next call.
        /// </summary>
        void CreateParameters(int paramsCount);

        void AddParameters(int index, string paramName, object objValue);

        int ExecuteNonQuery(CommandType commandType, string commandText);

        object ExecuteScalar(CommandType commandType, string commandText);

        IDataReader ExecuteReader(CommandType commandType, string commandText);

        void CloseReader();

        /// <summary>
        /// A call while this thread's transaction is in progress joins it; another thread's call
        /// waits until that transaction ends.
        /// </summary>
        void BeginTransaction();

        void CommitTransaction();

        void RollbackTransaction();
    }
}
