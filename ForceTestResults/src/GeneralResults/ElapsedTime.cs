/*
 * Measures how long the readings inside the given limits span. Calculate runs two SelectCalculate
 * queries, Max and Min, on the default time channel and subtracts them. The single calculation is
 * named after ResultName. The difference is either recorded on the source together with
 * CalculationNameParams or returned in retValues.
 */
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using System;
using TypedUnits;
using RALMEFEN.Test.Common;

namespace ForceTestResults.GeneralResults
{
    public class ElapsedTime : ResultBase
    {
        public enum EProp { ResultDS };
        public static string ResultName { get { return "Elapsed Time"; } }
        private static readonly Guid _resultId = new Guid("963C9D29-978C-41A0-89C0-3F01E595CA74");
        private static readonly Guid _calculationId = new Guid("C43592B3-D56B-4435-83AB-FA59D63D7FD8");

        public ElapsedTime()
            : base(_resultId, ResultName, "Time", "Time from the first to the last reading in the range", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false)
        {
        }

        public static CalculationCollection GetCalculations()
        {
            var calculations = new CalculationCollection();

            calculations.Add(new Calculation(_calculationId, ResultName, true));

            return calculations;
        }

        public override EResultError Calculate(IResultData source,
            Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // Describes the time channel of the VALD data source; the default data point built
            // from it is what both queries read.
            var resultDS = new DataSourceDescriptor(EDataSource.VALD, StandardUnits.EQuantity.Time);
            var timeDataPoint = DataSourceDataPoint
                .GetDefaultDataPoint(resultDS, StandardUnits.EQuantity.Time, true);

            //Find the answer by taking Max Time - First time
            var lastTime = source.SelectCalculate(EQueryFunction.Max, timeDataPoint,
                    limitStart, limitEnd, out var returnedAmount);
            // The second query's out value overwrites the first one's and neither is read; only
            // the returned amounts are used.
            var firstTime = source.SelectCalculate(EQueryFunction.Min, timeDataPoint,
                limitStart, limitEnd, out returnedAmount);
       
            // A null from either query means no time reading fell inside the limits, so nothing is
            // recorded.
            if (null == lastTime || null == firstTime)
                return EResultError.NotApplicable;

            // For readings from 2.0 s to 12.5 s the result is 10.5 s; a single reading in range
            // gives zero.
            var difference = lastTime - firstTime;
            if (retValues == null)
                source.SetCalculation(this, _calculationId, difference,
                    Calculations[0].Name, limitStart, limitEnd, CalculationNameParams);
            else
                retValues[_calculationId] = new CalculationItem(difference, null, null);
            return EResultError.Ok;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            return ResultName;
        }
    }

}
