/*
 * Reports upper yield strength as stress at the upper yield point. It is configured like
 * StressAtUpperYieldResult and calculated by UpperYieldAlias.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged. Only the identifier differs.
    /// </summary>
    [Serializable]
    public class UpperYieldStrengthResult : UpperYieldAlias
    {
        public UpperYieldStrengthResult()
            : base("Upper Yield Strength", "Stress at the upper yield point", ResultId)
        {
            // Set in the constructor after the base constructor has created the alias, so the
            // value is in place before any Calculate call.
            AliasOf.Properties[(int)ResultsAtUpperYield.EProp.YieldResult].Value = ResultDataPointHelper.StressDataPoint;
        }

        public static Guid ResultId { get { return new Guid("5CDD7D3C-1DA7-425F-B0C5-E5CB7CEE8164"); } }
    }
}
