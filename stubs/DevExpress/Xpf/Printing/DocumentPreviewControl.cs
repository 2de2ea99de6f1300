// Stand-in for DevExpress.Xpf.Printing.DocumentPreviewControl (DevExpress WPF printing): the control
// a window hosts to preview a report document. It keeps the document source it is given; as a plain
// stand-in it draws no pages.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Printing
{
    public class DocumentPreviewControl : Control
    {
        public static readonly DependencyProperty DocumentSourceProperty =
            DependencyProperty.Register(nameof(DocumentSource), typeof(object), typeof(DocumentPreviewControl));

        public object DocumentSource
        {
            get => GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }
    }
}
