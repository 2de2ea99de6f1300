using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    [Serializable]
    public abstract class LowerYieldAlias : ResultSimpleAlias<ResultsAtLowerYield>
    {
        /// <summary>
        /// Index 0 is the configuration; subclasses that add properties redeclare the enum and keep
        /// Configuration first.
        /// </summary>
        public enum EProp
        {
            Configuration
        }
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Passes this alias's dependency to the underlying result before it runs, so both use
            // the same one.
            AliasOf.Dependency = Dependency;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class LoadAtLowerYieldResult : LowerYieldAlias
    {
        public static Guid ResultId => new Guid("B5FE16C3-8C9C-47BA-AB25-99A3C9728A7E");
    }

    [Serializable]
    public class ExtensionAtLowerYieldResult : LowerYieldAlias
    {
        /// <summary>
        /// Hides the base enum to add the channel at index 1 while Configuration stays at index 0.
        /// </summary>
        new public enum EProp
        {
            Configuration,
            ExtensionDS
        }

        public static Guid ResultId => new Guid("ACC806BB-7AB0-4692-B7D4-C20470216846");

        /// <summary>
        /// Sets the report channel and then calls the base, so the dependency is also copied before
        /// the calculation.
        /// </summary>
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Copy properties to the underlying result
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = Properties[(int)EProp.ExtensionDS].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StressAtLowerYieldResult : LowerYieldAlias
    {
        public static Guid ResultId => new Guid("6CF2FE57-B0AB-481E-8549-53CDD203CD3E");
    }

    [Serializable]
    public class PercentStrainAtLowerYieldResult : LowerYieldAlias
    {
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
            // The strain channel becomes the reported value at lower yield.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = ch;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StrainAtLowerYieldResult : LowerYieldAlias
    {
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
            // Same as the percent strain alias; this class differs only in its result id.
            AliasOf.Properties[(int)ResultsAtLowerYield.EProp.Report].Value = ch;

            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StrengthAtLowerYieldResult : LowerYieldAlias
    {
        public static Guid ResultId => new Guid("365D4BBA-5DD2-490E-A712-981BEC12DFAE");
    }
}
