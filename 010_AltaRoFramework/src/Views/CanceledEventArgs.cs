namespace AltaRo.Framework.Views {
    /// <summary>
    /// Handler signature for events reporting that an action was canceled.
    /// </summary>
    public delegate void CanceledEventHandler(object sender, CanceledEventArgs e);
}
