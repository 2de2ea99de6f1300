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
