/*
 * Asynchronous export of test records to a named file, either readings alone or results together
 * with their test; both calls take an overwrite flag that defaults to false, accept extra
 * arguments, and report success as a bool.
 */
using System.Threading.Tasks;
using AltaRo.Common;
using AltaRo.Framework.Utilities;
using ServiceStack;
using ServiceStack.Text;
using TypedUnits;

namespace AltaRo.Framework.Model.Export {
    public interface IReadingExport {
        Task<bool> ExportReadings(TestRecord[] testRecords, string fileName, bool overwriteFile = false,
            params object[] additionalArgs);
        
        Task<bool> ExportResults(Test test, TestRecord[] testRecords, string fileName, bool overwriteFile = false,
            params object[] additionalArgs);
    }
}
