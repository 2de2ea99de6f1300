using DevExpress.Utils;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Reports.UserDesigner.ReportWizard;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views.Report
{
    /// <summary>
    /// Interaction logic for TestReportViewer.xaml
    /// </summary>
    public partial class TestReportViewer : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Window with the report's document preview; the constructor only loads the XAML.
        /// </summary>
        public TestReportViewer()
        {
            InitializeComponent();
        }
    }
}
