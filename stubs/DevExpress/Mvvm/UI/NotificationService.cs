// Stand-in for DevExpress.Mvvm.UI.NotificationService (DevExpress MVVM framework): a predefined
// notification is a small window at the bottom right of the screen with the image and the three
// texts. A click on it gives Activated; otherwise it closes itself after a few seconds
// (TimedOut).
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevExpress.Mvvm.UI
{
    public class NotificationService : ServiceBase, INotificationService
    {
        private static readonly TimeSpan Duration = TimeSpan.FromSeconds(6);

        public INotification CreatePredefinedNotification(string text1, string text2, string text3, object image = null)
        {
            // A non-null image that is not an ImageSource is dropped here and no image is shown,
            // whereas DevExpress types this parameter as ImageSource, so other values do not
            // compile.
            return new PredefinedNotification(new[] { text1, text2, text3 }, image as ImageSource);
        }

        private class PredefinedNotification : INotification
        {
            private readonly string[] _texts;
            private readonly ImageSource _image;

            public PredefinedNotification(string[] texts, ImageSource image)
            {
                _texts = texts;
                _image = image;
            }

            public Task<NotificationResult> ShowAsync()
            {
                var completion = new TaskCompletionSource<NotificationResult>();
                var texts = new StackPanel { Margin = new Thickness(8) };
                foreach (var text in _texts.Where(t => !string.IsNullOrEmpty(t)))
                    texts.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
                var content = new DockPanel();
                if (_image != null)
                {
                    var image = new Image { Source = _image, Width = 48, Height = 48, Margin = new Thickness(8) };
                    DockPanel.SetDock(image, Dock.Left);
                    content.Children.Add(image);
                }
                content.Children.Add(texts);
                var window = new Window
                {
                    Content = content,
                    Width = 360,
                    SizeToContent = SizeToContent.Height,
                    WindowStyle = WindowStyle.ToolWindow,
                    ShowInTaskbar = false,
                    Topmost = true,
                    ShowActivated = false
                };
                var timer = new DispatcherTimer { Interval = Duration };
                timer.Tick += (s, e) => window.Close();
                window.MouseLeftButtonUp += (s, e) =>
                {
                    completion.TrySetResult(NotificationResult.Activated);
                    window.Close();
                };
                window.Closed += (s, e) =>
                {
                    timer.Stop();
                    completion.TrySetResult(NotificationResult.TimedOut);
                };
                window.Loaded += (s, e) =>
                {
                    var area = SystemParameters.WorkArea;
                    window.Left = area.Right - window.ActualWidth - 8;
                    window.Top = area.Bottom - window.ActualHeight - 8;
                };
                window.Show();
                timer.Start();
                return completion.Task;
            }
        }
    }
}
