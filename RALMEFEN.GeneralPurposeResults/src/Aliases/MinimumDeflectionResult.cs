/*
 * Reports the smallest value of the chosen deflection through a ResultsAtMin-based alias that
 * reads ResultDS. Each calculation first copies this alias's selection into the aliased result.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MinimumDeflectionResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public MinimumDeflectionResult()
            : base("Minimum Deflection", "Smallest value of the chosen deflection", new Guid("5E25EFAC-212B-4A78-B708-65922B74FE4A"), new Guid("5E25EFAC-212B-4A78-B708-65922B74FE4A"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMin.EProp.ResultDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
