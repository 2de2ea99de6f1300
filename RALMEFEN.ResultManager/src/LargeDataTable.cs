using NLog;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Wraps a DataTable and counts its rows against a process-wide limit; a new table blocks while
    /// the total is at or over the limit until disposed tables release rows.
    /// </summary>
    public class LargeDataTable : IDisposable
    {
        /// <summary>
        /// Default limit of 20,000,000 rows across all live tables.
        /// </summary>
        private static readonly uint _maxRowsDefault = 20000000;

        // public static configuration
        private static uint _maxRows = _maxRowsDefault;

        // static semaphore
        private static uint _totalRows = 0;
        /// <summary>
        /// Starts signalled so the first request passes; reset when the total reaches the limit.
        /// </summary>
        private static ManualResetEvent _event = new ManualResetEvent(true);
        private static object _updSync = new object();
        /// <summary>
        /// Serializes waiters so only one constructor at a time waits on the event and then adds
        /// its rows.
        /// </summary>
        private static object _waitSync = new object();

        private static volatile int _waits = 0;
        private static volatile uint _maxRequest = 0;
        private static volatile uint _maxTotal = 0;

        // instance    
        DataTable _data = null;
        bool disposed = false;
        uint _countedRows = 0;
        /// <summary>
        /// Allocation stays open only while the total is strictly below the limit; reaching it
        /// exactly closes the gate.
        /// </summary>
        private bool CanAllocate {  get { return  _totalRows < _maxRows; } }
        private uint RowCount
        {
            get
            {
                if (_data == null)
                    return 0;
                else
                    return (uint)_data.Rows.Count;
            }
        }

        NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    
        public LargeDataTable(DataTable data)
        {
            this._data = data;

            // Empty tables are never counted and never wait, and Dispose then subtracts zero.
            if (RowCount == 0)
            {
                return;
            }

            if (RowCount > _maxRequest)
                _maxRequest = RowCount;

            // wait our turn
            _logger.Trace(string.Format("LargeDataTable constructor - thread {0}, required {1}, total now {2}", Thread.CurrentThread.ManagedThreadId, RowCount, _totalRows));
            // The table that crosses the limit is still admitted; only the next request waits. For
            // example, with a limit of 100 and 90 held, a 50-row table brings the total to 140 and
            // blocks the next request.
            lock (_waitSync)
            {
                // WaitOne with no timeout returns only true, so this throw cannot happen as
                // written.
                if (!_event.WaitOne())
                    throw new ResultCalculationException(EResultError.DataSetTooLarge);

                lock (_updSync)
                {
                    // Unsigned sum with no overflow check.
                    _countedRows = RowCount;
                    _totalRows += _countedRows;
                    if (_totalRows > _maxTotal)
                        _maxTotal = _totalRows;

                    // if we have exceeded our max, block subsequent requests until we have available space
                    if (!CanAllocate)
                    {
                        _logger.Trace(string.Format("LargeDataTable - Next request will wait, total {0}, thread {1}", _totalRows, Thread.CurrentThread.ManagedThreadId));
                        _event.Reset();
                        _waits++;
                    }
                }
            }
        }

        public DataTable Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Defined implicit operator to allow this class to behave like a DataTable.
        /// </summary>
        /// <param name="d"></param>
        public static implicit operator DataTable(LargeDataTable d) => d._data;

        /// <summary>
        /// Control the maximum number of rows - both per thread (maximum request size) and overall (maximum sum of all request sizes)
        /// </summary>
        internal static uint MaxRows
        {
            get
            {
                return _maxRows;
            }
            set
            {
                _maxRows = value;
            }
        }

        /// <summary>
        /// Optionally allow the free to be delayed, to increase the likelihood of waiting (hack to test threading)
        /// </summary>
        internal static bool DelayDispose { get; set; }

        /// <summary>
        /// When we exceed the max request size, we wait our turn. This is the number of blocked threads which is a measure of pressure (hack for testing)
        /// </summary>
        internal static int WaitCount { get { return _waits; } }

        /// <summary>
        /// Max request size (debug to test very large datasets)
        /// </summary>
        internal static uint MaxRequest
        {
            get
            {
                return _maxRequest;
            }
            set
            {
                _maxRequest = value;
            }
        }

        /// <summary>
        /// Max request size (debug to test very large datasets)
        /// </summary>
        internal static uint MaxTotal
        {
            get
            {
                return _maxTotal;
            }
            set
            {
                _maxTotal = value;
            }
        }

        /// <summary>
        /// Restores test settings and statistics but not _totalRows or the event, so live tables
        /// keep their accounting.
        /// </summary>
        internal static void Reset()
        {
            _maxRows = _maxRowsDefault;
            DelayDispose = false;
            _waits = 0;
            _maxRequest = 0;
            _maxTotal = 0;
        }

        #region dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // the idea here is to make likelihood of waiting higher in hard testing mode
                    if (LargeDataTable.DelayDispose)
                        Thread.Sleep(100);

                    // we are really freeing space now, so free up up the next request
                    lock (_updSync)
                    {
                        // Only the rows counted at construction are released, so rows added to or
                        // removed from the table afterwards do not change what is released.
                        _totalRows -= _countedRows;

                        // The gate opens again once the total drops below the limit, letting the
                        // single queued waiter continue.
                        if (CanAllocate)
                            _event.Set();
                    }

                    _logger.Trace(string.Format("LargeDataTable.Dispose - freeing {0}, total now {1}, thread {2}", _countedRows, _totalRows, Thread.CurrentThread.ManagedThreadId));
                }

                // Set even on the finalizer path, where no rows are released, so rows of a
                // finalized table stay counted.
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #region finalizer

        // This finalizer code will run only if the Dispose() method
        // does not get called.
        ~LargeDataTable()
        {
            Dispose(false);
        }
        #endregion

        #endregion

        /// <summary>
        /// Equivalent of queryable.ToDataTable - this extension function is defined in scraptable.RuntimeExtensions.dll, and cannot
        /// be referenced in this library because the assemblies are not strongly named.
        /// </summary>
        /// <param name="readings"></param>
        /// <returns></returns>
        public static DataTable QueryableToDataTable(System.Linq.IQueryable<object> readings)
        {
            // Any enumerates the query once; the items are enumerated again below, so the source
            // runs more than once.
            if (readings == null || readings.Any() == false)
                return new DataTable();

            Type t = readings.FirstOrDefault()?.GetType();
            if (t != null)
            {
                DataTable dt = new DataTable(t.Name);
                // Indexers are skipped so they do not become columns; all columns are
                // untyped.
                foreach (var prop in t.GetProperties())
                    if (prop.GetIndexParameters().Length == 0)
                        dt.Columns.Add(new DataColumn(prop.Name));

                // now load the records
                foreach (var item in readings)
                {
                    DataRow row = dt.NewRow();
                    foreach (DataColumn col in dt.Columns)
                    {
                        // Properties are looked up on each item's own type, so members missing on
                        // a different item type leave nulls.
                        row[col.ColumnName] = item.GetType().GetProperty(col.ColumnName)
                            ?.GetValue(item, null);
                    }
                    dt.Rows.Add(row);
                }

                return dt;
            }

            return new DataTable();
        }
    }

}
