/*
 * Gives view models access to DevExpress dialog and notification services, looked up again on
 * every property read. Also provides a helper that shows a notification on the UI thread.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Microsoft.Win32;
using System;
using System.Windows;
using Application = System.Windows.Application;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxOptions = System.Windows.MessageBoxOptions;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace AltaRo.Common
{
    [Serializable]
    public abstract class DialogHelperObservableObject : ExtendedViewModelBase
    {
        #region Dialog Helpers
        /// <summary>
        /// GetRequiredService throws when no message box service is registered. The other lookups
        /// use GetService and yield null instead, so callers must check them for null.
        /// </summary>
        public IMessageBoxService MessageBoxService => this.GetRequiredService<IMessageBoxService>();
        public ISaveFileDialogService SaveFileDialogService => this.GetService<ISaveFileDialogService>();
        public IOpenFileDialogService OpenFileDialogService => this.GetService<IOpenFileDialogService>();
        protected IFolderBrowserDialogService FolderBrowserDialogService => this.GetService<IFolderBrowserDialogService>();

        /// <summary>
        /// Resolved by key, so only a notification service registered under exactly that key is
        /// found.
        /// </summary>
        protected INotificationService NotificationService => this.GetService<INotificationService>("ForceTestNotificationService");

        protected IDialogService DialogService => this.GetService<IDialogService>();

        /// <summary>
        /// Shows a notification with the given title and text
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        public void ShowNotification(string title, string text)
        {
            // The image and the notification are created inside the dispatcher call, because WPF
            // images are dispatcher-bound objects. The call blocks until the notification has been
            // started; ShowAsync itself is not awaited.
            DispatcherInvoke(() =>
            {
                var icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/DradeLix;component/Resources/App.png"));
                NotificationService.CreatePredefinedNotification(title, text, LanguageManagerBase.GetLocalizedString("LOCMain_Title"), icon).ShowAsync();
            });
            
        }
        #endregion
    }
}
