/*
 * Stores the minimum data point and the report data point into a results object's first two
 * properties.
 */
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    public class MinimumAlias
    {
        public static void Initialize(ResultsAtMin result, DataSourceDataPoint min, DataSourceDataPoint report)
        {
            // Slot order matters: index 0 holds the minimum and index 1 holds the report, so
            // Properties needs at least two entries.
            result.Properties[0].Value = min;
            result.Properties[1].Value = report;
        }
    }
}
