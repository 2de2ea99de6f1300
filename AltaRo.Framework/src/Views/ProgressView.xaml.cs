using MahApps.Metro.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for ProgressView.xaml
    /// </summary>
    public partial class ProgressView : MetroWindow
    {
        /// <summary>
        /// Builds the progress window from its XAML.
        /// </summary>
        public ProgressView()
        {
            InitializeComponent();
        }
    }
}
