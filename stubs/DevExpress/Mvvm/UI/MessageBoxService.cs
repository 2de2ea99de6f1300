// Stand-in for DevExpress.Mvvm.UI.MessageBoxService (DevExpress MVVM framework): shows the message
// with WPF's MessageBox over the window of the view it is declared on. The DevExpress button, icon
// and result values are those of WPF's MessageBox, so they pass through as numbers.
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    public class MessageBoxService : ServiceBase, IMessageBoxService
    {
        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
        {
            var owner = OwnerWindow;
            var result = owner != null
                ? MessageBox.Show(owner, messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult)
                : MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon, (MessageBoxResult)defaultResult);
            return (MessageResult)result;
        }
    }
}
