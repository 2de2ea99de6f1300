/*
 * Reports strain at the upper yield point, with the strain data source chosen through property 1.
 * Calculate copies that source into the aliased result's first property and hands off to
 * UpperYieldAlias.Calculate.
 */
using System;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Like PercentStrainAtUpperYieldResult, but it does not copy Dependency here before
    /// calculating.
    /// </summary>
    [Serializable]
    public class StrainAtUpperYieldResult : UpperYieldAlias
    {
        public StrainAtUpperYieldResult()
            : base("Strain At Upper Yield", "Strain at the upper yield point", ResultId)
        {
            // Slot 1 (StrainResult) defaults to the crosshead strain data point.
            // PercentStrainAtUpperYieldResult uses the percentage variant instead.
            Properties[(int)EProp.StrainResult] = new DataPointResultProperty("Strain", ResultDataPointHelper.CrossheadStrainDataPoint, null, true);
        }

        public static Guid ResultId { get { return new Guid("706E1302-68BF-46B8-800D-D3FE3E0C3A1F"); } }

        public enum EProp
        {
            Configuration,
            StrainResult
        }
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The cast throws if property 1 is not a DataSourceDataPoint.
            var strainDS = (DataSourceDataPoint)this.Properties[1].Value;
            this.AliasOf.Properties[0].Value = strainDS;
            // UpperYieldAlias.Calculate copies Dependency onto the alias, so the dependencies
            // still reach it.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
