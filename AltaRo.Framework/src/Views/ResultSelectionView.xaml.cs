using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
/// <summary>
/// Interaction logic for ResultSelectionView.xaml
/// </summary>
public partial class ResultSelectionView : UserControl
{
/// <summary>
/// Initializes a new instance of <see cref="ResultSelectionView"/>.
/// </summary>
public ResultSelectionView()
{
// Builds the expand toggle, the available results list and the selected results tree.
InitializeComponent();
}
}
}
