/*
 * Reports the smallest value of the chosen percentage strain, filed under Elongation. It uses a
 * ResultsAtMin-based alias that reads ResultDS, and each calculation first forwards this alias's
 * strain choice.
 */
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class PercentageTotalElongationAtFractureMinResult : SimpleAliasWithResultSelector<ResultsAtMin>
    {
        /// <summary>
        /// The same Guid is passed for both identifier arguments. The result collection starts
        /// empty.
        /// </summary>
        public PercentageTotalElongationAtFractureMinResult()
            : base("Percentage Total Elongation At Fracture Min", "Smallest value of the chosen percentage strain", new Guid("EED6869C-02B1-4F3F-B06D-DD499E4E5187"), new Guid("EED6869C-02B1-4F3F-B06D-DD499E4E5187"), new ResultIdCollection(), new CategoryList { "Elongation" }, (int)ResultsAtMin.EProp.ResultDS, ResultDataPointHelper.CrossheadPercentageStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ((dynamic)AliasOf).Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
