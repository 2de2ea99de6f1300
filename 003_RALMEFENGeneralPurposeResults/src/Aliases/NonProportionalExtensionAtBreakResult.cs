using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Non-proportional extension taken at break.
    /// </summary>
    [Serializable]
    public class NonProportionalExtensionAtBreakResult : ResultSimpleAlias<NonProportionalExtension>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Dependencies are handed to the aliased result on each run.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
