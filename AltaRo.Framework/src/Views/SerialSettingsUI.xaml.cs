using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
/// <summary>
/// Interaction logic for SerialSettingsUI.xaml
/// </summary>
public partial class SerialSettingsUI : UserControl
{
public SerialSettingsUI()
{
// Loads the serial connection settings layout from XAML.
InitializeComponent();
}
}
}
