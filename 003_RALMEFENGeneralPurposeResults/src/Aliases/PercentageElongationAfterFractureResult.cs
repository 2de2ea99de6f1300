using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Percentage elongation after fracture, built on PercentageNonProportionalElongation.
    /// </summary>
    [Serializable]
    public class PercentageElongationAfterFractureResult : ResultSimpleAlias<PercentageNonProportionalElongation>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Dependencies are shared with the aliased result before it runs.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
