/*
 * Exposes the non-proportional extension at the break point as its own result, built as an alias
 * of NonProportionalExtension. The constructor ties this result's configuration to the modulus
 * slope result and points the aliased calculation at break data. Calculate hands this result's
 * dependency to the aliased result, then runs the base alias calculation.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class ElongationAfterFractureResult : ResultSimpleAlias<NonProportionalExtension>
    {
        public ElongationAfterFractureResult()
            : base("Elongation After Fracture", new CategoryList { "Elongation" }, "Non-proportional extension taken at break", new Guid("9635239B-BC7A-439F-984C-C0448594C6B3"), new Guid("9635239B-BC7A-439F-984C-C0448594C6B3"), false, null, new ResultIdCollection { ModulusSlope.ResultId })
        {
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
            // This runs after the base constructor has set up AliasOf. It puts a new
            // ResultsAtBreak into AliasOf's first property and selects AliasOf's first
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
