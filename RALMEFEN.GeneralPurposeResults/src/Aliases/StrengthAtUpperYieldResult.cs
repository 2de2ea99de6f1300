/*
 * Reports strength at the upper yield point. The constructor points the aliased
 * ResultsAtUpperYield at the strength data point, and UpperYieldAlias supplies configuration and
 * calculation.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged.
    /// </summary>
    [Serializable]
    public class StrengthAtUpperYieldResult : UpperYieldAlias
    {
        public StrengthAtUpperYieldResult()
            : base("Strength At Upper Yield", "Strength at the upper yield point", ResultId)
        {
            // Set once at construction, and nothing in this class changes it later.
            AliasOf.Properties[(int)ResultsAtUpperYield.EProp.YieldResult].Value = ResultDataPointHelper.StrengthDataPoint;
        }

        public static Guid ResultId { get { return new Guid("FB43A283-A984-4DE7-869F-3764F213A84B"); } }
    }
}
