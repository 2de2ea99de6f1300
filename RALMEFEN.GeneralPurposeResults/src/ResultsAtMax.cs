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
    /// Value at max load or extension
    /// </summary>
    [Serializable]
    public class ResultsAtMax : ResultBase
    {
        public ResultsAtMax()
            : base(_resultId, "Maximum", "Max", "Value at max load or extension", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, true, false, new[] { "Maximum" })
        {
            Properties[(int)EProp.MaxDS] = new DataPointResultProperty("Maximum Of", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.ResultDS] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        /// <summary>
        /// These ids identify this result and its calculation in stored results. Changing either
        /// one detaches values already stored.
        /// </summary>
        private static readonly Guid _resultId = new Guid("E1A2FC03-DEF5-4805-BDB0-5BE47876517B");
        private static readonly Guid _calculationId = new Guid("BA83D083-0852-44F5-9CF9-49D86DEEC76A");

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
            /// max data source
            /// </summary>
            MaxDS,

            /// <summary>
            /// resut data source
            /// </summary>
            ResultDS,
            Max = MaxDS,
            Report = ResultDS
        }

        /// <summary>
        /// Properties for Args in Calculation Name
        ///       each Args corresponds to each {x} in .GetCalculations name
        /// </summary>
        public override object[] CalculationNameParams
        {
            get
            {
                var maxDS = (DataSourceDataPoint)Properties[(int)EProp.MaxDS].Value;
                var resultDS = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;

                // The order matches "{0} (Maximum {1})": the result channel fills {0} and the
                // searched channel fills {1}.
                return new object[] { resultDS, maxDS };
            }
        }

        /// <summary>
        /// at max
        /// </summary>
        public static CalculationCollection GetCalculations()
        {
            const string name = "{0} (Maximum {1})";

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
        /// calculate. maxDS is absolute maximum. resultVal is value of result datasource at the time maxDS is max.
        /// </summary>
        /// <param name="source">ResultData</param>
        /// <param name="limitStart">start distance</param>
        /// <param name="limitEnd">end distance</param>
        /// <param name="retValues">set values here if they are function results</param>
        /// <returns>error</returns>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd,
            CalculationValues retValues = null)
        {
            var maxDS = (DataSourceDataPoint)Properties[(int)EProp.MaxDS].Value;
            var resultDS = (DataSourceDataPoint)Properties[(int)EProp.ResultDS].Value;
            Amount scannedValueTime;
            // AbsMax finds the largest magnitude of maxDS within the limits, and scannedValueTime
            // receives where it occurs.
            var maxVal = source.SelectCalculate(EQueryFunction.AbsMax, maxDS, limitStart, limitEnd, out scannedValueTime);

            // With no maximum or no position there is nothing to report and no event anchor.
            if (null == maxVal || null == scannedValueTime)
            {
                return EResultError.FunctionFailed;
            }

            // This default covers the case where the result channel is the searched channel: the
            // maximum itself is reported. It also stays when the calculation is not selected.
            Amount resultVal = maxVal;

            if (maxDS != resultDS && Calculations[0].IsSelected)
            {
                // Otherwise the result channel is read at the time of the maximum. A missing key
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

            // Without retValues the result is stored with an event at the maximum. With retValues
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
