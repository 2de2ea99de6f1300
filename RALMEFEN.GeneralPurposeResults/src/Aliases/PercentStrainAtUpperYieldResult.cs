/*
 * Reports percentage strain at the upper yield point through the shared upper-yield alias, adding
 * a strain data-source property. Calculate passes the dependency and the chosen strain channel to
 * the aliased result before the base calculation.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public class PercentStrainAtUpperYieldResult : UpperYieldAlias
    {
        public PercentStrainAtUpperYieldResult()
            : base("Percent Strain At Upper Yield", "Percentage strain at the upper yield point", ResultId)
        {
            // Index 1 defaults to crosshead percentage strain.
            Properties[(int)EProp.StrainResult] = new DataPointResultProperty("Strain", ResultDataPointHelper.CrossheadPercentageStrainDataPoint, null, true);
        }

        public static Guid ResultId { get { return new Guid("C8BFFA31-EDF4-4029-BDCF-009D8F415795"); } }
        /// <summary>
        /// Configuration stays at 0 to match the hidden UpperYieldAlias enum; StrainResult is 1.
        /// </summary>
        public enum EProp
        {
            Configuration,
            StrainResult
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            this.AliasOf.Dependency = Dependency; // We want all results dependencies including the aliases ones
            // The explicit cast throws InvalidCastException if property 1 holds a non-null value
            // of another type.
            var strainDS = (DataSourceDataPoint)this.Properties[1].Value;
            this.AliasOf.Properties[0].Value = strainDS;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
