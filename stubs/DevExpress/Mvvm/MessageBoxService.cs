// Stand-in for DevExpress.Mvvm's message box service interface, its extensions and its enums
// (DevExpress MVVM framework). The view registers the service; ShowMessage and Show(text) funnel
// every overload into IMessageBoxService.Show with no default result.
namespace DevExpress.Mvvm
{
    public enum MessageButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4
    }

    public enum MessageIcon
    {
        None = 0,
        Error = 16,
        Hand = 16,
        Question = 32,
        Warning = 48,
        Information = 64,
        Asterisk = 64
    }

    public enum MessageResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }

    public interface IMessageBoxService
    {
        MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
    }

    public static class MessageBoxServiceExtensions
    {
        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button)
        {
            return ShowMessage(service, messageBoxText, caption, button, MessageIcon.None);
        }

        public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon)
        {
            return service.Show(messageBoxText, caption, button, icon, MessageResult.None);
        }

        /// <summary>
        /// An OK message with an empty caption. The callers drop the result; it is given as
        /// MessageResult rather than WPF's MessageBoxResult, because Mono cannot compile a caller of
        /// a method whose signature names a PresentationFramework type, even when the call is never
        /// reached.
        /// </summary>
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText)
        {
            return ShowMessage(service, messageBoxText, string.Empty, MessageButton.OK);
        }
    }
}
