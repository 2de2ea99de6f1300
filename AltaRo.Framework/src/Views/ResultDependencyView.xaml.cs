using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for ResultDependencyView.xaml
    /// </summary>
    public partial class ResultDependencyView : UserControl
    {
        /// <summary>
        /// Builds the result dependency view from its XAML.
        /// </summary>
        public ResultDependencyView()
        {
            InitializeComponent();
        }
    }
}
