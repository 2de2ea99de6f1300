/*
 * Turns the largest load inside the limits into a resistance per unit width. The constructor adds
 * a constraint on the sample width test parameter. Calculate takes the Max of the load data point
 * over the limits and reads the width from the source's ForceTestConstraintData, converted to the
 * default length base unit. It divides the load by the width and labels the quotient with the base
 * linear force density unit, then records it on the source or returns it in retValues.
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
    public class MaximumPeelingResistance : ResultBase
    {
        private static readonly string ResultName = "Maximum Peeling Resistance";
        public static readonly Guid ResultId = Guid.Parse("9ABE79F7-518A-48D8-89FC-D270E1E1D8DF");
        public static readonly Guid CalculationId = Guid.Parse("F6018D3C-482C-4914-95E3-C50408758ECD");

        public MaximumPeelingResistance()
            : base(ResultId, ResultName, "Max Peel Res.", "Largest load over the range divided by the sample width", new CategoryList { "Peel" }, new ResultIdCollection(), GetCalculations(), new ForceTestParameterConstraint(ETestParameter.SampleWidth), false)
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
            var val = source.SelectCalculate(EQueryFunction.Max, ldDataPoint,
                    limitStart, limitEnd, out var time);
            // Both the maximum and the position where it was found must exist; either being null
            // means no load reading lay inside the limits.
            if (val == null || time == null)
                return EResultError.NotApplicable;

            var testWidth = source.TestConstraintData as ForceTestConstraintData;
            // Converting first keeps the divisor in one length unit, whatever unit the width was
            // entered in.
            var widthType = testWidth?.Values[ETestParameter.SampleWidth].ConvertedTo(
                QuantityHelper.GetDefaultBaseUnit(EQuantity.Length));
            // The width is narrowed to float before the division; for example, a maximum of 50
            // over a width of 0.025 gives 2000.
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
