/*
 * Finds the value of a chosen channel at the upper yield point of a trace, using the yield
 * settings held by a YieldDefinition dependency. Calculate reads the threshold, load channel and
 * percent drop from that dependency's YieldConfig. It calls FindUpperYield to get the time of the
 * load peak, then reads the chosen channel at that time. It reports a value only if
 * ResultsAtLowerYield.FindLowerYield also succeeds from that peak. The value goes either into the
 * caller's retValues or onto the source, where an event marks the peak time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TypedUnits;
using StandardUnits;
using RALMEFEN.ResultManager;
using RALMEFEN.Test.Common;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable]
    public class ResultsAtUpperYield : ResultBase
    {
        /// <summary>
        /// Declares YieldDefinition as the only dependency. The Configuration property is bound to
        /// the dependency's Configuration property, so the yield settings are read from the
        /// YieldDefinition result.
        /// </summary>
        public ResultsAtUpperYield()
            : base(_resultId, "Upper Yield", "Upper Yield", "Value of the chosen channel at the upper yield point", new CategoryList { "Yield" }, new ResultIdCollection { YieldDefinition.ResultId }, GetCalculations(), null, true, false, new[] { "Upper Yield" })
        {
            Properties[(int)EProp.YieldResult] = new DataPointResultProperty("Result", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.Configuration] = new DependencyResultConfigProperty<YieldConfig>(this, "Configuration", (int)YieldDefinition.EProp.Configuration, true);
        }

        static private readonly Guid _resultId = new Guid("E858CEDF-9755-4B49-860F-889CDEDFE48C");
        public static Guid ResultId { get { return _resultId; } }

        static private readonly Guid _calculationId = new Guid("EC06EB4F-F736-45AB-8620-1C941D8872FB");
        public static Guid CalculationId { get { return _calculationId; } }

        /// <summary>
        /// The values double as indexes into Properties, so their order must match the assignments
        /// in the constructor.
        /// </summary>
        public enum EProp
        {
            YieldResult,            // Type = DataSourceDataPoint.
            Configuration,
        }

        public override object[] CalculationNameParams
        {
            get
            {
                return new object[] { (DataSourceDataPoint)Properties[(int)EProp.YieldResult].Value };
            }
        }

        public static CalculationCollection GetCalculations()
        {
            string format = "{0} (Upper Yield)";
            CalculationCollection calculations = new CalculationCollection();
            calculations.Add(new Calculation(_calculationId, format));
            return calculations;
        }

        public override string GetUniqueName(Guid calculationId)
        {
            // There is only one calculation, so calculationId is ignored and the selected channel
            // fills the {0} of "{0} (Upper Yield)".
            return string.Format(Calculations[0].Name, CalculationNameParams);
        }

        /// <summary>
        /// Returns the time of the load peak reached after the threshold crossing, or null if the
        /// threshold is never crossed within the limits or the load never falls far enough below a
        /// peak before limitEnd.
        /// </summary>
        public static Amount FindUpperYield(IResultData data, Amount threshold, DataSourceDataPoint loadDS, float drop, Amount limitStart, Amount limitEnd)
        {
            Amount retValue = null;

            Amount temp = data.SelectIntercept(threshold, loadDS, limitStart, limitEnd, true);

            if (temp == null)
            {
                _logger.Trace("FindUpperYield: Threshold not found on trace");
                return retValue;
            }

            //
            // Got it, search the trace from this point to the end looking for where the load drops by a certain percentage.
            //
            ChooseDataPoints selection = new ChooseDataPoints();
            selection.SetSelected(loadDS);
            double? peak = null;

            // The rows start at the threshold crossing, so any peak before the threshold is never
            // considered.
            LargeDataTable table = data.GetDataPoints(selection, temp, limitEnd);

            for (int r = 0; r < table.Data.Rows.Count; r++)
            {
                double load = Convert.ToDouble(table.Data.Rows[r][loadDS.FieldName]);

                // Magnitudes are compared so that negative loads also work. An equal load does not
                // replace the peak, so on a flat top the earliest time is kept.
                if (!peak.HasValue || Math.Abs(peak.Value) < Math.Abs(load))
                {
                    //
                    // New peak.
                    //
                    peak = load;
                    // The candidate is the peak's time in the base time unit, not its load; the
                    // caller reads the channel values at this time.
                    retValue = new Amount(Convert.ToDouble(table.Data.Rows[r]["Time"]), BaseUnits.GetBaseUnit(EQuantity.Time));
                }
                else if (peak.HasValue)
                {
                    //
                    // Check the drop.
                    //
                    double dropValue = Math.Abs(peak.Value) * (100.0F - drop) / 100.0;

                    //
                    // Load has dropped by the required amount from the peak, return peak index the UpperYield index.
                    //
                    if (Math.Abs(load) <= dropValue)
                    {
                        _logger.Trace("FindUpperYield: Upper yield time == " + retValue.ToString());
                        return retValue;
                    }
                }
            }
            _logger.Trace("FindUpperYield: Upper yield not found");
            return null;
        }

        public override EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues? retValues = null)
        {
            // An unselected calculation counts as success and stores nothing.
            if (!Calculations[0].IsSelected)
            {
                return EResultError.OK;
            }

            if (Dependency == null)
            {
                return EResultError.DependencyNotFound;
            }

            // The dependency's Configuration property must hold a YieldConfig, since config is
            // used below without a null check.
            YieldConfig config = Dependency.Properties[(int)YieldDefinition.EProp.Configuration].Value as YieldConfig;
            DataSourceDataPoint yieldDS = (DataSourceDataPoint)Properties[(int)EProp.YieldResult].Value;
            DataSourceDataPoint loadDS = config.LoadDataSource;

            Amount PeakUpperPoint = FindUpperYield(source, config.Threshold, loadDS, config.PercentDrop, limitStart, limitEnd);

            if (PeakUpperPoint != null)
            {
                // All channels are read at the peak time, so yieldDS may be any channel, not only
                // the load used to find the peak.
                ResultDataPoint dataPoint = source.SelectDataPoint(PeakUpperPoint);

                //
                // Get the load in and convert to same units as the dependency.
                //
                if (dataPoint != null && dataPoint.ContainsKey(yieldDS))
                {
                    Amount UpperYieldLoad = dataPoint[yieldDS];

                    // The lower yield must also be found after the peak using PercentRise; if it
                    // is not, the result is ValueNotFound even though an upper yield exists.
                    Amount PeakLowerPoint = ResultsAtLowerYield.FindLowerYield(source, PeakUpperPoint, loadDS, config.PercentRise, null);

                    if (PeakLowerPoint != null)
                    {
                        List<ResultEvent> events = new List<ResultEvent>();
                        events.Add(new ResultEvent(PeakUpperPoint, EventNames.First()));

                        // When retValues is given, the value and peak time go there and no event
                        // is stored; otherwise the source keeps the value together with the peak
                        // event.
                        if (retValues != null)
                        {
                            retValues[CalculationId] = new CalculationItem(UpperYieldLoad, PeakUpperPoint);
                        }
                        else
                        {
                            source.SetCalculation(this, CalculationId, UpperYieldLoad, Calculations[0].Name, limitStart, limitEnd, CalculationNameParams, PeakUpperPoint, events);
                        }
                        return EResultError.OK;
                    }
                }
            }
            return EResultError.ValueNotFound;
        }
    }
} // End RALMEFEN.GeneralPurposeResults.
