/*
 * Reports percentage non-proportional elongation at break through a
 * PercentageNonProportionalElongation alias. Unlike the extension-at-break result, its
 * configuration and dependency come from ModulusOfElasticity rather than ModulusSlope. Calculate
 * copies dependencies onto the alias and then runs the base calculation.
 */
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
        public PercentageNonProportionalElongationAtBreakResult()
            : base("Percentage Non-Proportional Elongation At Break", new CategoryList { "Elongation" }, "Percentage non-proportional elongation taken at break", new Guid("47B5F04A-3DF0-4FF2-91A3-44F5CE6E5226"), new Guid("47B5F04A-3DF0-4FF2-91A3-44F5CE6E5226"), false, null, new ResultIdCollection { ModulusOfElasticity.ResultId })
        {
            // The configuration uses ModulusOfElasticity's Configuration index, which matches the
            // single id in the dependency list.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusOfElasticity.EProp.Configuration, true);
            // ResultsAtBreak picks the break point. PercentageElongationAfterFractureResult does
            // the identical set-up.
            NonProportionalAlias<ResultsAtBreak>.Initialize(AliasOf);
        }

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
