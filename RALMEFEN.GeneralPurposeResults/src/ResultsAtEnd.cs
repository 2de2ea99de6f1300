/*
 * Reports the value of one chosen channel at the end of the test, within the given limits. The
 * channel sits in property slot 0, defaults to load, and fills {0} in the calculation name.
 * Calculate asks the source for the value at the end together with its reference. It then stores
 * both with an end event, or writes them to retValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.ResultManager;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class ResultsAtEnd : ResultBase
    {
        public ResultsAtEnd()
            : base(_resultId, "End", "End", "Value of the chosen channel at the end of the test", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "End" })
        {
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        #region Private Variables

        private static readonly Guid _resultId = new Guid("C335EAE1-5F4B-4B59-AC87-9A857D26A8CA");

        private static readonly Guid _calculationId = new Guid("4CA15C18-09BC-4908-8BA1-265335F6E914");

        #endregion

        #region Enums

        public enum EProp
        {
            ResultDS
        }

        #endregion

        #region Public Properties

        public static Guid ResultId { get { return _resultId; } }

        public static Guid CalculationId { get { return _calculationId; } }

        /// <summary>
        /// Returns a new one-element array with the chosen channel, used to fill {0} in names.
        /// </summary>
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
            string calculationName = "{0} (End)";
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, calculationName, true, null));
            return calculations;
        }

        #endregion

        #region Public Methods

        public override string GetUniqueName(Guid calculationId)
        {
            return string.Format(this.Calculations[0].Name, CalculationNameParams);
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            DataSourceDataPoint dp = (DataSourceDataPoint)this.Properties[(int)EProp.ResultDS].Value;

            Amount endRef = null;

            // ValueAtEnd gives the value directly, unlike the break result, which rereads it from
            // the data point; both the value and the reference must be non-null.
            Amount v = source.SelectCalculate(EQueryFunction.ValueAtEnd, dp, limitStart, limitEnd, out endRef);

            if (null == v || null == endRef)
                return EResultError.MissingEvents;

            // No check is made here of whether the calculation is selected, so a value that is
            // found is always stored or returned.
            Amount value = v;
            Guid id = _calculationId;
            
            
              // Without a buffer, the value is stored on the source with one event at the end
              // reference; otherwise only retValues receives it.
              if (retValues == null)
              {
                  List<ResultEvent> events = new List<ResultEvent>();
                  events.Add(new ResultEvent(endRef, EventNames.First()));
                  source.SetCalculation(this, id, value, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, endRef, events);
              }
              else 
              {
                  retValues[id] = new CalculationItem(value, endRef);
              }

            return EResultError.None;
        }
        #endregion
    }
}
