/*
 * Divides the NormalizedArea query of the load data point over the limits by the sample width,
 * giving a linear force density in the base unit. The constructor adds a constraint on the sample
 * width test parameter so the width can be read from ForceTestConstraintData. Calculate converts
 * the width to the default length base unit and divides. The result is then recorded on the source
 * or returned in retValues.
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
    public class PeelingResistance : ResultBase
    {
        private static readonly string ResultName = "Peeling Resistance";
        public static readonly Guid ResultId = Guid.Parse("9542B0FB-AD2C-4906-9E27-9C0FF9721E97");
        public static readonly Guid CalculationId = Guid.Parse("C1C72ED6-8981-4C45-A49D-C6915B8EEF0E");

        public PeelingResistance()
            : base(ResultId, ResultName, "Peel Res.", "Average load over the range divided by the sample width", new CategoryList { "Peel" }, new ResultIdCollection(), GetCalculations(), new ForceTestParameterConstraint(ETestParameter.SampleWidth), false)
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
            // The out position is not read here; only the query value is checked below.
            var val = source.SelectCalculate(EQueryFunction.NormalizedArea, ldDataPoint,
                    limitStart, limitEnd, out var time);
            // A null value means the query found nothing inside the limits, so nothing is
            // recorded.
            if (val == null)
                return EResultError.NotApplicable;

            var testWidth = source.TestConstraintData as ForceTestConstraintData;
            var widthType = testWidth?.Values[ETestParameter.SampleWidth].ConvertedTo(
                QuantityHelper.GetDefaultBaseUnit(EQuantity.Length));
            // For example, a query value of 30 and a width of 0.015 give 2000; the width is
            // narrowed to float first.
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
