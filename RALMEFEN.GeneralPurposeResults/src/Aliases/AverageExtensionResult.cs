/*
 * Exposes an average result as an alias. The extension alias copies its own report data point into
 * the wrapped average result, then hands the calculation to the base alias. A static helper sets
 * that same report property on an average result directly.
 */
using System;
using RALMEFEN.ResultManager;

namespace RALMEFEN.GeneralPurposeResults.Aliases
{
    public class AverageAlias
    {
        public static void Initialize(AverageResult result, DataSourceDataPoint report)
        {
            result.Properties[(int)AverageResult.EProp.Report].Value = report;
        }
    }

    [Serializable]
    public class AverageExtensionResult : SimpleAliasWithResultSelector<AverageResult>
    {
        public AverageExtensionResult()
            : base("Average Extension", "Average of the chosen extension", new Guid("189B9448-CDC3-4160-A825-19AA4D8839D8"), new Guid("189B9448-CDC3-4160-A825-19AA4D8839D8"), new ResultIdCollection(), new CategoryList { "Extension" }, (int)AverageResult.EProp.AverageDS, ResultDataPointHelper.CrossheadDataPoint)
        {
        }

        public override EResultError Calculate(IResultData source, TypedUnits.Amount limitStart, TypedUnits.Amount limitEnd, CalculationValues retValues = null)
        {
            // This copy runs on every call, so the wrapped result always reports the data point
            // this alias holds at calculation time.
            AliasOf.Properties[(int)AverageResult.EProp.Report].Value = Properties[(int)EProp.Report].Value;
            return base.Calculate(source, limitStart, limitEnd, retValues);
        }
    }
}
