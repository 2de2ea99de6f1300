/*
 * Computes work as the integral of the load channel over the extension channel. It integrates from
 * limitStart up to the reference point of a point result when one is found, or up to limitEnd
 * otherwise. The value goes into retValues when these are supplied, or onto the source when the
 * calculation is selected. Without a point result the calculation is named by the short name
 * alone.
 */
using System;
using TypedUnits;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class Work : ResultFromPoint
    {
        public Work()
            : base(_resultId, "Work", "Work", "Work done as the integral of load over extension", new CategoryList { "Work" }, new ResultIdCollection(), GetCalculations(), null, false, false, null)
        {
            Properties[(int)EProp.LoadAxis] = new DataPointResultProperty("Load Axis", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.ExtensionAxis] = new DataPointResultProperty("Extension Axis", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        static private readonly Guid _resultId = new Guid("651545C1-7C5E-4230-816A-C2F2864D8793");
        public static Guid ResultId { get { return _resultId; } }
        static private readonly Guid _calculationId = new Guid("6D8E7EA2-0BD4-422C-970D-1D92ED96F703");
        public static Guid CalculationId { get { return _calculationId; } }

        /// <summary>
        /// Values start at 1, so these properties sit at indexes 1 and 2 of Properties.
        /// </summary>
        public enum EProp
        {
            LoadAxis = 1,
            ExtensionAxis = 2,
        }

        /// <summary>
        /// With no point result property there is nothing to put in "Work ({0})", so the plain
        /// short name is used.
        /// </summary>
        protected override string GetCalculationFormat(Guid calculationId)
        {
            if (PointResultProperty == null)
            {
                return ShortName;
            }
            else {
                return base.GetCalculationFormat(calculationId);
            }
        }

        public static CalculationCollection GetCalculations()
        {
            string format = "Work ({0})";
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, format));
            return calculations;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues? retValues = null)
        {
            Amount limit = limitEnd;
            // A null reference point leaves the upper integration limit at limitEnd.
            Amount refPoint = GetReferencePointOfPointResult(source, limitStart, limitEnd);
            if (refPoint != null)
            {
                limit = refPoint;
            }
            // Extension is the first axis and load the second, matching "load over extension".
            Amount Value = source.Integrate(
                (DataSourceDataPoint)Properties[(int)EProp.ExtensionAxis].Value,
                (DataSourceDataPoint)Properties[(int)EProp.LoadAxis].Value,
                limitStart,
                limit);
            // The retValues path stores the value even when the calculation is not selected. The
            // source path also records limitEnd as the range, even if integration stopped earlier
            // at the reference point.
            if (retValues == null)
            {
                if (Calculations[0].IsSelected)
                {
                    source.SetCalculation(this, _calculationId, Value, GetCalculationFormat(_calculationId), limitStart, limitEnd, CalculationNameParams);
                }
            }
            else
            {
                retValues[_calculationId] = new CalculationItem(Value);
            }
            return EResultError.OK;
        }
    }
} // End RALMEFEN.GeneralPurposeResults.
