using MahApps.Metro.Controls;

namespace AltaRo.Framework.Views.Report
{
    /// <summary>
    /// Interaction logic for TestReportDesigner.xaml: shows the report the report view model made
    /// editable; Close ends the dialog.
    /// </summary>
    public partial class TestReportDesigner : MetroWindow
    {
        public TestReportDesigner()
        {
            InitializeComponent();
        }
    }
}
