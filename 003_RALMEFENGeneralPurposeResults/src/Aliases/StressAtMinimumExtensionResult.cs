using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class StressAtMinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Select the stress field of the Extension Result
            AliasOf.Properties[1].Value = ResultDataPointHelper.StressDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
