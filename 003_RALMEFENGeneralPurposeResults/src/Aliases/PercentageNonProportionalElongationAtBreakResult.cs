using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Percentage non-proportional elongation taken at break.
    /// </summary>
    [Serializable]
    public class PercentageNonProportionalElongationAtBreakResult : ResultSimpleAlias<PercentageNonProportionalElongation>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Passes this result's dependencies to the aliased calculation.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
