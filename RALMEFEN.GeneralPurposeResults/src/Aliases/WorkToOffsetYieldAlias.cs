/*
 * Base for results reporting work up to an offset yield point. Each subclass supplies a name,
 * description and id. The single Offset property is passed on to the aliased Work result before
 * the base calculation.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public abstract class WorkToOffsetYieldAlias : ResultSimpleAlias<Work>
    {
        /// <summary>
        /// Each work-to-offset-yield result passes its own name and id.
        /// </summary>
        protected WorkToOffsetYieldAlias(string name, string description, Guid resultId)
            : base(name, new CategoryList { "Work" }, description, resultId, resultId, false, null, new ResultIdCollection { ModulusSlope.ResultId })
        {
            Properties[(int)EProp.Offset] = new FloatResultProperty("Offset", 0.2f, 0.0f, 100.0f, true);
        }

        /// <summary>
        /// Offset is index 0, the slot that Calculate copies into AliasOf's first property.
        /// </summary>
        public enum EProp
        {
            Offset
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Pass the offset on to the aliased result
            AliasOf.Properties[0].Value = Properties[0].Value;
            // limitEnd passes through unchanged here, unlike the lower and upper yield work
            // results, which replace it with a yield point.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
