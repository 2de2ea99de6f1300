using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Exposes the non-proportional extension at maximum load as an alias of
    /// NonProportionalExtension. It matches the at-break result except that the aliased calculation
    /// is pointed at a ResultsAtMax. Calculate passes this result's dependency to the aliased
    /// result, then runs the base alias calculation.
    /// </summary>
    [Serializable]
    public class NonProportionalExtensionAtMaximumLoadResult : ResultSimpleAlias<NonProportionalExtension>
    {
        /// <summary>
        /// Tying the configuration to ModulusSlope lets this result share the slope settings it
        /// depends on, as declared in the dependency list above.
        /// </summary>
        public NonProportionalExtensionAtMaximumLoadResult()
            : base("Non Proportional Extension At Maximum Load", new CategoryList { "Elongation" }, "Non-proportional extension taken at maximum load", new Guid("5ACB8A7D-89DD-4606-9FFB-675CB210E1B6"), new Guid("5ACB8A7D-89DD-4606-9FFB-675CB210E1B6"), false, null, new ResultIdCollection { ModulusSlope.ResultId })
        {
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
            // Unlike the at-break result, this uses a ResultsAtMax, so the extension is taken
            // where load peaks.
            NonProportionalAlias<ResultsAtMax>.Initialize(AliasOf);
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
