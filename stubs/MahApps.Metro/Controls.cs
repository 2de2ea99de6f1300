// Stand-in for MahApps.Metro (WPF window and control styling): MetroWindow, the base of the
// program's windows, is a plain Window, and NumericUpDown keeps its value and reports changes
// to it. Only the members the program calls, and the XAML namespace its views use,
// xmlns:mah="http://metro.mahapps.com/winfx/xaml/controls".
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class NumericUpDown : Control
    {
        private double? _value;

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged;

        public double? Value
        {
            get { return _value; }
            set
            {
                double? oldValue = _value;
                _value = value;
                if (oldValue != value)
                    ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(oldValue, value));
            }
        }

        public double Minimum { get; set; }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    // Imported by a view without a type from it used; a namespace exists for the compiler only
    // while it holds a type.
    internal static class NamespaceHolder
    {
    }
}
