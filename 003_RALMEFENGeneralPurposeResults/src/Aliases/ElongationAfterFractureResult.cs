using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Uses the same NonProportionalExtension calculation as the at-break result, under its own
    /// type.
    /// </summary>
    [Serializable]
    public class ElongationAfterFractureResult : ResultSimpleAlias<NonProportionalExtension>
    {
        public enum EProp
        {
            Configuration
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The aliased result resolves against this result's dependencies.
            this.AliasOf.Dependency = Dependency;                   // We want all results dependencies including the aliases ones
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
