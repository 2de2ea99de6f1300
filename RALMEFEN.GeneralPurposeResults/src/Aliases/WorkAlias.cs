/*
 * Configures a Work result: a point result goes at property 0, load at property 1 and crosshead at
 * property 2. The calculation with Work.CalculationId is then selected. InitializeMaximum builds a
 * ResultsAtMax on a caller-given data source, and InitializeBreak a ResultsAtBreak on the
 * crosshead.
 */
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    internal class WorkAlias
    {
        private static void InitializeAlias(Work aliasOf, IResult pointResult)
        {

            aliasOf.Properties[0].Value = pointResult;
            aliasOf.Properties[2].Value = ResultDataPointHelper.CrossheadDataPoint;
            aliasOf.Properties[1].Value = ResultDataPointHelper.LoadDataPoint;
            // Selection is by id rather than index, unlike NonProportionalAlias, which selects
            // Calculations[0].
            aliasOf.Calculations.Find(x => x.Id == Work.CalculationId).IsSelected = true;
        }
        public static void InitializeMaximum(Work aliasOf, DataSourceDataPoint maxDS)
        {
            var maxResult = new ResultsAtMax();
            // Both properties of the point result are filled before it is passed to
            // InitializeAlias.
            maxResult.Properties[1].Value = ResultDataPointHelper.CrossheadDataPoint;
            maxResult.Properties[0].Value = maxDS;
            InitializeAlias(aliasOf, maxResult);
        }
        public static void InitializeBreak(Work aliasOf)
        {
            var breakResult = new ResultsAtBreak();
            breakResult.Properties[0].Value = ResultDataPointHelper.CrossheadDataPoint;
            InitializeAlias(aliasOf, breakResult);
        }
    }
}
