using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class LoadAtMinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Select the load field of the Extension Result
            AliasOf.Properties[1].Value = ResultDataPointHelper.LoadDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
