using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Non-proportional extension taken at maximum load. All settings come from the aliased
    /// NonProportionalExtension.
    /// </summary>
    [Serializable]
    public class NonProportionalExtensionAtMaximumLoadResult : ResultSimpleAlias<NonProportionalExtension>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The aliased result then resolves the same dependencies as this result, not its own.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
