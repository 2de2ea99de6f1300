using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
/// <summary>
/// Interaction logic for ResultSettingsView.xaml
/// </summary>
public partial class ResultSettingsView : UserControl
{
/// <summary>
/// Initializes a new instance of <see cref="ResultSettingsView"/>.
/// </summary>
public ResultSettingsView()
{
InitializeComponent();
}

/// <summary>
/// Keeps the range end at or above the start: raising the start to 5 lifts an end of 3 to 5 and
/// makes 5 its minimum.
/// </summary>
private void LimitStartNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
{
if (limitEndNumericUpDown.Value < e.NewValue)
{
limitEndNumericUpDown.Value = e.NewValue;
}
// A cleared start (null) sets the minimum to 0 and leaves the end value alone.
limitEndNumericUpDown.Minimum = e.NewValue.GetValueOrDefault();
}
}
}
