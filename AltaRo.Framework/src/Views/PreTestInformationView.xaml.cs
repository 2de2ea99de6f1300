/*
 * A modal window for answering pre-test questions. SetParams builds the view model from the passed
 * test view model, and OnLoad makes it the DataContext, so SetParams has to run before the window
 * loads. The window can close only through Save or Cancel, which set a flag that the Closing
 * handler checks. Save first validates and shows the failed pre-test question messages in an error
 * box. On the first grid load, focus moves to the first visible, focusable child.
 */
using AltaRo.Common;
using AltaRo.Framework.ViewModel;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for PreTestInformationView.xaml
    /// </summary>
    public partial class PreTestInformationView : MetroWindow, IDialogServiceableParam
    {
        /// <summary>
        /// This stays false until Save or Cancel runs. While it is false, OnClosing cancels every
        /// close attempt, including the title-bar close button.
        /// </summary>
        private bool _safeClose;
        /// <summary>
        /// Ensures focus is set only once, even if the grid's Loaded event fires again.
        /// </summary>
        private bool _focused;
        private PreTestInformationViewModel _preTestInfoVM;

        #region IDisposable Support
        private bool disposedValue = false; // Para detectar llamadas redundantes

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_preTestInfoVM != null)
                    {
                        _preTestInfoVM.Dispose();
                        _preTestInfoVM = null;
                    }
                }

                disposedValue = true;
            }
        }
        #endregion // IDisposable Support

        public void Dispose()
        {
            Dispose(true);
        }

        public PreTestInformationView()
        {
            InitializeComponent();

        }

        public void SetParams(ExtendedViewModelBase extendedViewModel, params object[] args)
        {
            // Any extra arguments are ignored. A view model that is not a TestViewModel reaches
            // the constructor as null because of the as-cast.
            _preTestInfoVM = new PreTestInformationViewModel(extendedViewModel as TestViewModel);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            DataContext = _preTestInfoVM;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_safeClose;
        }

        private bool IsValid()
        {
            // Only entries whose header equals the localized pre-test-questions header are shown.
            // If validation fails with no such entry, the error box opens with an empty message.
            bool isValid = _preTestInfoVM.Validate(out PairItemCollection<string, string> compilation);

            if (!isValid)
            {
                string message = string.Empty;
                string localizedHeader = LanguageManagerBase.GetLocalizedString("LOCTest_PreTestQuestions");
                if (compilation.FindIndex(p => p.Item1 == localizedHeader) > -1)
                {
                    message = $"{localizedHeader}:{Environment.NewLine}";
                    message += GetMessage(compilation.FindAll(p => p.Item1 == localizedHeader));
                }

                MessageBox.Show(message, LanguageManagerBase.GetLocalizedString("LOCTest_PreTestInfoTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return isValid;
        }

        /// <summary>
        /// Joins the messages with no separator, so any line breaks have to come from the messages
        /// themselves.
        /// </summary>
        private string GetMessage(List<PairItem<string, string>> list)
        {
            string message = string.Empty;
            foreach (PairItem<string, string> di in list)
            {
                message += di.Item2;
            }

            return message;
        }

        /// <summary>
        /// Setting DialogResult closes the window. _safeClose is set first so that OnClosing lets
        /// this close go through. An invalid form leaves the window open after the error box.
        /// </summary>
        private void OnSave(object sender, RoutedEventArgs e)
        {
            if (IsValid())
            {
                _preTestInfoVM.Save();
                _safeClose = true;
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Closes without saving. The flag is set first for the same reason as in OnSave.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _safeClose = true;
            this.DialogResult = false;
        }

        /// <summary>
        /// Checks only the grid's direct children, in order. If none is both visible and focusable,
        /// focus stays unset and the next Loaded event tries again.
        /// </summary>
        private void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            if (!_focused)
            {
                if (sender is Grid grid)
                {
                    foreach (var item in grid.Children)
                    {
                        if (item is UIElement element)
                        {
                            if (element.IsVisible && element.Focusable)
                            {
                                FocusManager.SetFocusedElement(this, element);
                                _focused = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
