/*
 * Computes an offset-yield result: it finds the time at which the secant slope, measured from a
 * point offset along the extension axis, meets the modulus reported by a dependency result. It
 * then reports the chosen result channel at that time. Calculate reads the offset, the result
 * channel and the dependency's load and extension sources. It turns the offset percent of
 * crosshead strain into an offset extension, has the dependency compute its modulus into a local
 * CalculationValues, and passes all of these to FindOffsetYield. The found value is either stored
 * on the source through SetCalculation or written into the caller's retValues.
 */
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
    /// Offset yield results
    /// </summary>
    [Serializable]
    public class ResultsAtOffsetYield : ResultBase
    {
        public ResultsAtOffsetYield()
            : base(_resultId, "Offset Yield", "Offset Yield", "Offset yield results", new CategoryList { "Yield" }, new ResultIdCollection { ModulusSlope.ResultId }, GetCalculations(), null, true, false, new[] { "Offset Yield" })
        {
            // Calculate reads this value with Convert.ToSingle and uses it as the percent-strain
            // level whose intercept gives the offset extension.
            Properties[(int)EProp.Offset] = new FloatResultProperty("Offset", 0.2f, 0.0f, 100.0f, true);
            Properties[(int)EProp.Result] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
            // Calculate reads the dependency's Properties[0] as a ModulusConfig. This property
            // links to that same configuration slot of the ModulusSlope result named as the
            // dependency in the base call.
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<ModulusConfig>(this, "Configuration", (int)ModulusSlope.EProp.Configuration, true);
        }

        static CalculationCollection GetCalculations()
        {
            CalculationCollection calcs = new CalculationCollection();
            // Only one calculation exists. Its {0} is filled from CalculationNameParams with the
            // result channel.
            calcs.Add(new Calculation(CalculationId, "{0} (Offset Yield)", true));
            return calcs;
        }

        /// <summary>
        /// result id/
        /// </summary>
        public static Guid ResultId
        {
            get { return _resultId;}
        }

        /// <summary>
        /// calculation id
        /// </summary>
        public static Guid CalculationId
        {
            get { return _calculationId; }
        }

        private static readonly Guid _resultId = new Guid("D5B696A8-392C-45FF-AE78-943D408CE05F");
        private static readonly Guid _calculationId = new Guid("E768117E-FF92-414B-998E-7DE084D1D0DB");

        /// <summary>
        /// Offset yield result field type
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// offset
            /// </summary>
            Offset,

            /// <summary>
            /// result
            /// </summary>
            Result,

            /// <summary>
            /// configuration
            /// </summary>
            Configuration
        }

        /// <summary>
        /// Properties for Args in Calculation Name
        ///       each Args corresponds to each {x} in .GetCalculations name
        /// </summary>
        public override object[] CalculationNameParams
        {
            // Holds one element, matching the single {0} placeholder in the calculation name.
            get { return new object[] { (DataSourceDataPoint)Properties[(int)EProp.Result].Value }; }
        }

        /// <summary>
        /// get unique calculation name.
        /// </summary>
        /// <param name="calculationId">calculation id</param>
        /// <returns>calculation name filled with its parameters.</returns>
        public override string GetUniqueName(Guid calculationId)
        {
            // calculationId is not used; the name of the one calculation is formatted.
            return string.Format(Calculations[0].Name, CalculationNameParams);
        }

        /// <summary>
        /// Offset Yield calculator.
        /// </summary>
        /// <param name="source">ResultData</param>
        /// <param name="limitStart">start limit</param>
        /// <param name="limitEnd">end limit</param>
        /// <param name="retValues">set values here if they are function results</param>
        /// <returns>error</returns>
        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            // The result stays FunctionFailed unless a value is produced or the calculation is not
            // selected.
            EResultError retCode = EResultError.FunctionFailed;
            float offset = Convert.ToSingle(Properties[(int)EProp.Offset].Value);
            DataSourceDataPoint result = (DataSourceDataPoint)Properties[(int)EProp.Result].Value;
            DataSourceDataPoint stress = ResultDataPointHelper.CrossheadDataPoint;
            DataSourceDataPoint strain = ResultDataPointHelper.LoadDataPoint;

            // Dependency must be the modulus result. If it is null the method throws instead of
            // returning a code, so the defaults set just above never reach the search.
            IResult resultModulus = Dependency;

            if (resultModulus != null)
            {
                // This requires Properties[0] of the dependency to hold a ModulusConfig. The
                // variable stress holds the extension source and strain holds the load source.
                stress = (resultModulus.Properties[0].Value as ModulusConfig).ExtensionDataSource;
                strain = (resultModulus.Properties[0].Value as ModulusConfig).LoadDataSource;
            }
            else
            {
                throw new ResultCalculationException(EResultError.BadOrMissingResults);
            }

            // time at offset % strain
            Amount offsetIntercept = source.SelectIntercept(new Amount(offset), ResultDataPointHelper.CrossheadPercentageStrainDataPoint, limitStart, limitEnd, false);

            if (offsetIntercept == null)
            {
                return EResultError.FunctionFailed;
            }

            // The extension at the offset-strain time becomes the x origin for the secant slopes
            // in FindOffsetYield.
            Amount offsetExtn = source.SelectDataPoint(offsetIntercept)[stress];

            if (offsetExtn == null)
            {
                return EResultError.FunctionFailed;
            }

            _logger.Trace($"Extension offset at {offset}% strain = {offsetExtn}");

            // When the calculation is deselected, it returns NoError without searching. The offset
            // lookups above still run and can fail first.
            if (Calculations.Find(x => x.Id == _calculationId).IsSelected)
            {
                // get the modulus and use it to find the offset yield
                CalculationValues values = new CalculationValues();
                Amount modulus = null;

                // Passing a local CalculationValues makes the dependency return its modulus here
                // instead of storing it on the source.
                if (resultModulus.Calculate(source, limitStart, limitEnd, values) == EResultError.NoError)
                {
                    modulus = values[resultModulus.Calculations[0].Id].Value;
                }

                if (modulus == null)
                {
                    return EResultError.BadOrMissingResults;
                }

                _logger.Trace("Offset Yield - modulus slope = " + modulus);
                // The load source (strain) is passed as loadAxis and the extension source (stress)
                // as extnAxis.
                Amount offsetTime = FindOffsetYield(source, strain, stress, modulus, offsetExtn, limitStart, limitEnd);

                if (offsetTime != null)
                {
                    // If the result channel has no value at the found time, retCode stays
                    // FunctionFailed.
                    Amount resultValue = source.SelectDataPoint(offsetTime)[result];

                    if (resultValue != null)
                    {
                        List<ResultEvent> events = new List<ResultEvent>();
                        events.Add(new ResultEvent(offsetTime, EventNames.First()));

                        if (retValues != null)
                        {
                            Guid id = _calculationId;
                            retValues[id] = new CalculationItem(resultValue, offsetTime, null);
                        }
                        else
                        {
                            Guid id = _calculationId;
                            source.SetCalculation(this, id, resultValue, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, offsetTime, events);
                        }
                        
                        retCode = EResultError.NoError;
                    }
                }
            }
            else
            {
                retCode = EResultError.NoError;
            }

            return retCode;
        }

        /// <summary>
        /// Finds the offset yield
        /// </summary>
        /// <param name="source">source</param>
        /// <param name="loadAxis">load data source</param>
        /// <param name="extnAxis">extension data source</param>
        /// <param name="slope">modulus</param>
        /// <param name="offset">offset extension</param>
        /// <param name="limitStart">limit start, distance or time</param>
        /// <param name="limitEnd">limit end, distance or time</param>
        /// <returns>time at offset yield</returns>
        private Amount FindOffsetYield(IResultData source, DataSourceDataPoint loadAxis, DataSourceDataPoint extnAxis, Amount slope, Amount offset, Amount limitStart, Amount limitEnd)
        {
            Amount retTime = null;

            ChooseDataPoints selectDataPoints = new ChooseDataPoints();
            selectDataPoints.SetSelected(loadAxis);
            selectDataPoints.SetSelected(extnAxis);

            // The search starts where the extension first reaches the offset extension, so only
            // rows from there to limitEnd are read.
            Amount startTime = source.SelectIntercept(offset, extnAxis, limitStart, limitEnd, false);

            if (startTime == null)
            {
                return null;
            }

            LargeDataTable dataTable = source.GetDataPoints(selectDataPoints, startTime, limitEnd);
            Amount lastValue = null;
            Amount lastTime = null;

            // Rows are walked from the last toward the first, so the crossing found is the latest
            // one in time. lastValue therefore comes from the row after the current one.
            for (int i = dataTable.Data.Rows.Count - 1; i >= 0; i--)
            {
                Amount yAmt = new Amount(Convert.ToDouble(dataTable.Data.Rows[i][loadAxis.FieldName]), BaseUnits.GetBaseUnit(EQuantity.Load));
                // xAmt is the extension beyond the offset, so yAmt / xAmt is the slope of the line
                // from (offset, 0) to this point. For example, with offset 0.5, extension 2.5 and
                // load 400, xAmt is 2.0 and the slope is 200.
                Amount xAmt = new Amount(Convert.ToDouble(dataTable.Data.Rows[i][extnAxis.FieldName]), BaseUnits.GetBaseUnit(EQuantity.Extension)) - offset;

                // make sure we don't divide by 0
                if (xAmt.Value != 0.0)
                {
                    Amount modulus = yAmt / xAmt;
                    Amount time = new Amount(Convert.ToDouble(dataTable.Data.Rows[i]["Time"]), BaseUnits.GetBaseUnit(EQuantity.Time));

                    // An exact equality of slopes is rare in sampled data; the bracketing test
                    // below handles the usual case.
                    if (modulus == slope)
                    {
                        retTime = time;
                        _logger.Trace("FindOffsetYield - exact match = " + retTime);
                        break;
                    }
                    else if (lastValue != null || lastTime != null)
                    {
                        // see if last value was above, and this one is below, or last value below, and this one is above
                        if (((lastValue < slope) && (modulus > slope)) || ((lastValue > slope) && (modulus < slope)))
                        {
                            // Of the two rows on either side of the slope, the closer one is
                            // taken. For example, with slope 200, a previous ratio of 205 and a
                            // current ratio of 190, 5 < 10, so lastTime is returned.
                            bool lastIsClosest = Math.Abs(lastValue.Value - slope.Value) < Math.Abs(modulus.Value - slope.Value);
                            retTime = lastIsClosest ? lastTime : time;
                            Amount approxSlope = lastIsClosest ? lastValue : modulus;
                            _logger.Trace($"FindOffsetYield - approximate match = {approxSlope}, at {retTime}");
                            break;
                        }
                    }

                    // lastValue and lastTime are always set together, so either one being non-null
                    // means a previous row exists.
                    lastValue = modulus;
                    lastTime = time;
                }
            }

            // The table is disposed both after a break and after a full pass. retTime stays null
            // when no row crosses the slope.
            dataTable.Dispose();

            return retTime;
        }
    }
}
