/*
 * Reports the non-proportional extension at the break point by wrapping a NonProportionalExtension
 * calculation. The constructor installs a configuration property built against the ModulusSlope
 * dependency and sets the alias up for ResultsAtBreak. Calculate then forwards dependencies to the
 * alias and defers to the base.
 */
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
        public NonProportionalExtensionAtBreakResult()
            : base("Non Proportional Extension At Break", new CategoryList { "Elongation" }, "Non-proportional extension taken at break", new Guid("CADEEA8E-64E8-4BC9-B94D-7E4E7AB63325"), new Guid("CADEEA8E-64E8-4BC9-B94D-7E4E7AB63325"), false, null, new ResultIdCollection { ModulusSlope.ResultId })
        {
            // Slot 0 is built against ModulusSlope's Configuration index, which matches the single
            // ModulusSlope id in the dependency list passed to the base constructor.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
            // Runs after the base constructor has created the alias and picks ResultsAtBreak as
            // the point type. ElongationAfterFractureResult makes the same call.
            NonProportionalAlias<ResultsAtBreak>.Initialize(AliasOf);
        }

        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Dependencies are handed to the aliased result on each run.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            // Runs only after Dependency has been copied, so the aliased calculation sees the full
            // set.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
