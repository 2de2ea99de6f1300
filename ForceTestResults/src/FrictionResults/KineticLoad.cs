/*
 * Computes the kinetic load, the average load while the sled slides, in the load data point's
 * unit. With either limit set, the average over that range is delegated to source.SelectCalculate.
 * With no limits, the readings after the peak from MaxReadingIndex are averaged here, leaving out
 * the breakaway peak. A missing average yields NoValue; otherwise the amount goes to
 * SetCalculation or into retValues.
 */
using AltaRo.Common;
using StandardUnits;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace ForceTestResults.FrictionResults
{
    public class KineticLoad : FrictionResultBase
    {
        private static readonly string ResultName = "Kinetic Load";
        public static readonly Guid ResultId = new Guid("4D4470D5-B4B6-440D-9415-D35843F8D5C1");
        public static readonly Guid CalculationId = new Guid("4046614D-83B9-46C2-80FB-896160E9DE1B");

        /// <summary>
        /// Passes a null parameter constraint, unlike the coefficient results, since no sled weight
        /// is needed.
        /// </summary>
        public KineticLoad()
            : base(ResultId, ResultName, "Kinetic Load", "Average load while the sled slides", new CategoryList { "Friction" }, new ResultIdCollection(), GetCalculations(), null, false)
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
            bool hasLimits = !(limitStart == null && limitEnd == null);
            Amount amt = null;
            DataSourceDataPoint dataSourceInfo = ResultDataPointHelper.LoadDataPoint;
            if (hasLimits)
            {
                // The second output of SelectCalculate is not used.
                amt = source.SelectCalculate(EQueryFunction.AVG, dataSourceInfo, limitStart, limitEnd, out Amount retArg2);
            }
            else
            {
                IGaugeReading[] readings = (source as ForceResultData).GetReadings(limitStart, limitEnd);
                int index = MaxReadingIndex(readings);

                if (index > -1 && index < readings.Count())
                {
                    // A peak at the last reading gives length 0, so SubArray returns null and the
                    // result is NoValue.
                    IGaugeReading[] readingsAfterPeak = SubArray(readings, index + 1, readings.Count() - (index + 1));
                    if (readingsAfterPeak != null && readingsAfterPeak.Any())
                    {
                        // Null loads count as zero in the average.
                        amt = new Amount(readingsAfterPeak.Average(p => p.Load.GetValueOrDefault()), dataSourceInfo.Unit);
                    }
                }
            }

            if (null == amt)
            {
                return EResultError.NoValue;
            }

            
            Guid id = CalculationId;
            if (retValues == null)
            {
                source.SetCalculation(this, id, amt, Calculations[0].Name, limitStart, limitEnd);
            }
            else
            {
                retValues[id] = new CalculationItem(amt, null);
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
