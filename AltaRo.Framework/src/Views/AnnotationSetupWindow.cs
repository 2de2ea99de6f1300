/*
 * A Metro-styled dialog window whose OK handler runs the command in the clicked button's Tag, if
 * any, then closes with a true result.
 */
using AltaRo.Common;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


namespace AltaRo.Framework.Views
{
    public partial class AnnotationSetupWindow : MahApps.Metro.Controls.MetroWindow
    {
        public AnnotationSetupWindow()
        {
            InitializeComponent();
        }       
        
        private void OnOK(object sender, RoutedEventArgs e)
        {
            var okButton = sender as Button;
            if (okButton != null)
            {
                // Only an ICommand in the Tag is run, with no parameter; any other Tag is skipped.
                var cmd = okButton.Tag as ICommand;  
                if( cmd != null )
                    cmd.Execute(null);
            }

            this.DialogResult = true;
        }
    }
}
