using System;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged.
    /// </summary>
    [Serializable]
    public class StrengthAtUpperYieldResult : UpperYieldAlias
    {
        public static Guid ResultId { get { return new Guid("FB43A283-A984-4DE7-869F-3764F213A84B"); } }
    }
}
