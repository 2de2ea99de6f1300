using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AltaRo.Framework.Model.Export
{
    /// <summary>
    /// Writes readings or results as text lines whose values are split by the separator passed as
    /// the first additional argument.
    /// </summary>
    public class StringSeparatedReadingExport : IReadingExport
    {
        /// <summary>
        /// Each run gives its name and then one line per reading.
        /// </summary>
        public Task<bool> ExportReadings(TestRecord[] testRecords, string fileName, bool overwriteFile = false,
            params object[] additionalArgs)
        {
            var separator = (string)additionalArgs[0];
            return Task.Run(() =>
            {
                var lines = new List<string>();
                foreach (var testRecord in testRecords)
                {
                    lines.Add(testRecord.Name);
                    lines.AddRange(testRecord.GetReadings(null, null).Select(p => p.ToString(separator, CultureInfo.CurrentCulture)));
                }
                Write(fileName, overwriteFile, null, lines);
                return true;
            });
        }

        /// <summary>
        /// The test's result headers, then one line per run that has results.
        /// </summary>
        public Task<bool> ExportResults(Test test, TestRecord[] testRecords, string fileName, bool overwriteFile = false,
            params object[] additionalArgs)
        {
            var separator = (string)additionalArgs[0];
            return Task.Run(() =>
            {
                var lines = testRecords.Select(p => p.ToString(separator, CultureInfo.CurrentCulture)).Where(p => !string.IsNullOrEmpty(p));
                Write(fileName, overwriteFile, test.GetResultHeaders(separator), lines);
                return true;
            });
        }

        /// <summary>
        /// Without overwriteFile the lines are added to an existing file, whose header is already
        /// there.
        /// </summary>
        private static void Write(string fileName, bool overwriteFile, string header, IEnumerable<string> lines)
        {
            if (overwriteFile || !File.Exists(fileName))
                File.WriteAllLines(fileName, header == null ? lines : new[] { header }.Concat(lines));
            else
                File.AppendAllLines(fileName, lines);
        }
    }
}
