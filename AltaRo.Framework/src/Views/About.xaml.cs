/*
 * Code-behind for a MetroWindow About dialog that closes with a true result on OK and can be
 * dragged by clicking anywhere on it.
 */
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using AltaRo.Common;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : MetroWindow
    {
        #region  Constructors

        public About()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Evnt Handlers
        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; WPF allows this only when it was shown with
            // ShowDialog.
            this.DialogResult = true;
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
            base.OnMouseLeftButtonDown(e);
        }

        #endregion Events Handlers
    }
}
