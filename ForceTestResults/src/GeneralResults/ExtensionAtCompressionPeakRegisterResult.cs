/*
 * Publishes the extension stored with the positive-direction peak register on ForceResultData as a
 * result, without reading the raw readings. The constructor sets the ResultDS property to the
 * crosshead data point. Calculate attaches that data point's unit to the stored number, then
 * either records the Amount on the source or returns it through retValues. The limits are only
 * forwarded with the value.
 */
using RALMEFEN.ResultManager.Force;
using RALMEFEN.ResultManager;
using System;
using TypedUnits;

namespace ForceTestResults.GeneralResults
{
    public class ExtensionAtCompressionPeakRegisterResult : ResultBase
    {
        private static readonly Guid _resultId = new Guid("612DF48F-86A1-418A-B2AF-59F52DB30337");
        private static readonly Guid _calculationId = new Guid("F0B1954B-A3AE-4483-B979-B898DA131127");

        public ExtensionAtCompressionPeakRegisterResult()
            : base(_resultId, "Extension at Compression Peak Register", "Ext. at Comp. Peak", "Extension at the peak the gauge registered in the compression direction", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false)
        {
            // Must be set before Calculate, which casts this value to DataSourceDataPoint to get
            // the unit.
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        public enum EProp { ResultDS };

        public static CalculationCollection GetCalculations()
        {
            string resultName = "Extension at Compression Peak Register";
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
            // InvalidCastException.
            var defaultPeakRegister = ((ForceResultData)source).ExtensionAtPositiveDirectionPeakRegister;

            var ds = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;
            // No stored extension gives NotApplicable and records nothing.
            if (defaultPeakRegister == null)
                return EResultError.NotApplicable;

            var amt = new Amount(defaultPeakRegister.GetValueOrDefault(), ds.Unit);

            // Without retValues the value is stored on the source; otherwise it goes only into
            // retValues.
            if (retValues == null)
                source.SetCalculation(this, _calculationId, amt,
                    Calculations[0].Name, limitStart, limitEnd, null);
            else
                retValues[_calculationId] = new CalculationItem(amt, null, null);
            return EResultError.Ok;
        }
    }
}
