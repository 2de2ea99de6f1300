namespace AltaRo.Framework
{
    /// <summary>
    /// How NativeMethods.ShowWindow shows a window: the Win32 SW_* value it passes on.
    /// </summary>
    internal enum WindowShowStyle
    {
        ShowMaximized = 3
    }
}
