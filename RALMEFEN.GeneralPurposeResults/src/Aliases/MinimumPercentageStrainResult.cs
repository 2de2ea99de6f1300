/*
 * Reports the smallest value of a chosen percentage-strain channel by aliasing ResultsAtMin
 * through a result selector. The channel defaults to crosshead percentage strain.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MinimumPercentageStrainResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public MinimumPercentageStrainResult()
            : base("Minimum Percentage Strain", "Smallest value of the chosen percentage strain", new Guid("551E42D5-BB37-4E80-B523-8F69C8CF9FF3"), new Guid("551E42D5-BB37-4E80-B523-8F69C8CF9FF3"), new ResultIdCollection(), new CategoryList { "Strain" }, (int)ResultsAtMin.EProp.ResultDS, ResultDataPointHelper.CrossheadPercentageStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Copies the selected data source into the aliased ResultsAtMin before the base
            // calculation, so the minimum is taken on the current choice.
            AliasOf.Properties[0].Value = base.Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
