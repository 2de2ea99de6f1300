using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Values at last cycle
    /// </summary>
    [Serializable]
    public class ResultsAtLastCycle : ResultBase
    {
        public ResultsAtLastCycle()
            : base(_resultId, "Last Cycle", "Cycle N", "Values at last cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "Last Cycle" })
        {
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        /// <summary>
        /// These ids identify this result and its calculation in stored results. Changing either
        /// one detaches values already stored.
        /// </summary>
        private static readonly Guid _resultId = new Guid("675412D0-E90F-479B-B57A-688A9D1A5263");
        private static readonly Guid _calculationId = new Guid("8DA021B5-5AE9-4BC3-BB11-F361058E3341");

        /// <summary>
        /// result Id
        /// </summary>
        public static Guid ResultId
        {
            get { return _resultId; }
        }

        /// <summary>
        /// calculation Id
        /// </summary>
        public static Guid CalculationId
        {
            get { return _calculationId; }
        }

        /// <summary>
        /// property
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// result data point
            /// </summary>
            ResultDS
        }

        /// <summary>
        /// Properties for Args in Calculation Name
        ///       each Args corresponds to each {x} in .GetCalculations name
        /// </summary>
        public override object[] CalculationNameParams
        {
            // The single argument fills {0} in "Last Cycle ({0})", so the array order must match
            // the placeholders in the name.
            get { return new object[] { (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value }; }
        }

        /// <summary>
        /// at last cycle
        /// </summary>
        public static CalculationCollection GetCalculations()
        {
            const string name = "Last Cycle ({0})";

            return new CalculationCollection
            {
                new Calculation(CalculationId, name, true)
            };
        }

        /// <summary>
        /// get unique calculation name.
        /// </summary>
        /// <param name="calculationId">calculation id</param>
        /// <returns>calculation name filled with its parameters.</returns>
        public override string GetUniqueName(Guid calculationId)
        {
            return string.Format(Calculations[0].Name, CalculationNameParams);
        }

        /// <summary>
        /// calculate.
        /// </summary>
        /// <param name="source">ResultData</param>
        /// <param name="limitStart">start distance</param>
        /// <param name="limitEnd">end distance</param>
        /// <param name="retValues">set values here if they are function results</param>
        /// <returns>error</returns>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd,
            CalculationValues retValues = null)
        {
            // The index comes from EProp, so reordering the enum changes which property is read
            // here.
            var loadDS = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;
            Amount scannedValue;
            // AtEnd returns the channel value at the end of the limits and puts the position where
            // it was taken in scannedValue.
            var resultValue = source.SelectCalculate(EQueryFunction.AtEnd, loadDS, limitStart, limitEnd, out scannedValue);

            // Both outputs are needed: the value is reported and the scanned position anchors the
            // event.
            if (null == resultValue || null == scannedValue)
            {
                return EResultError.FunctionFailed;
            }

            var id = _calculationId;

            // Without retValues the result is stored with one event at the scanned position. With
            // retValues it is only handed back to the caller and nothing is stored.
            if (null == retValues)
            {
                var events = new List<ResultEvent> { new ResultEvent(scannedValue, EventNames.First()) };
                source.SetCalculation(this, id, resultValue, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, scannedValue, events);
            }
            else
            {
                retValues[id] = new CalculationItem(resultValue, scannedValue, null);
            }

            return EResultError.NoError;
        }
    }
}
