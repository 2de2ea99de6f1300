/*
 * Reports the largest value of a chosen percentage strain through a ResultsAtMax-based alias that
 * reads ResultDS. Before each calculation the strain selected on this alias is copied into the
 * aliased result.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MaximumPercentageStrainResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        public MaximumPercentageStrainResult()
            : base("Maximum Percentage Strain", "Largest value of the chosen percentage strain", new Guid("280F1084-6EFA-4950-A25F-4C427580E8AF"), new Guid("280F1084-6EFA-4950-A25F-4C427580E8AF"), new ResultIdCollection(), new CategoryList { "Strain" }, (int)ResultsAtMax.EProp.ResultDS, ResultDataPointHelper.CrossheadPercentageStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
