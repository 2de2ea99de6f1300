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
    /// Values at first cycle
    /// </summary>
    [Serializable]
    public class ResultsAtFirstCycle : ResultBase
    {
        public ResultsAtFirstCycle()
            : base(_resultId, "First Cycle", "Cycle 1", "Values at first cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "First Cycle" })
        {
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        /// <summary>
        /// These two ids are the fixed identities of this result and its calculation. Stored
        /// results are looked up by them, so changing either one detaches values already stored.
        /// </summary>
        private static readonly Guid _resultId = new Guid("F48808F7-96B6-4BB3-9B84-1E35A05F3B34");
        private static readonly Guid _calculationId = new Guid("296CFE8F-FD50-4E04-991C-0905B4FC3D26");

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
        /// data point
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
            // The single argument fills {0} in "First Cycle ({0})", so the array order must match
            // the placeholders in the name.
            get { return new object[] { (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value }; }
        }

        /// <summary>
        /// at first cycle
        /// </summary>
        public static CalculationCollection GetCalculations()
        {
            const string name = "First Cycle ({0})";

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

            // AtStart returns the channel value at the start of the limits and puts the position
            // where it was taken in scannedValue.
            var resultValue = source.SelectCalculate(EQueryFunction.AtStart, loadDS, limitStart, limitEnd, out scannedValue);

            // Both outputs are needed: the value is reported and the scanned position anchors the
            // event, so if either is missing nothing is stored or returned.
            if (null == resultValue || null == scannedValue)
            {
                return EResultError.FunctionFailed;
            }

            var id = _calculationId;

            // Without retValues the result is stored with one event at the scanned position. With
            // retValues it is only handed back to the calling calculation and nothing is stored.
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
