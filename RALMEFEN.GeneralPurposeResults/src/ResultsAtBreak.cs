/*
 * Reports the value of one chosen channel at the break point. The channel is held in property slot
 * 0, defaults to load, and fills the {0} of the calculation name. Calculate asks the source for
 * the break reference on that channel and reads the channel at the referenced data point. It then
 * stores the value with a break event, or writes it to retValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.ResultManager;
using TypedUnits;
using StandardUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class ResultsAtBreak : ResultBase
    {
        public ResultsAtBreak()
            : base(_resultId, "Break", "Break", "Value of the chosen channel at break", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "Break" })
        {
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        #region Private Variables

        private static readonly Guid _resultId = new Guid("C62800D1-9968-4E5C-A9F1-31EDFDB4BDB9");

        private static readonly Guid _calculationId = new Guid("CA721583-ED10-413B-8CD3-1E5BF2F6846F");

        #endregion

        #region Enums

        /// <summary>
        /// Report is an alias of ResultDS, and both name slot 0.
        /// </summary>
        public enum EProp { ResultDS, Report = ResultDS }

        #endregion

        #region Public Properties

        public static Guid ResultId { get { return _resultId; } }

        public static Guid CalculationId { get { return _calculationId; } }

        public override object[] CalculationNameParams 
        {
            get 
            {
                DataSourceDataPoint dp = (DataSourceDataPoint)this.Properties[(int)EProp.ResultDS].Value;
                return new object[] { dp };
            }
        }

        #endregion

        #region Static Methods

        public static CalculationCollection GetCalculations()
        {
            string calculationName = "{0} (Break)";
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, calculationName, true, null));
            return calculations;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ignores calculationId and formats the single name with the chosen channel in place of
        /// {0}.
        /// </summary>
        public override string GetUniqueName(Guid calculationId)
        {
            return string.Format(this.Calculations[0].Name, CalculationNameParams);
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            DataSourceDataPoint dp = (DataSourceDataPoint)this.Properties[(int)EProp.ResultDS].Value;

            Amount breakRef = null;
            
            // MaximumByThreshold returns v and the break reference; only the reference is used
            // afterwards, and v just has to be non-null.
            Amount v = source.SelectCalculate(EQueryFunction.MaximumByThreshold, dp, limitStart, limitEnd, out breakRef);

            if (v == null || breakRef == null)
                return EResultError.MissingEvents;

            ResultDataPoint dataPoint = source.SelectDataPoint(breakRef);

            Amount value = null;

            // When the calculation is not selected, value stays null and is still stored or
            // returned with the break reference and no error.
            if(this.Calculations[0].IsSelected)
            {
                dataPoint.TryGetValue(dp, out value);
                if (null == value)
                    return EResultError.MissingEvents;
            }

            // Without a buffer, one event named after the first event name marks the break, and
            // the value is stored on the source; with a buffer, the value and the reference go to
            // retValues only.
            if (retValues == null)
            {
                List<ResultEvent> events = new List<ResultEvent>();
                events.Add(new ResultEvent(breakRef, EventNames.First()));
                source.SetCalculation(this, _calculationId, value, this.Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, breakRef, events);
            }
            else
            {
                retValues[_calculationId] = new CalculationItem(value, breakRef);
            }

            return EResultError.None;
        }

        #endregion
    }
}
