/*
 * Reports the load at the point where the chosen extension is smallest. It builds a
 * ResultsAtMin-based alias that reads MinDS, then points that alias's second property at the load
 * data point before each calculation.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class LoadAtMinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public LoadAtMinimumExtensionResult()
            : base("Load At Minimum Extension", "Load at the smallest value of the chosen extension", new Guid("DAA035FD-A691-4409-84B7-E270F1A4B620"), new Guid("DAA035FD-A691-4409-84B7-E270F1A4B620"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMin.EProp.MinDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Select the load field of the Extension Result
            AliasOf.Properties[1].Value = ResultDataPointHelper.LoadDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
