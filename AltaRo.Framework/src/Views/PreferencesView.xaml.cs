using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for PreferencesView.xaml
    /// </summary>
    public partial class PreferencesView : UserControl
    {
        /// <summary>
        /// Builds the preferences view from its XAML.
        /// </summary>
        public PreferencesView()
        {
            InitializeComponent();
        }
    }
}
