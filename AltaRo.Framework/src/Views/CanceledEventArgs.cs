namespace AltaRo.Framework.Views {
    /// <summary>
    /// Handler signature for events reporting that an action was canceled.
    /// </summary>
    public delegate void CanceledEventHandler(object sender, CanceledEventArgs e);

    /// <summary>
    /// A focused-row change that a handler can cancel; NewRowHandle is the row about to be focused.
    /// </summary>
    public class CanceledEventArgs : System.ComponentModel.CancelEventArgs {
        public CanceledEventArgs(int newRowHandle) {
            NewRowHandle = newRowHandle;
        }

        public int NewRowHandle { get; }
    }
}
