// Stand-in for DevExpress.Mvvm.MessageBoxServicePlatformExtensions (DevExpress MVVM framework):
// Show(text) shows an OK message with an empty caption. The callers drop the result; it is given as
// MessageResult rather than WPF's MessageBoxResult, because Mono cannot compile a caller of a method
// whose signature names a PresentationFramework type, even when the call is never reached.
namespace DevExpress.Mvvm
{
    public static class MessageBoxServicePlatformExtensions
    {
        public static MessageResult Show(this IMessageBoxService service, string messageBoxText)
        {
            return service.ShowMessage(messageBoxText, string.Empty, MessageButton.OK);
        }
    }
}
