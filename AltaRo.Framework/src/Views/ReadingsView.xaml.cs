/*
 * Code-behind for the readings user control, which only loads its XAML layout in the constructor.
 */
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for ReadingsView.xaml
    /// </summary>
    public partial class ReadingsView : UserControl
    {
        public ReadingsView()
        {
            InitializeComponent();
        }

        private void OnCopy(object sender, RoutedEventArgs e)
        {
        }
    }
}
