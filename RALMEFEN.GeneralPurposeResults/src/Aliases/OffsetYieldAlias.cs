using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Base for offset-yield results. Property 0 is the offset, and it is handed to
    /// ResultsAtOffsetYield on each run.
    /// </summary>
    [Serializable]
    public abstract class OffsetYieldAlias : ResultSimpleAlias<ResultsAtOffsetYield>
    {
        /// <summary>
        /// Each offset-yield result passes its own name and id; all depend on the modulus slope.
        /// </summary>
        protected OffsetYieldAlias(string name, string description, Guid resultId)
            : base(name, new CategoryList { "Yield" }, description, resultId, resultId, true, null, new ResultIdCollection { ModulusSlope.ResultId })
        {
            Properties[(int)EProp.Offset] = new FloatResultProperty("Offset", 0.2f, 0.0f, 100.0f, true);
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
        }

        public enum EProp
        {
            Offset,
            Configuration
        }

        /// <summary>
        /// Order matters: the offset and the dependencies are both set on the aliased result before
        /// base.Calculate reads them.
        /// </summary>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // make the intent explicitly clear
            this.AliasOf.Properties[0].Value = this.Properties[0].Value;

            // We want all results dependencies including the aliases ones
            this.AliasOf.Dependency = Dependency;

            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
