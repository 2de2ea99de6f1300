using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for ExportView.xaml
    /// </summary>
    public partial class ExportView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; export options come from bindings.
        /// </summary>
        public ExportView()
        {
            InitializeComponent();
        }
    }
}
