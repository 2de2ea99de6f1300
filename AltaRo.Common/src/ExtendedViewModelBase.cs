/*
 * Base view model that adds a caller-name property setter, synchronous UI-thread dispatch, parent
 * wiring for child view models and a dispose pattern that runs only once.
 */
using DevExpress.Mvvm;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace AltaRo.Common
{
    [Serializable]
    public abstract class ExtendedViewModelBase : ViewModelBase, IDisposable
    {
        #region Property changes

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so a setter can pass only the
        /// field and value. The base raises the change only when the value differs, and returns
        /// whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return base.SetProperty<T>(ref storage, value, propertyName);
        }

        #endregion

        #region Dispatcher

        protected void DispatcherInvoke(Action action)
        {
            // Invoke blocks until the action has finished on the UI thread. It needs a running WPF
            // Application, because it reads Application.Current.
            Application.Current.Dispatcher.Invoke(action);
        }
        #endregion

        #region Parent ViewModel
        public void AssignParentViewModel(params ViewModelBase[] childViewModels)
        {
            if (childViewModels != null)
            {
                // Each item is cast to ISupportParentViewModel, which ViewModelBase implements. A
                // null array and null entries are skipped.
                foreach (ISupportParentViewModel childViewModel in childViewModels)
                {
                    if (childViewModel != null)
                    {
                        childViewModel.ParentViewModel = this;
                    }
                }
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // The flag lets the body run only once; later calls have no effect.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
