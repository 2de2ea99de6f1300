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
    /// lower yield results
    /// </summary>
    [Serializable]
    public class ResultsAtLowerYield : ResultBase
    {
        public ResultsAtLowerYield()
            : base(_resultId, "Lower Yield", "Lower Yield", "Value of the chosen channel at the lower yield point", new CategoryList { "Yield" }, new ResultIdCollection { YieldDefinition.ResultId }, GetCalculations(), null, true, false, new[] { "Lower Yield" })
        {
            Properties[(int)EProp.YieldResult] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        /// <summary>
        /// These ids identify this result and its calculation in stored results. Changing either
        /// one detaches values already stored.
        /// </summary>
        private static readonly Guid _resultId = new Guid("2A92CFA5-63F0-4018-B8C0-3F53AD7A051F");
        private static readonly Guid _calculationId = new Guid("7B7CB06A-E88D-460B-AFFB-DFA935009D48");

        /// <summary>
        /// result id
        /// </summary>
        public static Guid ResultId
        {
            get { return _resultId; }
        }

        /// <summary>
        /// calculation id
        /// </summary>
        public static Guid CalculationId
        {
            get { return _calculationId; }
        }

        /// <summary>
        /// Lower yield result field type
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// yield result
            /// </summary>
            YieldResult,

            /// <summary>
            /// configuration
            /// </summary>
            Configuration,
            Report = YieldResult
        }

        /// <summary>
        /// Properties for Args in Calculation Name
        ///       each Args corresponds to each {x} in .GetCalculations name
        /// </summary>
        public override object[] CalculationNameParams
        {
            // Fills {0} in "{0} (Lower Yield)". Only the YieldResult property is shown in the
            // name.
            get { return new object[] { (DataSourceDataPoint)Properties[(int)EProp.YieldResult].Value }; }
        }

        /// <summary>
        /// at lower yield
        /// </summary>
        public static CalculationCollection GetCalculations()
        {
            const string name = "{0} (Lower Yield)";

            var calcs = new CalculationCollection
            {
                new Calculation(CalculationId, name, true)
            };

            return calcs;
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
        /// Find lower yield that takes form as
        /// 1) point that after upper yield equals load value - x% of the load value and next point does not reach that threshold.
        /// 2) point that after upper yield equals minimum load value and next point does not more than that minimum value
        /// </summary>
        /// <param name="data">result data</param>
        /// <param name="upperYieldTime">upper yield time</param>
        /// <param name="loadDS">load datapoint</param>
        /// <param name="rise">threshold of load gain for yield detection (percent drop on the curve)</param>
        /// <param name="limitEnd">time or crosshead at which curve is stopped processing</param>
        /// <returns>time at which lower yield occurs</returns>
        public static Amount FindLowerYield(IResultData data, Amount upperYieldTime, DataSourceDataPoint loadDS,
            float rise, Amount limitEnd)
        {
            // This stays null until a row falls below the running minimum, so a rise that comes
            // before any lower point returns null.
            Amount retValue = null;

            var upperYield = upperYieldTime;
            if (null == upperYield)
            {
                _logger.Trace("FindLowerYield: Upper yield time not supplied");
                return null;
            }

            var selectDataPoints = new ChooseDataPoints();
            selectDataPoints.SetSelected(loadDS);

            var upperDataPoints = data.SelectDataPoint(upperYield);
            // The search starts from the load at the upper-yield time, converted to the base load
            // unit so that it compares with the raw table values.
            var lowDouble = upperDataPoints[loadDS].ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.Load)).Value;

            // Only rows from the upper yield up to limitEnd are scanned.
            var dataTable = data.GetDataPoints(selectDataPoints, upperYield, limitEnd);
            for (int i = 0; i < dataTable.Data.Rows.Count; i++)
            {
                // The threshold is recomputed from the current minimum on every row. For example,
                // a minimum of 1000 with a rise of 2 gives 1020, and a row reaching 1020 ends the
                // search.
                double DT = Math.Abs(lowDouble) * (1f + (rise / 100f));
                var newDouble = Convert.ToDouble(dataTable.Data.Rows[i][loadDS.FieldName]);
                // Magnitudes are compared, so negative (compressive) loads are handled the same
                // way as positive ones. A lower row moves the minimum and records that row's time.
                if (Math.Abs(lowDouble) > Math.Abs(newDouble))
                {
                    lowDouble = newDouble;
                    retValue = new Amount(Convert.ToDouble(dataTable.Data.Rows[i]["Time"]), BaseUnits.GetBaseUnit(EQuantity.Time));
                }
                else if (Math.Abs(newDouble) >= DT)
                {
                    // A row at or above the threshold ends the search with the time of the lowest
                    // point seen so far. Rows between the minimum and the threshold change
                    // nothing.
                    _logger.Trace("FindLowerYield: Lower yield time == " + retValue);
                    dataTable.Dispose();
                    return retValue;
                }
            }

            dataTable.Dispose();
            // If the end of the data is reached without a rise past the threshold, no lower yield
            // is reported, even if a minimum was recorded.
            _logger.Trace("FindLowerYield: Lower yield not found");
            return null;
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
            // When this calculation is not selected, it succeeds without computing or storing
            // anything.
            if (!Calculations[0].IsSelected)
            {
                return EResultError.NoError;
            }

            // The lower yield depends on the upper-yield configuration from the dependency.
            // Without it the result cannot be derived.
            if (null == Dependency)
            {
                return EResultError.BadOrMissingResults;
            }

            // The dependency's first property must be a YieldConfig. Its load source drives both
            // searches, while loadDS only chooses the value that is reported.
            var config = Dependency.Properties[0].Value as YieldConfig;
            var loadDS = (DataSourceDataPoint)Properties[(int)EProp.YieldResult].Value;

            // should have already made sure results upper yield passed, so FindUpperYield should not return null
            var upperYieldTime = ResultsAtUpperYield.FindUpperYield(source, config.Threshold, config.LoadDataSource, config.PercentDrop, limitStart, limitEnd);
            // The lower-yield search needs the upper-yield time as its starting point, so a null
            // time fails the whole calculation.
            if (upperYieldTime != null)
            {
                var yieldTime = ResultsAtLowerYield.FindLowerYield(source, upperYieldTime, config.LoadDataSource, config.PercentRise, limitEnd);
                if (yieldTime != null)
                {
                    var loads = source.SelectDataPoint(yieldTime);
                    // The reported value is loadDS read at the lower-yield time. If that channel
                    // is absent at that time, the calculation fails.
                    if (loads != null && loads.ContainsKey(loadDS))
                    {
                        var load = loads[loadDS];
                        var events = new List<ResultEvent> { new ResultEvent(yieldTime, EventNames.First()) };

                        // With retValues the value is only handed back to the caller. Otherwise it
                        // is stored with one event at the yield time.
                        if (null != retValues)
                        {
                            var id = _calculationId;
                            retValues[id] = new CalculationItem(load, yieldTime, null);
                        }
                        else
                        {
                            var id = _calculationId;
                            source.SetCalculation(this, id, load, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, yieldTime, events);
                        }
                        return EResultError.NoError;
                    }
                }
            }

            return EResultError.FunctionFailed;
        }
    }
}
