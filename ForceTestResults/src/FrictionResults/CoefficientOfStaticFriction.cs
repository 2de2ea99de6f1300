/*
 * Computes the static coefficient of friction. It divides the load at the peak reading within the
 * limits by the sled's LoadCapacity, converted to newtons, and stores the result as a unitless
 * amount. The peak is whichever reading MaxReadingIndex picks. The result goes to source through
 * SetCalculation, or into retValues when one is passed.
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
    public class CoefficientOfStaticFriction : FrictionResultBase
    {
        private static readonly string ResultName = "Coefficient of Static Friction";
        public static readonly Guid ResultId = new Guid("11B8DA69-FB69-4779-A0AD-308D10EBB19D");
        public static readonly Guid CalculationId = new Guid("D2777ED3-A577-406B-B05F-8A73383086BF");

        public CoefficientOfStaticFriction()
            : base(ResultId, ResultName, "Static CoF", "Peak load divided by the normal force of the sled", new CategoryList { "Friction" }, new ResultIdCollection(), GetCalculations(), new ForceTestParameterConstraint(ETestParameter.LoadCapacity), false)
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
            // Limits only select the readings here; unlike the kinetic coefficient, there is no
            // separate handling for the readings after the peak.
            IGaugeReading[] readings = (source as ForceResultData).GetReadings(limitStart, limitEnd);

            float res = float.NaN;
            if (readings.Any())
            {
                // Mass in grams divided by NewtonToGramFactor gives the sled weight in newtons; a
                // 500 g sled weighs 500 / 101.97 ≈ 4.903 N, so a 2 N peak yields about 0.408.
                Amount weightGram = (source.TestConstraintData as ForceTestConstraintData).Values[ETestParameter.LoadCapacity].ConvertedTo(MassUnits.Gram).DivideBy(NewtonToGramFactor);
                int indexMax = MaxReadingIndex(readings);
                res = readings[indexMax].Load.GetValueOrDefault() / Convert.ToSingle(weightGram.Value);
            }
            else
            {
                res = float.NaN;
            }

            // An empty reading range leaves res as NaN, which is reported as NoValue.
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
