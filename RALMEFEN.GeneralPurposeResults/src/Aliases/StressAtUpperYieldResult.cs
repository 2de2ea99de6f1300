/*
 * Reports stress at the upper yield point by setting the aliased ResultsAtUpperYield's yield
 * property to the stress data point. Configuration and calculation come from UpperYieldAlias.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged.
    /// </summary>
    [Serializable]
    public class StressAtUpperYieldResult : UpperYieldAlias
    {
        public StressAtUpperYieldResult()
            : base("Stress At Upper Yield", "Stress at the upper yield point", ResultId)
        {
            // UpperYieldStrengthResult sets the same value, so only identifiers and texts separate
            // the two.
            AliasOf.Properties[(int)ResultsAtUpperYield.EProp.YieldResult].Value = ResultDataPointHelper.StressDataPoint;
        }

        public static Guid ResultId { get { return new Guid("E4AC55AA-B348-4F8C-9F3D-088F7B7FA073"); } }
    }
}
