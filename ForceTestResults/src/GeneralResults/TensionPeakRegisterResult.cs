/*
 * Reports the peak load the gauge registered in the negative direction, read from
 * ForceResultData's register rather than from the readings. The unit comes from the configurable
 * result data point, which defaults to load. Limits do not change the value and are only forwarded
 * to SetCalculation. A null register gives NoValue; otherwise the amount goes to source or into
 * retValues.
 */
using RALMEFEN.ResultManager;
using TypedUnits;

namespace ForceTestResults.GeneralResults
{
    public class TensionPeakRegisterResult : ResultBase
    {
        private static readonly Guid _resultId = new Guid("09A9813D-4EBD-404E-AA31-0FF91ADA29B4");
        private static readonly Guid _calculationId = new Guid("8DFD7CCA-62DF-40E6-BC0B-00EA2FA62E91");

        public TensionPeakRegisterResult()
            : base(_resultId, "Tension Peak Register", "Tens. Peak", "Peak the gauge registered in the tension direction", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false)
        {
            // Calculate casts this slot's value to DataSourceDataPoint, so it must keep a data
            // point property.
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        public enum EProp
        {
            ResultDS
        }

        #region static methods

        public static CalculationCollection GetCalculations()
        {
            string resultDesc = "Tension Peak Register";

            CalculationCollection coll = new CalculationCollection();
            coll.Add(new Calculation(_calculationId, resultDesc, true, null));

            return coll;
        }

        #endregion

        #region overrides
        public override string GetUniqueName(Guid calculationId)
        {
            return Calculations[0].Name;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            float? result = ((ForceResultData) source).NegativeDirectionPeakRegister;
            DataSourceDataPoint dataSourceInfo = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;

            if (!result.HasValue)
            {
                return EResultError.NoValue;
            }

            // The register value is labelled with the data point's unit and is not converted.
            Amount amt = new Amount(result.GetValueOrDefault(), dataSourceInfo.Unit);
            Guid id = _calculationId;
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
        #endregion
    }
}
