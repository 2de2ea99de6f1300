/*
 * Reports the extension recorded at the gauge's negative-direction peak register, read from
 * ForceResultData. The unit comes from the configurable result data point, which defaults to
 * crosshead. The limits do not affect the value and are only passed along to SetCalculation. A
 * null register gives NoValue.
 */
using AltaRo.Common;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace ForceTestResults.GeneralResults
{
    public class ExtensionAtTensionPeakRegisterResult : ResultBase
    {
        private static readonly Guid _resultId = new Guid("078D9BBF-94B9-411C-8224-2726145D9588");
        private static readonly Guid _calculationId = new Guid("D43B8DB5-682C-4C57-BF99-05F4C83D6054");

        public ExtensionAtTensionPeakRegisterResult()
            : base(_resultId, "Extension at Tension Peak Register", "Ext. at Tens. Peak", "Extension at the peak the gauge registered in the tension direction", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false)
        {
            // Properties is indexed by EProp, and Calculate casts this slot's value to
            // DataSourceDataPoint, so the slot must keep a data point property.
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        public enum EProp
        {
            ResultDS
        }

        #region static methods
        public static CalculationCollection GetCalculations()
        {
            string resultDesc = "Extension at Tension Peak Register";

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
            // The direct cast throws if source is not ForceResultData, rather than yielding null.
            float? result = ((ForceResultData) source).ExtensionAtNegativeDirectionPeakRegister;
            DataSourceDataPoint dataSourceInfo = (DataSourceDataPoint) Properties[(int) EProp.ResultDS].Value;

            if (!result.HasValue)
            {
                return EResultError.NoValue;
            }

            // The stored value is tagged with the data point's unit and is not converted.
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
