using DevExpress.Xpf.Grid;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Table view of the runs grid. It asks before the focused row changes, so the grid can keep
    /// the focus off group rows.
    /// </summary>
    public class TestRecordTableView : TableView
    {
        private int _focusedRowHandle;

        public event CanceledEventHandler FocusedRowHandleChanging;

        /// <summary>
        /// A change a handler cancels leaves the focus where it was.
        /// </summary>
        public int FocusedRowHandle
        {
            get => _focusedRowHandle;
            set
            {
                var args = new CanceledEventArgs(value);
                FocusedRowHandleChanging?.Invoke(this, args);
                if (!args.Cancel)
                    _focusedRowHandle = value;
            }
        }
    }
}
