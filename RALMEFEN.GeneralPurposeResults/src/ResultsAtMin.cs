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
    /// Value at min load or extension
    /// </summary>
    [Serializable]
    public class ResultsAtMin : ResultBase
    {
        public ResultsAtMin()
            : base(_resultId, "Minimum", "Min", "Value at min load or extension", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "Minimum" })
        {
            Properties[(int)EProp.MinDS] = new DataPointResultProperty("Minimum Of", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        /// <summary>
        /// These ids identify this result and its calculation in stored results. Changing either
        /// one detaches values already stored.
        /// </summary>
        private static readonly Guid _resultId = new Guid("C76B9B50-1968-4623-BD0A-7ADBBC96A457");
        private static readonly Guid _calculationId = new Guid("D737F1CD-ED56-4582-B173-B7F5B3DD0DCB");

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
        /// data source
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// min data source
            /// </summary>
            MinDS,

            /// <summary>
            /// result data source
            /// </summary>
            ResultDS
        }

        /// <summary>
        /// Properties for Args in Calculation Name
        ///       each Args corresponds to each {x} in .GetCalculations name
        /// </summary>
        public override object[] CalculationNameParams
        {
            get
            {
                var minDS = (DataSourceDataPoint)Properties[(int)EProp.MinDS].Value;
                var resultDS = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;

                // The order matches "{0} (Minimum {1})": the result channel fills {0} and the
                // searched channel fills {1}.
                return new object[] { resultDS, minDS };
            }
        }

        /// <summary>
        /// at min
        /// </summary>
        public static CalculationCollection GetCalculations()
        {
            const string name = "{0} (Minimum {1})";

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
        /// calculate. minDS is absolute minimum. resultVal is value of result datasource at the time minDS is min.
        /// </summary>
        /// <param name="source">ResultData</param>
        /// <param name="limitStart">start distance</param>
        /// <param name="limitEnd">end distance</param>
        /// <param name="retValues">set values here if they are function results</param>
        /// <returns>error</returns>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd,
            CalculationValues retValues = null)
        {
            var minDS = (DataSourceDataPoint)Properties[(int)EProp.MinDS].Value;
            var resultDS = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;
            Amount scannedValueTime;

            // Min takes the signed minimum, not the smallest magnitude as the maximum case does.
            // scannedValueTime receives where it occurs.
            var minVal = source.SelectCalculate(EQueryFunction.Min, minDS, limitStart, limitEnd, out scannedValueTime);
            // With no minimum or no position there is nothing to report and no event anchor.
            if (null == minVal || null == scannedValueTime)
            {
                return EResultError.FunctionFailed;
            }

            // This default covers the case where the result channel is the searched channel: the
            // minimum itself is reported. It also stays when the calculation is not selected.
            Amount resultVal = minVal;

            if (minDS != resultDS && Calculations[0].IsSelected)
            {
                // Otherwise the result channel is read at the time of the minimum. A missing key
                // or a null value fails the calculation.
                var values = source.SelectDataPoint(scannedValueTime);

                if (!values.TryGetValue(resultDS, out resultVal))
                {
                    return EResultError.FunctionFailed;
                }

                if (null == resultVal)
                {
                    return EResultError.FunctionFailed;
                }
            }

            var id = _calculationId;

            // Without retValues the result is stored with an event at the minimum. With retValues
            // it is only handed back to the caller.
            if (null == retValues)
            {
                var events = new List<ResultEvent> { new ResultEvent(scannedValueTime, EventNames.First()) };
                source.SetCalculation(this, id, resultVal, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, scannedValueTime, events);
            }
            else
            {
                retValues[id] = new CalculationItem(resultVal, scannedValueTime, null);
            }

            return EResultError.NoError;
        }
    }
}
