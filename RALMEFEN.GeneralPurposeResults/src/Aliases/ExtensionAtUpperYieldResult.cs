/*
 * Reports extension at the upper yield point, using the shared upper-yield alias plus a
 * data-source property for extension. Before the base calculation runs, Calculate copies that data
 * source into the aliased result's first property and passes the dependency along.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class ExtensionAtUpperYieldResult : UpperYieldAlias
    {
        public ExtensionAtUpperYieldResult()
            : base("Extension At Upper Yield", "Extension at the upper yield point", ResultId)
        {
            // Index 1 defaults to the crosshead data point, so extension is read from the
            // crosshead unless the user picks another channel.
            Properties[(int)EProp.ExtensionDS] = new DataPointResultProperty("Extension", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        public static Guid ResultId { get { return new Guid("F26A2D30-CA97-49A6-8657-1F5F98510878"); } }

        /// <summary>
        /// Configuration stays at 0 so indexes match the UpperYieldAlias enum, which this enum
        /// hides; ExtensionDS is 1.
        /// </summary>
        public enum EProp
        {
            Configuration,
            ExtensionDS
        }
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            this.AliasOf.Dependency = Dependency;                                   // We want all results dependencies including the aliases ones
            this.AliasOf.Properties[0].Value = this.Properties[1].Value;                    // use Extension Data Source
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
