// Stand-in for DevExpress.XtraPrinting.Caching.CachedReportSource and the printing system
// (DevExpress printing): building the document takes the report and renders nothing; AfterBuildPages
// is raised once the caller has returned, as after a real build, unless building was stopped.
// Export takes the report and writes no file.
using System.Threading.Tasks;
using DevExpress.XtraReports;

namespace DevExpress.XtraPrinting
{
    public class PrintingSystemBase
    {
        public void ExportToPdf(string filePath) { }
        public void ExportToDocx(string filePath) { }
        public void ExportToRtf(string filePath) { }
        public void ExportToImage(string filePath) { }
        public void ExportToCsv(string filePath) { }
        public void ExportToText(string filePath) { }
        public void ExportToXls(string filePath) { }
        public void ExportToXlsx(string filePath) { }
        public void ExportToHtml(string filePath) { }
        public void ExportToMht(string filePath) { }
    }
}

namespace DevExpress.XtraPrinting.Caching
{
    public class MemoryDocumentStorage
    {
    }

    public class CachedReportSource : IDisposable
    {
        private bool _stopped;

        public CachedReportSource(IReport report, MemoryDocumentStorage storage)
        {
            Report = report;
        }

        public IReport Report { get; }
        public PrintingSystemBase PrintingSystem { get; } = new PrintingSystemBase();

        public event EventHandler AfterBuildPages;

        public async Task CreateDocumentAsync()
        {
            await Task.Yield();
            if (!_stopped)
                AfterBuildPages?.Invoke(this, EventArgs.Empty);
        }

        public void StopPageBuilding()
        {
            _stopped = true;
            Report.StopPageBuilding();
        }

        public void Dispose()
        {
        }
    }
}
