/*
 * Shows a modal window of type T for a view model, making a new window on each call unless the
 * last one is still visible, in which case nothing is shown. The new window gets the view model as
 * data context, the current UI culture as language, the main window as owner, and the extra args
 * when it implements IDialogServiceableParam.
 */
using System;
using System.Windows;
using System.Threading;
using AltaRo.Common;

namespace AltaRo.Framework.Views
{
    public class DialogService<T> : IDialogService where T : Window, new()
    {
        T _window;

        public bool IsVisible
        {
            get { return _window != null && _window.IsVisible; }
        }

        /// <summary>
        /// Blocks until the window closes and returns its DialogResult; null means no dialog was
        /// shown.
        /// </summary>
        public bool? ShowDialog(object viewModel, params object[] args)
        {
            if (_window == null || !_window.IsVisible)
            {
                _window = new T
                {
                    DataContext = viewModel,
                    Language = System.Windows.Markup.XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag)
                };

                if (_window is IDialogServiceableParam)
                {
                    (_window as IDialogServiceableParam).SetParams(viewModel as ExtendedViewModelBase, args);
                }

                _window.Owner = Application.Current.MainWindow;
                return _window.ShowDialog();
            }

            return null;
        }

        public bool Close(int id)
        {
            throw new Exception("No Close is supported");
        }
    }
}
