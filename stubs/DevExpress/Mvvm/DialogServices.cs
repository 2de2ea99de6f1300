// Stand-in for DevExpress.Mvvm's dialog, file dialog, folder browser and notification service
// interfaces and their extensions (DevExpress MVVM framework). The view registers the services.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;

namespace DevExpress.Mvvm
{
    public interface IDialogService
    {
        UICommand ShowDialog(IEnumerable<UICommand> dialogCommands, string title, string documentType, object viewModel, object parameter, object parentViewModel);
    }

    public static class DialogServiceExtensions
    {
        public static UICommand ShowDialog(this IDialogService service, IEnumerable<UICommand> dialogCommands, string title, object viewModel)
        {
            return service.ShowDialog(dialogCommands, title, null, viewModel, null, null);
        }
    }

    public interface IFileInfo
    {
        string DirectoryName { get; }
        string Name { get; }
    }

    public static class FileInfoExtensions
    {
        public static string GetFullName(this IFileInfo fileInfo)
        {
            return Path.Combine(fileInfo.DirectoryName, fileInfo.Name);
        }
    }

    public interface IFileDialogServiceBase
    {
        string Filter { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        string Title { get; set; }
    }

    public interface IOpenFileDialogService : IFileDialogServiceBase
    {
        IFileInfo File { get; }
        bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName);
    }

    public interface ISaveFileDialogService : IFileDialogServiceBase
    {
        IFileInfo File { get; }
        bool ShowDialog(Action<CancelEventArgs> fileOK, string directoryName, string fileName);
    }

    public static class OpenFileDialogServiceExtensions
    {
        public static bool ShowDialog(this IOpenFileDialogService service, Action<CancelEventArgs> fileOK = null, string directoryName = null)
        {
            return service.ShowDialog(fileOK, directoryName);
        }
    }

    public static class SaveFileDialogServiceExtensions
    {
        public static bool ShowDialog(this ISaveFileDialogService service, Action<CancelEventArgs> fileOK = null, string directoryName = null, string fileName = null)
        {
            return service.ShowDialog(fileOK, directoryName, fileName);
        }
    }

    public interface IFolderBrowserDialogService
    {
        string ResultPath { get; }
        bool ShowDialog();
    }

    public enum NotificationResult
    {
        Activated,
        TimedOut
    }

    public interface INotification
    {
        Task<NotificationResult> ShowAsync();
    }

    /// <summary>
    /// The image is taken as object (the caller passes a WPF BitmapImage), so that a test can
    /// implement this interface under Mono, which has no PresentationCore.
    /// </summary>
    public interface INotificationService
    {
        INotification CreatePredefinedNotification(string text1, string text2, string text3, object image = null);
    }
}
