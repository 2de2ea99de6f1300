/*
 * Defines results that reuse a ResultsAtMax calculation under their own names, ids and categories.
 * MaximumAlias.Initialize writes the channel to maximise and the reported channel straight onto a
 * given ResultsAtMax. Each alias class passes the base a property index from ResultsAtMax.EProp
 * and a default crosshead data point. Its Calculate override writes one property of AliasOf and
 * then calls base.Calculate, so the value is refreshed on every run. The extension, deflection and
 * percentage elongation aliases copy their own Report setting into Max, while the load and stress
 * aliases fix Report to a set data point.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    /// <summary>
    /// Holds only a static helper and no state of its own.
    /// </summary>
    public class MaximumAlias
    {
        /// <summary>
        /// Max is the channel searched for its maximum; report is the channel whose value is read
        /// at that point.
        /// </summary>
        public static void Initialize(ResultsAtMax result, DataSourceDataPoint max, DataSourceDataPoint report)
        {
            // Both writes address the property list by enum position, so they rely on
            // ResultsAtMax.EProp matching the order of that list.
            result.Properties[(int)ResultsAtMax.EProp.Max].Value = max;
            result.Properties[(int)ResultsAtMax.EProp.Report].Value = report;
        }
    }

    [Serializable]
    public class MaximumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        /// <summary>
        /// The same guid is given as both ids, and the empty ResultIdCollection declares no
        /// dependencies; ResultDS is the index handed to the base with the crosshead default.
        /// </summary>
        public MaximumExtensionResult()
            : base("Maximum Extension", "Largest value of the chosen extension", new Guid("95695ADB-DAEE-4339-B9AC-CAFD7738D7C3"), new Guid("95695ADB-DAEE-4339-B9AC-CAFD7738D7C3"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMax.EProp.ResultDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // The alias's report channel is used as the channel to maximise, while the underlying
            // report channel is left as it was.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Max].Value = Properties[(int)EProp.Report].Value;
            // The base result is returned unchanged, so any error from the underlying calculation
            // reaches the caller as is.
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class MaximumDeflectionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        /// <summary>
        /// Differs from MaximumExtensionResult only in name, description and ids; it keeps the
        /// Extension category and crosshead default.
        /// </summary>
        public MaximumDeflectionResult()
            : base("Maximum Deflection", "Largest value of the chosen deflection", new Guid("655030B2-883C-4B61-AB6E-8B45AE1361AD"), new Guid("655030B2-883C-4B61-AB6E-8B45AE1361AD"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMax.EProp.ResultDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Same as the maximum extension: the maximum is taken over the alias's report channel.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Max].Value = Properties[(int)EProp.Report].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class PercentageTotalElongationAtFractureMaxResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        /// <summary>
        /// Uses the Elongation category and the crosshead percentage-strain data point as its
        /// default.
        /// </summary>
        public PercentageTotalElongationAtFractureMaxResult()
            : base("Percentage Total Elongation At Fracture Max", "Largest value of the chosen percentage strain", new Guid("7678860D-91C7-49E3-ABDC-D627202E4997"), new Guid("7678860D-91C7-49E3-ABDC-D627202E4997"), new ResultIdCollection(), new CategoryList { "Elongation" }, (int)ResultsAtMax.EProp.ResultDS, ResultDataPointHelper.CrossheadPercentageStrainDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Same as the maximum extension: the maximum is taken over the alias's report channel.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Max].Value = Properties[(int)EProp.Report].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class LoadAtMaximumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        /// <summary>
        /// Passes MaxDS as the index instead of ResultDS, unlike the three aliases above.
        /// </summary>
        public LoadAtMaximumExtensionResult()
            : base("Load At Maximum Extension", "Load at the largest value of the chosen extension", new Guid("544DA68A-7987-4FF8-85F5-86771A15D596"), new Guid("544DA68A-7987-4FF8-85F5-86771A15D596"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMax.EProp.MaxDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        /// <summary>
        /// Report is overwritten on every run, so a report channel set earlier on the underlying
        /// result, for example by MaximumAlias.Initialize, is replaced with load each time.
        /// </summary>
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Only the reported channel is fixed to load; the channel to maximise stays as the
            // underlying result has it.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Report].Value = ResultDataPointHelper.LoadDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class StressAtMaximumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        /// <summary>
        /// Same set-up as the load alias, including MaxDS and the crosshead default; only the fixed
        /// data point in Calculate differs.
        /// </summary>
        public StressAtMaximumExtensionResult()
            : base("Stress At Maximum Extension", "Stress at the largest value of the chosen extension", new Guid("FDEF3519-453F-4853-9800-A12089591BE0"), new Guid("FDEF3519-453F-4853-9800-A12089591BE0"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)ResultsAtMax.EProp.MaxDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Reports stress at the maximum, leaving the channel to maximise unchanged.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Report].Value = ResultDataPointHelper.StressDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
