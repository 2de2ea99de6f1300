using NLog;
using StandardUnits;
using RALMEFEN.ResultManager;
using System;
using System.Collections.Generic;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Modulus calculations
    /// </summary>
    public class Modulus
    {
        #region Calculation methods

        /// <summary>
        /// Method for identifying the the two time points 
        /// </summary>
        /// <param name="source">Test data to search</param>
        /// <param name="limitStart">Time point marking the beginning of the test</param>
        /// <param name="limitEnd">Time point marking the end of the test</param>
        /// <param name="loadDS">Data points used to evaluate slope</param>
        /// <param name="extnDS">Data points used to evaluate change in extension data</param>
        /// <param name="useThreshold">Switch to use threshold when calculating.</param>
        /// <param name="threshold">Values</param>
        /// <param name="steepestTime1">Time point at one end of the greatest slope  (output)</param>
        /// <param name="steepestTime2">Time point at the other end of the greatest slope (output)</param>
        /// <returns> True if the calculation was successful, False otherwise.</returns>
        static bool GetSteepestSlopeTimes(IResultData source,
            Amount limitStart, Amount limitEnd,
            DataSourceDataPoint loadDS, DataSourceDataPoint extnDS,
            bool useThreshold, Amount threshold,
            out Amount steepestTime1, out Amount steepestTime2)
        {
            // Variables used in calculation
            Amount threshLower = null, threshUpper = null, testStart = source.TestStart,
                lowerLoadTime = null, upperLoadTime = null, stepSize = null, extensionDelta = null,
                steepestSlope = null, loadTime1 = null, value1 = null, loadValue2 = null,
                loadTime2 = null, value2 = null, slope = null;

            // count also numbers the load steps, from 1 to 19, with the last step handled after
            // the loop.
            int count = 0;

            // Both outputs stay null unless some step beats the average slope, and the final
            // return relies on that.
            steepestTime1 = null;
            steepestTime2 = null;

            // Find the 'load' range in the data, noting the test time at those points
            threshUpper = source.SelectCalculate(EQueryFunction.Maximum, loadDS, limitStart, limitEnd, out upperLoadTime);
            // The times of the load extremes bound the scan; if the maximum comes before the
            // minimum, the scan direction is reversed.
            threshLower = source.SelectCalculate(EQueryFunction.Minimum, loadDS, limitStart, limitEnd, out lowerLoadTime);

            // If threshold is used, check that the value is valid and set load range accordingly
            if (useThreshold)
            {
                // Check the threshold given and determine if it intercepts the dataset.  Most loading
                // curves will intercept anywhere along their length, but it's possible the threshold
                // is too high for a curve that has a hook at the end, for example
                Amount thresholdTime = source.SelectIntercept(threshold, loadDS, limitStart, limitEnd, true);

                // When a threshold is set, the scan starts where the load first crosses it instead
                // of at the minimum load.
                if (thresholdTime != null)
                {
                    lowerLoadTime = thresholdTime;

                    // If the threshold intercept happens before the end of the extension data (a requirement)
                    // then we can include this threshold
                    if (lowerLoadTime < source.TestEnd)
                    {
                        threshLower = threshold;
                    }
                    else
                    {
                        _logger.Trace("GetSteepestSlopeTimes. Intercept with AutomaticThreshold (" + threshold + ") "
                            + "happens at a time after the end of the extension axis readings");
                        return (false);
                    }
                }
                // No intercept
                else
                {
                    // A threshold the load never reaches makes the whole greatest-slope
                    // calculation fail.
                    _logger.Trace("GetSteepestSlopeTimes. AutomaticThreshold (" + threshold + ") set such that no "
                        + "intercept exists for it after " + testStart + ". Going to errorhandle");
                    return (false);
                }
            }

            // Error checking
            if (threshLower >= threshUpper)
            {
                _logger.Trace("GetSteepestSlopeTimes. UpperLimit isn't larger than LowerLimit, aborting" +
                    " calculation of steepest slope times");
                return (false);
            }

            // Initialize calculation paramters
            extensionDelta = source.SelectDataPoint(upperLoadTime)[extnDS]
                                - source.SelectDataPoint(lowerLoadTime)[extnDS];
            // This compares against exactly 0 mm, so a nearly zero delta still passes and produces
            // a very large baseline slope.
            if (extensionDelta == new Amount(0, LengthUnits.MilliMeter))
            {
                _logger.Trace("GetSteepestSlopeTimes. Zero extension difference at times: " +
                    lowerLoadTime + ", " + upperLoadTime + ". Aborting steepest slope detection" +
                    " to avoid 'divide by zero' problems");
                return (false);
            }

            // The load range is split into 20 equal steps, for example 0 to 1000 N gives steps of
            // 50 N.
            stepSize = (threshUpper - threshLower) / 20;
            // The baseline is the average slope over the whole range divided by 20, so only a step
            // steeper than this per-step figure is ever selected.
            steepestSlope = stepSize / extensionDelta;

            loadTime1 = lowerLoadTime;
            value1 = source.SelectDataPoint(loadTime1)[extnDS];

            // Loop through dataset finding extenstion data at load steps
            for (count = 1; count < 20; count++)
            {
                // This is the load at the end of step count, for example 50·count N above
                // threshLower.
                loadValue2 = threshLower + stepSize * count;

                // Each intercept search starts at lowerLoadTime, not at the previous step's time,
                // so the first crossing is found again even if it lies earlier.
                loadTime2 = source.SelectIntercept(loadValue2, loadDS, lowerLoadTime, limitEnd, false);

                // Got intercept with loadvalue2
                if (loadTime2 != null)
                {
                    // Value corresponding to loadTime2
                    value2 = source.SelectDataPoint(loadTime2)[extnDS];
                }
                else
                {
                    // One missing intercept aborts the whole search.
                    _logger.Trace("GetSteepestSlopeTimes. Failure to find intercept with " +
                        loadValue2 + " after " + lowerLoadTime + " (Iteration:" + count + " of " +
                        20 + ")");
                    // If load value is at the end of the data set, we cannot intercept, so return
                    return (false);
                }

                // Begin calculation of slope, but first avoid the divide by zero problem
                if (value2 != value1)
                {
                    slope = stepSize / (value2 - value1);
                }
                else
                {
                    // The step is skipped, but loadTime1 and value1 are not advanced, so the next
                    // step measures across two load steps.
                    _logger.Trace("GetSteepestSlopeTimes. Aborting to avoid divide by zero problem");
                    continue;
                }

                // If this slope is steeper than the last one, store it
                if (slope > steepestSlope)
                {
                    steepestSlope = slope;
                    steepestTime1 = loadTime1;
                    steepestTime2 = loadTime2;
                }

                // Store this iteration's load point for use in the next iteration
                loadTime1 = loadTime2;
                value1 = value2;
            }

            // Determine intercept of data set with last loadValue
            loadValue2 = threshUpper;
            // The final step uses the time of the maximum load itself and not an intercept, so it
            // ends exactly at the peak.
            loadTime2 = upperLoadTime;
            value2 = source.SelectDataPoint(loadTime2)[extnDS];

            // Again, avoid the divide by zero problem
            if (value2 != value1)
            {
                slope = stepSize / (value2 - value1);
            }
            else
            {
                _logger.Trace("GetSteepestSlopeTimes. Aborting to avoid divide by zero problem");
                // Unlike inside the loop, an equal extension on the final step fails the whole
                // search.
                return (false);
            }

            // If this slope is steeper than the last one, store it
            if (slope > steepestSlope)
            {
                steepestSlope = slope;
                steepestTime1 = loadTime1;
                steepestTime2 = loadTime2;
            }
            // False when no step was steeper than the baseline, even though every step succeeded.
            return (steepestTime1 != null && steepestTime2 != null);
        }

        /// <summary>
        /// Calculates Modulus value
        /// </summary>
        /// <param name="source">data source</param>
        /// <param name="cfg">configuration file</param>
        /// <param name="calculateModulusOfE">whether to calculate youngs modulous or regular modulus</param>
        /// <param name="t1">start time</param>
        /// <param name="t2">end time</param>
        /// <param name="slope">slope value</param>
        /// <param name="modulus">modulus value</param>
        static void DoCalculate(IResultData source, ModulusConfig cfg, bool calculateModulusOfE,
            Amount t1, Amount t2, out Amount slope, out Amount modulus)
        {
            ITestParameterValues<ResultManager.Force.ETestParameter> constraintValues =
                source.TestConstraintData as ITestParameterValues<ResultManager.Force.ETestParameter>;

            // Only force test constraints carry the parameters needed here; any other kind is
            // reported as a configuration error.
            if (null == constraintValues)
            {
                throw new ResultCalculationException(EResultError.InvalidConfiguration);
            }

            // A null t1 (secant) means the slope is taken from the origin: both stress and strain
            // at the low end are 0.
            ResultDataPoint dataLow = (t1 != null) ? source.SelectDataPoint(t1) : null;
            ResultDataPoint dataHigh = source.SelectDataPoint(t2);

            // The raw values are rewrapped in the channel's own unit, so the slope unit follows
            // the configured channels.
            Amount Stress1 = new Amount(dataLow != null ? dataLow[cfg.LoadDataSource].Value
                : 0, ResultDataPoint.GetUnitOf(cfg.LoadDataSource));
            Amount Strain1 = new Amount(dataLow != null ? dataLow[cfg.ExtensionDataSource].Value
                : 0, ResultDataPoint.GetUnitOf(cfg.ExtensionDataSource));
            Amount Stress2 = new Amount(dataHigh[cfg.LoadDataSource].Value,
                ResultDataPoint.GetUnitOf(cfg.LoadDataSource));
            Amount Strain2 = new Amount(dataHigh[cfg.ExtensionDataSource].Value,
                ResultDataPoint.GetUnitOf(cfg.ExtensionDataSource));

            // Compute the (reportable) modulus/stiffness slope.
            slope = (Stress2 - Stress1) / (Strain2 - Strain1);
            // For example, (500 N − 100 N) / (2 mm − 0.4 mm) = 250 N/mm before conversion to the
            // base stiffness unit.
            slope = slope.ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.Stiffness));

            // The modulus path needs stress and strain channels, so it checks for Area and for the
            // gage length that applies.
            if (calculateModulusOfE)
            {
                // Make sure the Area parameter is not null
                if (null == constraintValues.GetValue(ResultManager.Force.ETestParameter.Area))
                {
                    throw new TestConstraintException(ResultManager.Force.ETestParameter.Area);
                }

                // A primary extension source means crosshead strain, which needs Length; otherwise
                // extensometer strain needs ExtnGageLen.
                DataSourceDataPoint strainDS = cfg.ExtensionDataSource.DataSource.IsPrimaryDataSource ?
                    ResultDataPointHelper.CrossheadStrainDataPoint : ResultDataPointHelper.ExtensometerStrainDataPoint;

                // Make sure we have Length parameter for cross head strain or ExtnGageLength for extensometer strain
                if ((strainDS == ResultDataPointHelper.CrossheadStrainDataPoint) &&
                    (null == constraintValues.GetValue(ResultManager.Force.ETestParameter.Length)))
                {
                    throw new TestConstraintException(ResultManager.Force.ETestParameter.Length);
                }
                else if ((strainDS == ResultDataPointHelper.ExtensometerStrainDataPoint) &&
                    (null == constraintValues.GetValue(ResultManager.Force.ETestParameter.ExtnGageLen)))
                {
                    throw new TestConstraintException(ResultManager.Force.ETestParameter.ExtnGageLen);
                }

                Amount Stress1E = new Amount(dataLow != null ? dataLow[ResultDataPointHelper.StressDataPoint].Value
                    : 0, ResultDataPoint.GetUnitOf(ResultDataPointHelper.StressDataPoint));
                // Strain is built without a unit, so stress divided by strain stays in stress
                // units.
                Amount Strain1E = new Amount(dataLow != null ? dataLow[strainDS].Value : 0);

                Amount Stress2E = new Amount(dataHigh[ResultDataPointHelper.StressDataPoint].Value,
                    ResultDataPoint.GetUnitOf(ResultDataPointHelper.StressDataPoint));
                Amount Strain2E = new Amount(dataHigh[strainDS].Value);

                // Calculate Modulus of Elasticity
                modulus = ((Stress2E - Stress1E) / (Strain2E - Strain1E)).ConvertedTo(
                    BaseUnits.GetBaseUnit(EQuantity.Stress));
            }
            else
            {
                // Callers that do not ask for a modulus receive null and use the slope instead.
                modulus = null;
            }
        }


        /// <summary>
        /// Calculation method
        /// </summary>
        /// <param name="source">Test data to use for calculation</param>
        /// <param name="cfg">Configuration information</param>
        /// <param name="calculateModulus">If true, calculate modulus property as well</param>
        /// <param name="limitStart">Test point to start calculation</param>
        /// <param name="limitEnd">Test point to end calculation</param>
        /// <param name="eventNames">Names given to calculated points</param>
        /// <param name="events">Output events from calculation</param>
        /// <param name="lines">Output lines from calculation</param>
        /// <param name="slope">Output Slope</param>
        /// <param name="modulus">Output Modulus</param>
        /// <returns>Error code of the calculation</returns>
        static EResultError Calculate(IResultData source, ModulusConfig cfg, Amount limitStart,
            Amount limitEnd, bool calculateModulus, string[] eventNames, out List<ResultEvent> events,
            out List<ResultLine> lines, out Amount slope, out Amount modulus)
        {
            events = new List<ResultEvent>();
            lines = new List<ResultLine>();

            slope = null;
            modulus = null;

            Amount chordIntercept1 = null;
            Amount chordIntercept2 = null;
            Amount secantIntercept = null;

            switch (cfg.Type)
            {
                case EModulusType.Chord:
                    // Both chord intercepts search the full window from limitStart, so each is the
                    // first crossing of its value.
                    chordIntercept1 = source.SelectIntercept(cfg.Chord1, cfg.Chord1Source, limitStart, limitEnd, false);

                    if (chordIntercept1 == null)
                    {
                        return EResultError.InvalidCalculation;
                    }

                    chordIntercept2 = source.SelectIntercept(cfg.Chord2, cfg.Chord2Source, limitStart, limitEnd, false);

                    if (chordIntercept2 == null)
                    {
                        return EResultError.InvalidCalculation;
                    }

                    // The points are swapped into time order so that the event names and the line
                    // always run from earlier to later.
                    if (chordIntercept1 > chordIntercept2)
                    {
                        // Exchange times if Chord1 is > Chord2
                        Amount temp = chordIntercept1;
                        chordIntercept1 = chordIntercept2;
                        chordIntercept2 = temp;
                    }

                    // Exceptions thrown by DoCalculate for missing constraints propagate out of
                    // Calculate instead of becoming error codes.
                    DoCalculate(source, cfg, calculateModulus, chordIntercept1, chordIntercept2, out slope, out modulus);

                    events.Add(new ResultEvent(chordIntercept1, eventNames[(int)EEventPoints.ChordPoint1]));
                    events.Add(new ResultEvent(chordIntercept2, eventNames[(int)EEventPoints.ChordPoint2]));

                    lines.Add(new ResultLine(chordIntercept1, chordIntercept2, false));
                    break;

                case EModulusType.Secant:
                    secantIntercept = source.SelectIntercept(cfg.Secant, cfg.SecantSource, limitStart, limitEnd, false);

                    if (secantIntercept == null)
                    {
                        return EResultError.InvalidCalculation;
                    }

                    // The secant runs from the origin to the intercept, so only one event and an
                    // open-ended line are produced.
                    DoCalculate(source, cfg, calculateModulus, null, secantIntercept, out slope, out modulus);

                    events.Add(new ResultEvent(secantIntercept, eventNames[(int)EEventPoints.SecantPoint]));
                    lines.Add(new ResultLine(secantIntercept, null, false));
                    break;

                case EModulusType.GreatestSlope:
                    chordIntercept1 = null;
                    chordIntercept2 = null;

                    // If the search fails, this case returns InvalidCalculation with a null slope and
                    // modulus and no events.
                    if (GetSteepestSlopeTimes(source, limitStart, limitEnd, cfg.LoadDataSource,
                        cfg.ExtensionDataSource, cfg.UseGreatestSlopeThreshold, cfg.GreatestSlopeThreshold,
                        out chordIntercept1, out chordIntercept2))
                    {
                        DoCalculate(source, cfg, calculateModulus, chordIntercept1, chordIntercept2,
                            out slope, out modulus);

                        // Modulus of elasticity
                        events.Add(new ResultEvent(chordIntercept1, eventNames[(int)EEventPoints.GreatestSlopePoint1]));
                        events.Add(new ResultEvent(chordIntercept2, eventNames[(int)EEventPoints.GreatestSlopePoint2]));

                        lines.Add(new ResultLine(chordIntercept1, chordIntercept2, false));
                    }
                    else
                    {
                        return EResultError.InvalidCalculation;
                    }

                    break;

                // Any other modulus type is rejected before anything is stored.
                default:
                    return EResultError.NotSupported;
            }

            return EResultError.NoError;
        }


        /// <summary>
        /// Calculate method handling both regular modulus and youngs modulus calculations
        /// </summary>
        /// <param name="source">IResult data that contains most of the previous information</param>
        /// <param name="cfg">Modulus Configuration passed on by result</param>
        /// <param name="calculateModulus">If true perform Youngs modulus calculation, else calculate regular modulus</param>
        /// <param name="limitStart">Test time start</param>
        /// <param name="limitEnd">Test time end</param>
        /// <param name="retValues">variable used only during test to store retValues</param>
        /// <returns>Error code of the calculation</returns>
        static public EResultError Calculate(IResultData source, IResult result, ModulusConfig cfg,
            bool calculateModulus, Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            Amount slope;
            Amount modulus;
            List<ResultEvent> events;
            List<ResultLine> lines;

            EResultError ret = Calculate(source, cfg, limitStart, limitEnd, calculateModulus,
                ModulusConfig.EventNames, out events, out lines, out slope, out modulus);

            if (ret != EResultError.NoError)
            {
                return ret;
            }

            ICalculation calc = result.Calculations[0];
            // The stored value is either the modulus or the stiffness slope, never both.
            var value = calculateModulus ? modulus : slope;

            // If return values object is not provided, we place the results
            // into the ResultData (source)
            if (null == retValues)
            {
                // The null check on calc covers result.Calculations[0] being null; an empty
                // collection would still throw.
                if (calc?.IsSelected == true)
                {
                    // The events and lines mark the points used, so the chart can show where the
                    // slope was taken.
                    source.SetCalculation(result, calc.Id, value, calc.Name, limitStart, limitEnd, null, null, events,
                        lines);
                }
            }
            // otherwise place value in retValues param
            else
            {
                // Place calculation value into return collection
                retValues[calc.Id] = new CalculationItem(value, null, null);
            }

            return ret;
        }
        #endregion

        /// <summary>
        /// Modulus calculation event points
        /// </summary>
        enum EEventPoints
        {
            /// <summary>
            /// The order of these values indexes ModulusConfig.EventNames, so both lists must stay
            /// aligned.
            /// </summary>
            ChordPoint1,
            ChordPoint2,
            GreatestSlopePoint1,
            GreatestSlopePoint2,
            SecantPoint,
        }

        #region members
        /// <summary>
        /// The logger is static, so NonSerialized has no effect on it; it is shared by every
        /// calculation.
        /// </summary>
        [NonSerialized]
        static Logger _logger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
