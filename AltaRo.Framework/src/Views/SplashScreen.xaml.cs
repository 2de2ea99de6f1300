using System.Windows;

namespace AltaRo.Framework.Views
{
using System.Windows;

/// <summary>
/// Interaction logic for SplashScreen.xaml
/// </summary>
public partial class SplashScreen : Window
{
public SplashScreen()
{
// Loads the start-up splash window layout from XAML.
this.InitializeComponent();
}
}
}
