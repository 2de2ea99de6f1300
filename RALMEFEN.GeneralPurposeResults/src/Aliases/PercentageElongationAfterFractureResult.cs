/*
 * Reports percentage non-proportional elongation at break as an alias of
 * PercentageNonProportionalElongation. Unlike the extension-based results, it depends on
 * ModulusOfElasticity rather than ModulusSlope. Its configuration property is bound to that
 * result's configuration. The aliased calculation is pointed at a ResultsAtBreak.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class PercentageElongationAfterFractureResult : ResultSimpleAlias<PercentageNonProportionalElongation>
    {
        public PercentageElongationAfterFractureResult()
            : base("Percentage Elongation After Fracture", new CategoryList { "Elongation" }, "Percentage non-proportional elongation taken at break", new Guid("8D58AA54-657E-4962-BD8C-7CAB74FDCEF5"), new Guid("8D58AA54-657E-4962-BD8C-7CAB74FDCEF5"), false, null, new ResultIdCollection { ModulusOfElasticity.ResultId })
        {
            // The configuration is bound to ModulusOfElasticity's Configuration index, the same
            // result listed as the dependency.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusOfElasticity.EProp.Configuration, true);
            // Sets a new ResultsAtBreak as AliasOf's first property and selects AliasOf's first
            // calculation.
            NonProportionalAlias<ResultsAtBreak>.Initialize(AliasOf);
        }

        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
