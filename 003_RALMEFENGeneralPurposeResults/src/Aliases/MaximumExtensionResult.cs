using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    public class MaximumAlias
    {
        /// <summary>
        /// Max is the channel searched for its maximum; report is the channel whose value is read
        /// at that point.
        /// </summary>
        public static void Initialize(ResultsAtMax result, DataSourceDataPoint max, DataSourceDataPoint report)
        {
            result.Properties[(int)ResultsAtMax.EProp.Max].Value = max;
            result.Properties[(int)ResultsAtMax.EProp.Report].Value = report;
        }
    }

    [Serializable]
    public class MaximumExtensionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // The alias's report channel is used as the channel to maximise, while the underlying
            // report channel is left as it was.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Max].Value = Properties[(int)EProp.Report].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }

    [Serializable]
    public class MaximumDeflectionResult : SimpleAliasWithResultSelector<ResultsAtMax>
    {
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
        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // Reports stress at the maximum, leaving the channel to maximise unchanged.
            AliasOf.Properties[(int)ResultsAtMax.EProp.Report].Value = ResultDataPointHelper.StressDataPoint;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
