using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Percentage form of the non-proportional elongation, taken at maximum force.
    /// </summary>
    [Serializable]
    public class PercentageNonProportionalElongationAtMaximumForceResult : ResultSimpleAlias<PercentageNonProportionalElongation>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The aliased calculation sees this result's dependencies.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
