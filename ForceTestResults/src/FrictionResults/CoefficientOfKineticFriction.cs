/*
 * Computes the kinetic coefficient of friction. It divides the average load of the gauge readings
 * by the sled's LoadCapacity, expressed as a force in newtons, and stores the result as a unitless
 * amount. With no limits it averages only the readings after the peak found by MaxReadingIndex, so
 * the breakaway peak is left out. With either limit set it averages every reading in the range.
 * The result goes to source through SetCalculation, or into retValues when the caller supplies
 * that collection.
 */
using AltaRo.Common;
using StandardUnits;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using System.Linq;
using TypedUnits;

namespace ForceTestResults.FrictionResults
{
    public class CoefficientOfKineticFriction : FrictionResultBase
    {
        private static readonly string ResultName = "Coefficient of Kinetic Friction";
        public static readonly Guid ResultId = new Guid("2949F78F-A203-4A11-9E38-6E1193D884E3");
        public static readonly Guid CalculationId = new Guid("E3EBEA9A-4F30-410D-9CA6-C3B43DD1C2C0");

        public CoefficientOfKineticFriction()
            : base(ResultId, ResultName, "Kinetic CoF", "Average sliding load divided by the normal force of the sled", new CategoryList { "Friction" }, new ResultIdCollection(), GetCalculations(), new ForceTestParameterConstraint(ETestParameter.LoadCapacity), false)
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
            // Limits count as present when either one is non-null, so a single open-ended limit
            // switches to plain averaging over the range.
            bool hasLimits = !(limitStart == null && limitEnd == null);
            DataSourceDataPoint dataSourceInfo = ResultDataPointHelper.LoadDataPoint;

            IGaugeReading[] readings = (source as ForceResultData).GetReadings(limitStart, limitEnd);
            float res = float.NaN;
            if (readings.Any())
            {
                // Dividing grams by NewtonToGramFactor turns the mass into its weight in newtons,
                // e.g. 200 g / 101.97 ≈ 1.961 N.
                Amount weightGram = (source.TestConstraintData as ForceTestConstraintData).Values[ETestParameter.LoadCapacity].ConvertedTo(MassUnits.Gram).DivideBy(NewtonToGramFactor);
                if (hasLimits)
                {
                    // Readings with a null Load count as zero in the average.
                    res = readings.Average(p => p.Load.GetValueOrDefault()) / Convert.ToSingle(weightGram.Value);
                }
                else
                {
                    int indexMax = MaxReadingIndex(readings);
                    // Takes the readings from just after the peak to the end. For 10 readings with
                    // the peak at index 9 the length is 0, so SubArray returns null, the result
                    // stays NaN and NoValue is returned.
                    IGaugeReading[] readingsAfterPeak = SubArray(readings, indexMax + 1, readings.Count() - (indexMax + 1));

                    if (readingsAfterPeak != null && readingsAfterPeak.Any())
                    {
                        res = readingsAfterPeak.Average(p => p.Load.GetValueOrDefault()) / Convert.ToSingle(weightGram.Value);
                    }
                }
            }

            if (float.IsNaN(res))
            { 
                return EResultError.NoValue; 
            }

            Amount amt = new Amount(res, Unit.None);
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
