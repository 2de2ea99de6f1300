/*
 * Reports the largest value of the chosen strain through a ResultsAtMax-based alias that reads
 * ResultDS. Calculate copies this alias's strain choice into the aliased result and then
 * delegates.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MaximumStrainResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        public MaximumStrainResult()
            : base("Maximum Strain", "Largest value of the chosen strain", new Guid("32CFEA8E-27CF-4680-81C4-255E555EB5D1"), new Guid("32CFEA8E-27CF-4680-81C4-255E555EB5D1"), new ResultIdCollection(), new CategoryList { "Strain" }, (int)ResultsAtMax.EProp.ResultDS, ResultDataPointHelper.CrossheadStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
