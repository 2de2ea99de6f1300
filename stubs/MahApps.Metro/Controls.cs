// Stand-in for MahApps.Metro (WPF window and control styling): MetroWindow, the base of the
// program's windows, is a plain Window, and NumericUpDown is a text box whose number is its
// bindable Value, taken when it loses focus and kept at or above Minimum, that reports changes
// to it. Only the members the program calls, and the XAML namespace its views use,
// xmlns:mah="http://metro.mahapps.com/winfx/xaml/controls".
using System.Globalization;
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

    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum { get; set; }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var minimum = ((NumericUpDown)d).Minimum;
            return value is double number && number < minimum ? minimum : value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control.Text = Format(e.NewValue as double?);
            control.ValueChanged?.Invoke(control, new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue));
        }

        /// <summary>
        /// The number typed is taken when the box loses focus; the text then shows the value kept.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            SetCurrentValue(ValueProperty, Parse(Text));
            Text = Format(Value);
        }

        private static string Format(double? value) => value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

        private static double? Parse(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number) ? number : (double?)null;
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
