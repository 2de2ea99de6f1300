/*
 * Declares the delegate signatures used to route dialog requests: message boxes return a
 * MessageBoxResult, a plain response returns a string, open and save file dialogs return string
 * arrays, and folder selection returns a single string.
 */
using System.Windows;

namespace AltaRo.Common
{
    public delegate System.Windows.MessageBoxResult SimpleDialogCommand(string text);
    public delegate System.Windows.MessageBoxResult ShowDialogCommand(DialogEventArgs args);

    public delegate MessageBoxResult DialogEventDelegate(object sender, DialogEventArgs e);

    public delegate string DialogResponseDelegate(object sender, DialogEventArgs e);

    public delegate string[] OpenFileDialogEventDelegate(object sender, OpenFileDialogEventArgs e);

    public delegate string[] SaveFileDialogEventDelegate(object sender, SaveFileDialogEventArgs e);

    public delegate string SelectFolderDialogEventDelegate(object sender, SelectFolderDialogEventArgs e);
}
