/*
 * Defines aliases over the lower-yield result that differ only in name, id and which data point
 * the wrapped result reports. The shared base declares a dependency on the yield definition and
 * exposes its configuration. On every calculation the base hands its dependency to the wrapped
 * result and then delegates. The extension and strain variants first copy a selectable data point
 * into the wrapped result's report property. The stress and strength variants instead fix the
 * wrapped result's yield-result property once, at construction.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public abstract class LowerYieldAlias : ResultSimpleAlias<ResultsAtLowerYield>
    {
        /// <summary>
        /// Each lower-yield result passes its own name and id; all depend on the yield definition.
        /// </summary>
        protected LowerYieldAlias(string name, string description, Guid resultId)
            : base(name, new CategoryList { "Yield" }, description, resultId, resultId, true, null, new ResultIdCollection { YieldDefinition.ResultId })
        {
            // Slot 0 holds the yield configuration read through the dependency. Derived enums keep
            // Configuration first so that this index still matches in every subclass.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        public enum EProp
        {
            Configuration
        }
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // The dependency is passed on each call so the wrapped result resolves the same yield
            // definition as this alias before it computes.
            AliasOf.Dependency = Dependency;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class LoadAtLowerYieldResult : LowerYieldAlias
    {
        public LoadAtLowerYieldResult()
            : base("Load At Lower Yield", "Load at the lower yield point", ResultId)
        {
        }

        public static Guid ResultId => new Guid("B5FE16C3-8C9C-47BA-AB25-99A3C9728A7E");
    }

    [Serializable]
    public class ExtensionAtLowerYieldResult : LowerYieldAlias
    {
        public ExtensionAtLowerYieldResult()
            : base("Extension At Lower Yield", "Extension at the lower yield point", ResultId)
        {
            // Defaults to the crosshead data point; another extension channel can be chosen
            // through this property.
            Properties[(int)EProp.ExtensionDS] = new DataPointResultProperty("Extension", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        /// <summary>
        /// Hides the base enum to add one slot. Configuration stays at 0, matching the base
        /// constructor's property, and ExtensionDS takes index 1.
        /// </summary>
        new public enum EProp
        {
            Configuration,
            ExtensionDS
        }

        public static Guid ResultId => new Guid("ACC806BB-7AB0-4692-B7D4-C20470216846");

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Copy properties to the underlying result
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = Properties[(int)EProp.ExtensionDS].Value;
            // Going through the base override also hands the dependency over before the wrapped
            // result runs.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StressAtLowerYieldResult : LowerYieldAlias
    {
        public StressAtLowerYieldResult()
            : base("Stress At Lower Yield", "Stress at the lower yield point", ResultId)
        {
            // Set once here rather than in Calculate, so the wrapped result reports stress, and
            // this alias exposes no property for changing it.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.YieldResult].Value = ResultDataPointHelper.StressDataPoint;
        }

        public static Guid ResultId => new Guid("6CF2FE57-B0AB-481E-8549-53CDD203CD3E");
    }

    [Serializable]
    public class PercentStrainAtLowerYieldResult : LowerYieldAlias
    {
        public PercentStrainAtLowerYieldResult()
            : base("Percent Strain At Lower Yield", "Percentage strain at the lower yield point", ResultId)
        {
            // Defaults to the crosshead percentage-strain data point and sits at index 1 of this
            // class's hidden enum.
            Properties[(int)EProp.StrainResult] = new DataPointResultProperty("Strain", ResultDataPointHelper.CrossheadPercentageStrainDataPoint, null, true);
        }

        new public enum EProp
        {
            Configuration,
            StrainResult
        }

        public static Guid ResultId => new Guid("A5B4CA63-BF9D-46E3-8ED9-E04B868E468E");

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Copy properties to the underlying result
            DataSourceDataPoint ch = (DataSourceDataPoint)Properties[(int)EProp.StrainResult].Value;
            // Because of the cast above, a null property arrives here as null, while a value of
            // any other type throws before this copy.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = ch;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StrainAtLowerYieldResult : LowerYieldAlias
    {
        public StrainAtLowerYieldResult()
            : base("Strain At Lower Yield", "Strain at the lower yield point", ResultId)
        {
            Properties[(int)EProp.StrainResult] = new DataPointResultProperty("Strain", ResultDataPointHelper.CrossheadStrainDataPoint, null, true);
        }

        new public enum EProp
        {
            Configuration,
            StrainResult
        }

        public static Guid ResultId => new Guid("D4CC748C-F5CC-4068-A3EE-8ABA469B0FDB");

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Copy properties to the underlying result
            DataSourceDataPoint ch = (DataSourceDataPoint)Properties[(int)EProp.StrainResult].Value;
            // This follows the same steps as the percent-strain alias; the only difference is the
            // default crosshead strain data point.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = ch;

            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StrengthAtLowerYieldResult : LowerYieldAlias
    {
        public StrengthAtLowerYieldResult()
            : base("Strength At Lower Yield", "Strength at the lower yield point", ResultId)
        {
            // Like the stress alias, this fixes the wrapped result at construction so that it
            // reports strength.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.YieldResult].Value = ResultDataPointHelper.StrengthDataPoint;
        }

        public static Guid ResultId => new Guid("365D4BBA-5DD2-490E-A712-981BEC12DFAE");
    }
}
