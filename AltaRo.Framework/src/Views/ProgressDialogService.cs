/*
 * Shows a modal progress window for a ProgressViewModel and closes it when that view model raises
 * ProgressCompleted. A lock guards the window field, and a call while the window is visible
 * returns null without showing another. Close sets DialogResult to true on a loaded window that
 * has no result yet, which ends the modal loop; it returns true and ignores its id.
 */
using System;
using System.Windows;
using AltaRo.Common;
using AltaRo.Framework.ViewModel;

namespace AltaRo.Framework.Views
{
    public class ProgressDialogService : IDialogService
    {
        private readonly object _syncObject = new object();

        private ProgressView _view;

        public bool? ShowDialog(object viewModel, params object[] args)
        {
            lock (_syncObject)
            {
                if (_view == null || !_view.IsVisible)
                {
                    // Precondition: the argument is a ProgressViewModel, since the cast result is
                    // used without a null check.
                    var vm = viewModel as ProgressViewModel;
                    vm.ProgressCompleted += ProgressCompleted;
                    _view = new ProgressView()
                    {
                        DataContext = vm
                    };
                    _view.Owner = Application.Current.MainWindow;
                    return _view.ShowDialog();
                }
            }

            return null;
        }

        public bool IsVisible
        {
            get { return _view != null && _view.IsVisible; }
        }

        void ProgressCompleted(object sender, EventArgs e)
        {
            this.Close(0);
        }

        public bool Close(int id)
        {
            lock (_syncObject)
            {
                if (_view != null && _view.IsLoaded)
                {
                    // Only the first assignment matters, as WPF closes the modal window when
                    // DialogResult is set.
                    if (!_view.DialogResult.HasValue)
                    {
                        _view.DialogResult = true;
                    }
                }
            }

            return true;
        }
    }
 }
