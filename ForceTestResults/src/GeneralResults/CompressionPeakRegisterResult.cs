/*
 * Publishes one stored number as a result: the positive-direction peak register kept on
 * ForceResultData, with no search over the readings. The constructor fills the ResultDS property,
 * whose data point supplies the unit. Calculate wraps the register in an Amount of that unit and
 * either records it on the source or hands it back through retValues. The limits are only
 * forwarded with the stored value.
 */
using RALMEFEN.ResultManager.Force;
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace ForceTestResults.GeneralResults
{
    public class CompressionPeakRegisterResult : ResultBase
    {
        private static readonly Guid _resultId = new Guid("13F041E8-AB99-4CEA-B180-AC406A109D4A");
        private static readonly Guid _calculationId = new Guid("047B5FE7-3B01-4F4B-AC97-311242B9D143");

        public CompressionPeakRegisterResult()
            : base(_resultId, "Compression Peak Register", "Comp. Peak", "Peak the gauge registered in the compression direction", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false)
        {
            // Calculate casts this property's value to DataSourceDataPoint to read its unit, so
            // the slot must hold a data point before any calculation runs.
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        public enum EProp { ResultDS };

        public static CalculationCollection GetCalculations()
        {
            string resultName = "Compression Peak Register";
            var calculations = new CalculationCollection();

            calculations.Add(new Calculation(_calculationId, resultName, true));

            return calculations;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            return Calculations[0].Name;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart,
            Amount limitEnd, CalculationValues retValues = null)
        {
            // The cast requires a ForceResultData source; any other IResultData throws
            // InvalidCastException here.
            var defaultPeakRegister = ((ForceResultData)source).PositiveDirectionPeakRegister;

            var ds = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;
            // The register is nullable; with no value there is nothing to report, so the result is
            // NotApplicable and nothing is stored.
            if (defaultPeakRegister == null)
                return EResultError.NotApplicable;

            var amt = new Amount(defaultPeakRegister.GetValueOrDefault(), ds.Unit);

            // Without retValues the value is recorded on the source; with it, the value goes only
            // into retValues and the source is left unchanged.
            if (retValues == null)
                source.SetCalculation(this, _calculationId, amt,
                    Calculations[0].Name, limitStart, limitEnd, null);
            else
                retValues[_calculationId] = new CalculationItem(amt, null, null);
            return EResultError.Ok;
        }
    }
}
