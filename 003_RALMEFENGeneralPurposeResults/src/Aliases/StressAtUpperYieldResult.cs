using System;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the inherited calculation unchanged.
    /// </summary>
    [Serializable]
    public class StressAtUpperYieldResult : UpperYieldAlias
    {
        public static Guid ResultId { get { return new Guid("E4AC55AA-B348-4F8C-9F3D-088F7B7FA073"); } }
    }
}
