/*
 * Reports percentage non-proportional elongation at the point of maximum force. It matches the
 * at-break percentage result except for its identifiers, its texts and its point type, which is
 * ResultsAtMax instead of ResultsAtBreak. Calculate forwards this result's dependencies to the
 * alias before the base calculation runs.
 */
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
        public PercentageNonProportionalElongationAtMaximumForceResult()
            : base("Percentage Non-Proportional Elongation At Maximum Force", new CategoryList { "Elongation" }, "Percentage non-proportional elongation taken at maximum force", new Guid("B1E76ACB-09C0-4798-9230-66F1891B8BEF"), new Guid("B1E76ACB-09C0-4798-9230-66F1891B8BEF"), false, null, new ResultIdCollection { ModulusOfElasticity.ResultId })
        {
            // Configuration is read through the ModulusOfElasticity dependency named in the base
            // call, so the two must change together.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusOfElasticity.EProp.Configuration, true);
            // ResultsAtMax selects maximum force. NonProportionalExtensionAtMaximumLoadResult uses
            // the same point type.
            NonProportionalAlias<ResultsAtMax>.Initialize(AliasOf);
        }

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
