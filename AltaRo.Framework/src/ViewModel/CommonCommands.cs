/*
 * Base view model offering New File and Open File commands, each built once in the constructor and
 * bound to virtual hooks. By default both commands are always enabled and do nothing. A subclass
 * supplies their behaviour by overriding NewFile and OpenFile, and can disable them by overriding
 * CanNewFile and CanOpenFile.
 */
using AltaRo.Common;
using System.Windows.Input;

namespace AltaRo.Framework.ViewModel
{
    public class CommonCommands : DialogHelperObservableObject
    {
        public ICommand NewFileCommand { get; private set; }

        public ICommand OpenFileCommand { get; private set; }

        public CommonCommands()
        {
            NewFileCommand = new RALMEFEN.WPF.Common.RelayCommand(NewFile, CanNewFile);
            OpenFileCommand = new RALMEFEN.WPF.Common.RelayCommand(OpenFile, CanOpenFile);
        }

        protected virtual bool CanNewFile(object parameter)
        {
            return true;
        }

        protected virtual void NewFile(object parameter)
        {
        }

        protected virtual bool CanOpenFile(object parameter)
        {
            return true;
        }

        protected virtual void OpenFile(object parameter)
        {
        }
    }
}
