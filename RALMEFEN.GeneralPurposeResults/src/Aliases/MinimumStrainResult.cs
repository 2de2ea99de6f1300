/*
 * Reports the smallest value of a chosen strain channel by aliasing ResultsAtMin through a result
 * selector. The channel defaults to crosshead strain.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class MinimumStrainResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        public MinimumStrainResult()
            : base("Minimum Strain", "Smallest value of the chosen strain", new Guid("D009A3F0-CAE4-4360-92A8-52E4605C1018"), new Guid("D009A3F0-CAE4-4360-92A8-52E4605C1018"), new ResultIdCollection(), new CategoryList { "Strain" }, (int)ResultsAtMin.EProp.ResultDS, ResultDataPointHelper.CrossheadStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Pushes the chosen channel into the aliased ResultsAtMin first, so the minimum is
            // found on that channel rather than a stale one.
            AliasOf.Properties[0].Value = base.Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
