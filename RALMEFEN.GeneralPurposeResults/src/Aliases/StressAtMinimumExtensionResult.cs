/*
 * Reports the stress at the point where the chosen extension is smallest. It uses a
 * ResultsAtMin-based alias that reads MinDS, and redirects that alias's second property to stress
 * before each calculation.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class StressAtMinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public StressAtMinimumExtensionResult()
            : base("Stress At Minimum Extension", "Stress at the smallest value of the chosen extension", new Guid("3AFA8540-CE96-4ECB-824E-FE863B9C7C53"), new Guid("3AFA8540-CE96-4ECB-824E-FE863B9C7C53"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMin.EProp.MinDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Select the stress field of the Extension Result
            AliasOf.Properties[1].Value = ResultDataPointHelper.StressDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
