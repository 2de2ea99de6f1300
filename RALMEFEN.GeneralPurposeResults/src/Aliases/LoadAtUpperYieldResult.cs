/*
 * Reports the load at the upper yield point through the shared upper-yield alias, with no extra
 * properties and no overridden calculation.
 */
using System;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class LoadAtUpperYieldResult : UpperYieldAlias
    {
        public LoadAtUpperYieldResult()
            : base("Load At Upper Yield", "Load at the upper yield point", ResultId)
        {
        }

        public static Guid ResultId { get { return new Guid("E5D89DFF-0BD0-4E25-8906-D741F998EA21"); } }
    }
}
