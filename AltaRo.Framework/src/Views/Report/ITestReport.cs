/*
 * Report bound to a test view model; it tells whether it is a subreport and which chart kinds it
 * supports.
 */
using AltaRo.Framework.Enums;
using AltaRo.Framework.ViewModel;
using DevExpress.Xpf.Printing;

namespace AltaRo.Framework.Views.Report
{
    public interface ITestReport
    {
        TestViewModel TestViewModel { get; set; }

        bool IsSubReport { get; }

        ETestChart ChartSupport { get; }
    }
}
