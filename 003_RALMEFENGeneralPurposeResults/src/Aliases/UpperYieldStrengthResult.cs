using System;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged. Only the identifier differs.
    /// </summary>
    [Serializable]
    public class UpperYieldStrengthResult : UpperYieldAlias
    {
        public static Guid ResultId { get { return new Guid("5CDD7D3C-1DA7-425F-B0C5-E5CB7CEE8164"); } }
    }
}
