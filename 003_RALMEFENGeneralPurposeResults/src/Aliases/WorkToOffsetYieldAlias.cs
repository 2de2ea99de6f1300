using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public abstract class WorkToOffsetYieldAlias : ResultSimpleAlias<Work>
    {
        public enum EProp
        {
            Offset
        }

        /// <summary>
        /// Property 0 holds the offset. It must reach the aliased Work result before base.Calculate
        /// runs.
        /// </summary>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Pass the offset on to the aliased result
            AliasOf.Properties[0].Value = Properties[0].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
