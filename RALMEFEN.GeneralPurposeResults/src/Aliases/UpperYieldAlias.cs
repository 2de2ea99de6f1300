using System;
using TypedUnits;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Base for upper-yield results built on ResultsAtUpperYield. Subclasses differ by ResultId and
    /// sometimes by the data source they pass on.
    /// </summary>
    [Serializable]
    public abstract class UpperYieldAlias : ResultSimpleAlias<ResultsAtUpperYield>
    {
        /// <summary>
        /// Each upper-yield result passes its own name and id; all depend on the yield definition.
        /// </summary>
        protected UpperYieldAlias(string name, string description, Guid resultId)
            : base(name, new CategoryList { "Yield" }, description, resultId, resultId, true, null, new ResultIdCollection { YieldDefinition.ResultId })
        {
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The aliased calculation sees this result's dependencies.
            this.AliasOf.Dependency = Dependency; // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
