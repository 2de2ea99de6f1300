/*
 * Locates where the readings cross the stop limit held in ForceResultData.LimitValue, which may be
 * a time or another quantity such as load. It interpolates linearly along the segment formed by
 * the last two readings in the range. For a time limit it computes the load at that time; for any
 * other limit it computes the time at which that load is reached. The point is returned as a value
 * with an event time in milliseconds, and also as a result event named "Limit" when stored on
 * source. The result name is formatted with the selected data point.
 */
using AltaRo.Common;
using StandardUnits;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using System.Linq;
using TypedUnits;

namespace ForceTestResults.GeneralResults
{
    public class ShowLimit : ResultBase
    {
        private static readonly Guid _resultId = new Guid("ABF99C78-4A59-4BC3-8CA9-1FA5B073D713");
        private static readonly Guid _calculationId = new Guid("5B0993A9-DAEF-49CF-9034-F4646F50CD80");

        public ShowLimit()
            : base(_resultId, "Show Limit", "Limit", "Point where the readings cross the stop limit", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "Limit" })
        {
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        public enum EProp
        {
            ResultDS
        }

        #region properties

        /// <summary>
        /// Supplies the data point as the {0} argument of "Show {0} limit", used by GetUniqueName
        /// and SetCalculation.
        /// </summary>
        public override Object[] CalculationNameParams
        {
            get
            {
                DataSourceDataPoint dataSourceInfo = (DataSourceDataPoint) Properties[(int) EProp.ResultDS].Value;
                return new Object[] {dataSourceInfo};
            }
        }

        #endregion properties

        #region static methods
        public static CalculationCollection GetCalculations()
        {
            string resultDesc = "Show {0} limit";
            CalculationCollection coll = new CalculationCollection();
            coll.Add(new Calculation(_calculationId, resultDesc, true, null));
            return coll;
        }

        #endregion

        #region overrides
        public override string GetUniqueName(Guid calculationId)
        {
            return String.Format(Calculations[0].Name, CalculationNameParams);
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            DataSourceDataPoint dataSourceInfo = (DataSourceDataPoint) Properties[(int) EProp.ResultDS].Value;
            ForceResultData fd = source as ForceResultData;
            Amount eventTime = null;
            Amount eventVal = null;
            if (fd.LimitValue != null)
            {
                // Converting to the default base unit of the limit's quantity lets the time test
                // below compare unit types rather than specific units.
                Amount thresholdLimitVal = fd.LimitValue.ConvertedTo(QuantityHelper.GetDefaultBaseUnit(UnitTypeMapper.FromUnitType(fd.LimitValue.Unit.UnitType)));
                IGaugeReading[] readings = fd.GetReadings(limitStart, limitEnd);
                float val = thresholdLimitVal.Unit.UnitType == TimeUnits.Second.UnitType
                    ? float.NaN
                    : Convert.ToSingle(thresholdLimitVal.Value);
                float time = thresholdLimitVal.Unit.UnitType == TimeUnits.Second.UnitType
                    ? Convert.ToSingle(thresholdLimitVal.Value)
                    : -1;
                if (readings.Any())
                {
                    // The segment is the last two readings; with two or fewer readings,
                    // GaugeReading.Zero() takes the place of the first point.
                    IGaugeReading[] p1p2 = new[] { readings.Count() > 2 ? readings[readings.Count() - 2] : GaugeReading.Zero(), readings.Last()};

                    float deltaTime = p1p2[1].Time - p1p2[0].Time;
                    float deltaVal = p1p2[1].Load.GetValueOrDefault() - p1p2[0].Load.GetValueOrDefault();
                    //Time threshold
                    if (thresholdLimitVal.Unit.UnitType == TimeUnits.Second.UnitType)
                    {
                        // Load offset from the first point to the limit time, with reading times
                        // treated as milliseconds. For points (1000 ms, 10) and (1100 ms, 20) and
                        // a 1.05 s limit, (1050 - 1000) * 10 / 100 = 5, so the value is 15 at 1050
                        // ms.
                        float deltaTimeDesired = (Convert.ToSingle(thresholdLimitVal.ConvertedTo(TimeUnits.MilliSecond).Value) - p1p2[0].Time) * deltaVal / deltaTime;
                        time = Convert.ToSingle(thresholdLimitVal.ConvertedTo(TimeUnits.MilliSecond).Value);
                        val = p1p2[0].Load.GetValueOrDefault() + deltaTimeDesired;
                    }
                    else //Load threshold 
                    {
                        float limitLoad = Convert.ToSingle(thresholdLimitVal.ConvertedTo(dataSourceInfo.Unit).Value);
                        // Time offset from the first point to the limit load. With the same two
                        // points and a limit of 12, (12 - 10) * 100 / 10 = 20, so the event is at
                        // 1020 ms with value 12.
                        float deltaLoadDesired = (limitLoad - p1p2[0].Load.GetValueOrDefault()) * deltaTime / deltaVal;
                        time = p1p2[0].Time + deltaLoadDesired;
                        val = limitLoad;

                    }
                    eventVal = new Amount(val, dataSourceInfo.Unit);
                    eventTime = new Amount(time, TimeUnits.MilliSecond);
                }
            }

            // A missing limit or an empty reading range leaves both amounts null and yields
            // NoValue.
            if (null == eventVal || null == eventTime)
            {
                return EResultError.NoValue;
            }

            Guid id = _calculationId;
            if (retValues == null)
            {
                List<ResultEvent> resultEvents = new List<ResultEvent>
                {
                    new ResultEvent(eventTime, EventNames.First())
                };
                source.SetCalculation(this, id, eventVal, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, eventTime, resultEvents);
            }
            else
            {
                retValues[id] = new CalculationItem(eventVal, eventTime);
            }

            return EResultError.None;
        } 
        #endregion
    }
}
