/*
 * Sets the report data point on a results-at-break result in a single step.
 */
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    public class BreakAlias
    {
        public static void Initialize(ResultsAtBreak result, DataSourceDataPoint report)
        {
            result.Properties[(int)ResultsAtBreak.EProp.Report].Value = report;
        }
    }
}
