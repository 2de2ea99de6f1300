// Stand-in for DevExpress.Mvvm.BindableBase and ViewModelBase (DevExpress MVVM framework, not served
// by any registry). Change notification, the parent view model, the parameter and the service
// lookup through the parent chain, as the view models of the tree use them; no WPF type is touched,
// so the view models load and run under Mono.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            if (propertyNames == null || propertyNames.Length == 0)
            {
                RaisePropertyChanged(string.Empty);
                return;
            }
            foreach (var propertyName in propertyNames)
                RaisePropertyChanged(propertyName);
        }
    }

    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportParameter
    {
        object Parameter { get; set; }
    }

    public interface ISupportServices
    {
        IServiceContainer ServiceContainer { get; }
    }

    public abstract class ViewModelBase : BindableBase, ISupportParentViewModel, ISupportParameter, ISupportServices
    {
        private object _parentViewModel;
        private object _parameter;
        private IServiceContainer _serviceContainer;

        object ISupportParentViewModel.ParentViewModel
        {
            get => _parentViewModel;
            set
            {
                if (_parentViewModel == value)
                    return;
                if (value == this)
                    throw new InvalidOperationException("A view model cannot be its own parent view model.");
                _parentViewModel = value;
                OnParentViewModelChanged(value);
            }
        }

        object ISupportParameter.Parameter
        {
            get => _parameter;
            set
            {
                if (_parameter == value)
                    return;
                _parameter = value;
                OnParameterChanged(value);
            }
        }

        IServiceContainer ISupportServices.ServiceContainer => _serviceContainer ??= new ServiceContainer(this);

        protected virtual void OnParentViewModelChanged(object parentViewModel)
        {
        }

        protected virtual void OnParameterChanged(object parameter)
        {
        }

        protected virtual T GetService<T>() where T : class
        {
            return ((ISupportServices)this).ServiceContainer.GetService<T>();
        }

        protected virtual T GetService<T>(string key) where T : class
        {
            return ((ISupportServices)this).ServiceContainer.GetService<T>(key);
        }
    }
}
