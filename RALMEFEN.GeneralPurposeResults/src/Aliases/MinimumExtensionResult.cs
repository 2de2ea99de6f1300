/*
 * Reports the smallest value of the chosen extension through a ResultsAtMin-based alias that reads
 * ResultDS. Calculate forwards this alias's first property into the aliased result before
 * delegating.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public MinimumExtensionResult()
            : base("Minimum Extension", "Smallest value of the chosen extension", new Guid("F1C74BDE-0AF5-4407-AFB5-B1BD84B2BA53"), new Guid("F1C74BDE-0AF5-4407-AFB5-B1BD84B2BA53"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMin.EProp.ResultDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
