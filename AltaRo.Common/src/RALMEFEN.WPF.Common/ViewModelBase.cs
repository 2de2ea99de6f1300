using System.Runtime.CompilerServices;

namespace RALMEFEN.WPF.Common
{
    /// <summary>
    /// Change notification for the result view models: OnPropertyChanged raises PropertyChanged
    /// for the calling (or given) property, SetProperty stores the value and raises it only on a
    /// change.
    /// </summary>
    public abstract class ViewModelBase : DevExpress.Mvvm.BindableBase
    {
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            return base.SetProperty(ref storage, value, propertyName);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
