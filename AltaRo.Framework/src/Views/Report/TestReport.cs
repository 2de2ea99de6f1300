using AltaRo.Framework.Enums;
using AltaRo.Framework.ViewModel;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace AltaRo.Framework.Views.Report
{
    /// <summary>
    /// The program's built-in test report: the test's name, the chosen runs and the graph's axis
    /// channels, as parameters. ReportViewModel finds it in the program's assembly, fills its
    /// parameters and hands it to the report renderer.
    /// </summary>
    public class TestReport : XtraReport, ITestReport
    {
        public TestReport()
        {
            foreach (var name in new[] { "TestName", "TestRunNumber", "TotalTestRuns", "XSource", "YSource" })
                Parameters.Add(new Parameter { Name = name });
        }

        public TestViewModel TestViewModel { get; set; }

        public bool IsSubReport => false;

        public ETestChart ChartSupport => ETestChart.Single | ETestChart.Overlay;
    }
}
