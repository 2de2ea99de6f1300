/*
 * Carries the force-test data behind result calculation and reports finished calculations.
 * ForceResultData keeps test parameters, peak registers and a detected break reading. It answers
 * the detector-firing time from that reading and selects gauge readings within a time window from
 * its data provider. Finished results reach subscribers of CalculationCompleted as
 * ResultCalculationEventArgs.
 */
using AltaRo.Common;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using TypedUnits;

namespace ForceTestResults
{
    /// <summary>
    /// Pairs a result with the calculation ID passed to OnResultUpdated.
    /// </summary>
    public class ResultCalculationEventArgs : EventArgs
    {
        #region property
        public IResult Result { get; private set; }
        public Guid CalculationId { get; private set; }
        #endregion


        #region constructor
        public ResultCalculationEventArgs(IResult result, Guid calcId)
        {
            Result = result;
            CalculationId = calcId;
        }
        #endregion
    }

    public class ForceResultData : ResultData
    {
        #region property
        public event EventHandler<ResultCalculationEventArgs> CalculationCompleted;

        public Dictionary<ETestParameter, Amount> TestParameter { get; private set; }
        public float? NegativeDirectionPeakRegister { get; set; }
        public float? PositiveDirectionPeakRegister { get; set; }
        public float? ExtensionAtNegativeDirectionPeakRegister { get; set; }
        public float? ExtensionAtPositiveDirectionPeakRegister { get; set; }
        public IGaugeReading BreakDetectedValue { get; set; }
        public Amount LimitValue { get; set; }
        #endregion


        #region constructor
        public ForceResultData(int testId, IDataProvider<IEntity> dataProvider, DataSourceDescriptor[] dataSources)
            : base(testId, dataProvider, dataSources)
        {
            TestParameter = new Dictionary<ETestParameter, Amount>();
            TestConstraintData = new ForceTestConstraintData(TestParameter);
        }
        #endregion


        #region method
        public override DataSourceDescriptor GetExtensometerStrainDataSource()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Forwards the result and calculation ID but drops the column config ID; nothing happens
        /// when there are no subscribers.
        /// </summary>
        public override void OnResultUpdated(IResult result, Guid calculationId, int resultColumnConfigId)
        {
            CalculationCompleted?.Invoke(this, new ResultCalculationEventArgs(result, calculationId));
        }

        /// <summary>
        /// Ignores the limit window and reports the break reading's time in milliseconds, or null
        /// when no break was recorded.
        /// </summary>
        protected override Amount GetTimeAtDetectorFiring(Amount limitStart, Amount limitEnd)
        {
            if (BreakDetectedValue != null)
            {
                return new Amount(BreakDetectedValue.Time, "ms");
            }
            return null;
        }

        public IGaugeReading[] GetReadings(Amount start, Amount end)
        {
            // Times are truncated to whole milliseconds. A missing start means no lower bound, and
            // a missing end is later filled in with the last reading's time.
            var startTime = (start == null) ? int.MinValue : (int)start.ConvertedTo(TimeUnits.MilliSecond).Value;
            var endTime = (end == null) ? int.MinValue : (int)end.ConvertedTo(TimeUnits.MilliSecond).Value;
            var temp = 0;
            // Reversed bounds are swapped, so 500 to 200 becomes 200 to 500. The endTime >= 0
            // check keeps a missing end from being swapped into the start.
            if (startTime > endTime && endTime >= 0)
            {
                temp = endTime;
                endTime = startTime;
                startTime = temp;
            }

            var dataSeries = DataProvider.All() as IQueryable<IGaugeReading>;
            if (dataSeries.Any())
            {
                // Both bounds are inclusive, and an empty series gives an empty array.
                if (endTime == int.MinValue) endTime = dataSeries.Last().Time;
                return dataSeries.Where(p => p.Time >= startTime && p.Time <= endTime).ToArray();
            }
            return new IGaugeReading[0];
        }
        #endregion
    }
}
