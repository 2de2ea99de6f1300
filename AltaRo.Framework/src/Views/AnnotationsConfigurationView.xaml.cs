/*
 * A user control whose code only loads its XAML layout in the constructor.
 */
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for AnnotationsConfigurationView.xaml
    /// </summary>
    public partial class AnnotationsConfigurationView : UserControl
    {
        public AnnotationsConfigurationView()
        {
            InitializeComponent();
        }
    }
}
