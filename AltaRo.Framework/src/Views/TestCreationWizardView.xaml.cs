/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
public partial class TestCreationWizardView : UserControl
{
public TestCreationWizardView()
{
this.InitializeComponent();
}
}
}
