// Stand-in for DevExpress.Mvvm.UI.OpenFileDialogService and SaveFileDialogService (DevExpress MVVM
// framework): the Microsoft.Win32 file dialogs with the filter, folder and title the view model
// set, over the window of the view they are declared on. File is the chosen file; fileOK may
// cancel the choice.
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace DevExpress.Mvvm.UI
{
    public abstract class FileDialogServiceBase : ServiceBase, IFileDialogServiceBase
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; } = 1;
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public IFileInfo File { get; private set; }

        protected bool ShowDialog(FileDialog dialog, Action<CancelEventArgs> fileOK, string directoryName)
        {
            dialog.Filter = Filter ?? string.Empty;
            dialog.FilterIndex = FilterIndex;
            dialog.InitialDirectory = directoryName ?? InitialDirectory;
            dialog.Title = Title;
            if (fileOK != null)
                dialog.FileOk += (s, e) => fileOK(e);
            var owner = OwnerWindow;
            if ((owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) != true)
                return false;
            FilterIndex = dialog.FilterIndex;
            File = new FileInfoWrapper(dialog.FileName);
            return true;
        }

        private class FileInfoWrapper : IFileInfo
        {
            public FileInfoWrapper(string fullName)
            {
                DirectoryName = Path.GetDirectoryName(fullName);
                Name = Path.GetFileName(fullName);
            }

            public string DirectoryName { get; }
            public string Name { get; }
        }
    }

    public class OpenFileDialogService : FileDialogServiceBase, IOpenFileDialogService
    {
        public bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName)
        {
            return ShowDialog(new OpenFileDialog(), fileOK, directoryName);
        }
    }

    public class SaveFileDialogService : FileDialogServiceBase, ISaveFileDialogService
    {
        public bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName)
        {
            return ShowDialog(new SaveFileDialog { FileName = fileName ?? string.Empty }, fileOK, directoryName);
        }
    }
}
