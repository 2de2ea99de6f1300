using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MinimumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
