/*
 * Turns the smallest load inside the limits into a resistance per unit width. The constructor adds
 * a constraint on the sample width test parameter. Calculate takes the Min of the load data point
 * and reads the width from ForceTestConstraintData, converted to the default length base unit. It
 * divides the load by the width and labels the result with the base linear force density unit
 * before recording it on the source or returning it in retValues.
 */
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using AltaRo.Common;
using TypedUnits;

namespace ForceTestResults.PeelingResults
{
    public class MinimumPeelingResistance : ResultBase
    {
        private static readonly string ResultName = "Minimum Peeling Resistance";
        public static readonly Guid ResultId = Guid.Parse("07F37A8F-F003-49CA-8ABB-335F1A955949");
        public static readonly Guid CalculationId = Guid.Parse("437ECBAD-5B65-4E8F-85DE-38E15B9B604D");

        public MinimumPeelingResistance()
            : base(ResultId, ResultName, "Min Peel Res.", "Smallest load over the range divided by the sample width", new CategoryList { "Peel" }, new ResultIdCollection(), GetCalculations(), new ForceTestParameterConstraint(ETestParameter.SampleWidth), false)
        {
        }

        public static CalculationCollection GetCalculations()
        {
            var calculations = new CalculationCollection();

            calculations.Add(new Calculation(CalculationId, ResultName, true));

            return calculations;
        }

        public override EResultError Calculate(IResultData source,
            Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            var ldDataPoint = ResultDataPointHelper.LoadDataPoint;
            var val = source.SelectCalculate(EQueryFunction.Min, ldDataPoint,
                    limitStart, limitEnd, out var time);
            // A null value or position means no load reading lay inside the limits, so nothing is
            // recorded.
            if (val == null || time == null)
                return EResultError.NotApplicable;

            var testWidth = source.TestConstraintData as ForceTestConstraintData;
            // The width is converted to the default base length unit so the quotient does not
            // depend on the unit the width was entered in.
            var widthType = testWidth?.Values[ETestParameter.SampleWidth].ConvertedTo(
                QuantityHelper.GetDefaultBaseUnit(EQuantity.Length));
            // For example, a minimum load of 12 over a width of 0.02 gives 600; the width passes
            // through float first.
            var newVal = new Amount((double)val.Value / Convert.ToSingle(widthType.Value),
                BaseUnits.GetBaseUnit(EQuantity.LinearForceDensity));

            if (retValues == null)
                source.SetCalculation(this, CalculationId, newVal, Calculations[0].Name, limitStart,
                                                    limitEnd, null);
            else
                retValues[CalculationId] = new CalculationItem(newVal, null, null);

            return EResultError.Ok;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            return ResultName;
        }
    }
}
