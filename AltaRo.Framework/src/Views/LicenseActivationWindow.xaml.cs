/*
 * Code-behind for the license activation window, which only loads its XAML layout in the
 * constructor.
 */
using AltaRo.Framework.ViewModel;
using MahApps.Metro.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for LicenseActivationWindow.xaml
    /// </summary>
    public partial class LicenseActivationWindow : MetroWindow
    {
        public LicenseActivationWindow()
        {
            InitializeComponent();
        }
    }
}
