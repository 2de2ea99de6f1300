/*
 * Code-behind for the test creation control, exposing a bindable IsNewTest flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for TestCreationView.xaml
/// </summary>
public partial class TestCreationView : UserControl
{
public TestCreationView()
{
InitializeComponent();
}

/// <summary>
/// Registered as a dependency property so XAML can bind it; defaults to true when unset.
/// </summary>
public static readonly DependencyProperty IsNewTestProperty = DependencyProperty.Register(
"IsNewTest",
typeof(bool),
typeof(TestCreationView),
new PropertyMetadata(true));

public bool IsNewTest
{
get { return (bool)GetValue(IsNewTestProperty); }
set { SetValue(IsNewTestProperty, value); }
}
}
}
