/*
 * Finds the static load: the reading chosen by MaxReadingIndex within the limits, reported with
 * its load and its time as a point result. When stored on source, the time also becomes a result
 * event named after the result. When retValues is given, the value and time are written there
 * instead and no event is created.
 */
using AltaRo.Common;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using System.Linq;
using TypedUnits;

namespace ForceTestResults.FrictionResults
{
    public class StaticLoad : FrictionResultBase
    {
        private static readonly string ResultName = "Static Load";
        public static readonly Guid ResultId = new Guid("D9FC59CE-6BA0-41E8-A916-4964C552992C");
        public static readonly Guid CalculationId = new Guid("77DA92B6-4401-4D1C-ADB8-DA298ED580F1");

        /// <summary>
        /// Passes true for isPointResult and the result name as the only event name, matching the
        /// event built in Calculate.
        /// </summary>
        public StaticLoad()
            : base(ResultId, ResultName, "Static Load", "Largest load before the sled slides", new CategoryList { "Friction" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { ResultName })
        {
        }

        #region static methods
        public static CalculationCollection GetCalculations()
        {
            CalculationCollection coll = new CalculationCollection();
            coll.Add(new Calculation(CalculationId, ResultName, true));

            return coll;
        }

        #endregion

        #region overrides
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            DataSourceDataPoint dataSourceInfo = ResultDataPointHelper.LoadDataPoint;
            IGaugeReading[] readings = (source as ForceResultData).GetReadings(limitStart, limitEnd);
            IGaugeReading eventReading = null;
            if (readings.Any())
            {
                int index = MaxReadingIndex(readings);
                // Guards against -1, which MaxReadingIndex returns when it finds no maximum.
                if (index > -1 && index < readings.Count())
                {
                    eventReading = readings[index];
                }
            }

            if (eventReading == null)
            {
                return EResultError.NoValue;
            }

            Amount amt = new Amount(eventReading.Load.GetValueOrDefault(), dataSourceInfo.Unit);
            // The reading's time is taken as being in the base time unit and is wrapped without
            // conversion.
            Amount time = new Amount(eventReading.Time, BaseUnits.GetBaseUnit(StandardUnits.EQuantity.Time));

            Guid id = CalculationId;
            if (retValues == null)
            {
                List<ResultEvent> resultEvents = new List<ResultEvent>
                {
                    new ResultEvent(time, ResultName)
                };
                source.SetCalculation(this, id, amt, Calculations[0].Name, limitStart, limitEnd, null, time, resultEvents);
            }
            else
            {
                retValues[id] = new CalculationItem(amt, time);
            }

            return EResultError.None;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            return ResultName;
        }
        #endregion
    }
}
