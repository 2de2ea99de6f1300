using RALMEFEN.ResultManager;
using StandardUnits;
using RALMEFEN.Test.Common;
using System;
using System.Collections.Generic;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Spring Rate result source group specialization for the "1st Cycle Spring Rate" result type.  This
    /// contains all calculations.
    /// </summary>
    [Serializable]
    public class FirstCycleSpringRate : ResultBase
    {
        public FirstCycleSpringRate()
            : base(_resultId, "First Cycle Spring Rate", "Spring Rate 1", "Spring rate of the first cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, false, false, SpringRateConfig.EventNames)
        {
            Properties[(int)EProp.Configuration] = new ResultProperty("Configuration", EPropertyType.Custom, new SpringRateConfig(), null, null, true);
        }

        #region members
        /// <summary>
        /// ResultId (a util result that isn't tagged in the xml)
        /// </summary>
        private static readonly Guid _resultId = new Guid("E2183146-975B-4AF5-A92A-E82DB1B3B6C5");

        /// <summary>
        /// Calculation id
        /// </summary>
        private static readonly Guid _calculationId = new Guid("4B6DACDD-C0A2-45C9-8D96-DA69801979CF");



        /// <summary>
        /// Enumeration for what properties are stored in this result
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// This property describes the stress-strain points used for calculating the reported Spring Rate
            /// </summary>
            Configuration,
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the result Id for this result type.  Each result type will have a static
        /// Guid id that is used to identify resultys of this type.
        /// </summary>
        static public Guid ResultId
        {
            // The Guid is the persisted identity of this result type and must not change once
            // results have been stored.
            get { return _resultId; }
        }

        /// <summary>
        /// Gets the Calculation Id associated with the Calculation object that this result returns
        /// </summary>
        static public Guid CalculationId
        {
            // Used as the key for both storage and the retValues collection.
            get { return _calculationId; }
        }

        #endregion

        #region methods

        /// <summary>
        /// Creates and returns calculation object(s) that is returned by this result type.
        /// </summary>
        /// <returns>A list of one or more calculation object instances</returns>
        static public CalculationCollection GetCalculations()
        {
            // GetUniqueName returns this text as it is, so it needs no placeholder.
            string calcName = "First Cycle Spring Rate";
            CalculationCollection calcs = new CalculationCollection();
            // Calculate reads Calculations[0], so this must remain the first entry.
            calcs.Add(new Calculation(_calculationId, calcName, true, null));
            return calcs;
        }

        /// <summary>
        /// Returns a unique name for this result instance.  This should be a meaningful user
        /// readable name and typically is a combination of code constants and properties for
        /// the result.
        /// </summary>
        /// <param name="calculationId">desired calc item</param>
        /// <returns>A unique name for this result instance</returns>
        public override string GetUniqueName(Guid calculationId)
        {
            // The name carries no parameters, so every instance of this type shows the same name.
            return Calculations[0].Name; 
        }

        /// <summary>
        /// Calculation method implemementation.  This performs the actual calculations for this
        /// result instance.
        /// </summary>
        /// <param name="source">
        /// The IResultData source object instance that provides access to the
        /// ResultData object
        /// </param>
        /// <param name="limitStart">
        /// The calculation start time in test time
        /// </param>
        /// <param name="limitEnd">
        /// The calculation end time in test time
        /// </param>
        /// <param name="retValues">
        /// Optional return value object.  If provided, the return value from the calculation will be
        /// put in this object instead of being stored in the source (ResultData).  This is used for
        /// push style calculations (like used during testing).
        /// </param>
        /// <returns>Error code that indicates success (NoError) or the reason for failure</returns>
        override public EResultError Calculate(IResultData source,
            Amount limitStart, Amount limitEnd, CalculationValues retValues = null)
        {
            ////////////////////////////////////////////////////////////////////
            // Get Property values
            ////////////////////////////////////////////////////////////////////
            // Values from properties on the result
            //
            SpringRateConfig cfg = Properties[(int)EProp.Configuration].Value as SpringRateConfig;

            // Only the time of the first crosshead maximum is needed; the returned value is
            // ignored.
            Amount maxCHTime = null;
            source.SelectCalculate(EQueryFunction.FirstMaximum, ResultDataPointHelper.CrossheadDataPoint,
                                            limitStart, limitEnd, out maxCHTime);

            // A null time means no maximum was found between the limits, so the rate cannot be
            // bounded.
            if (maxCHTime == null)
            {
                return (EResultError.InvalidCalculation);
            }

            ////////////////////////////////////////////////////////////////////
            // Perform calculations
            ////////////////////////////////////////////////////////////////////
            // Generate Events
            List<ResultEvent> events = null;

            // The rate covers the rise from limitStart to the first crosshead peak, for example
            // from 0 s to the peak at 12 s; the events are produced but not stored.
            Amount springRate = SpringRateConfig.Calculate(source, cfg, out events, limitStart, maxCHTime);

            // Reached when the configured points cannot be located within that window.
            if (springRate == null)
            {
                return (EResultError.InvalidCalculation);
            }

            ////////////////////////////////////////////////////////////////////
            // Optionally store Calculation results
            ////////////////////////////////////////////////////////////////////
            // If return values object is not provided, we place the results
            // into the ResultData (source)
            if (null == retValues)
            {
                // A deselected calculation is computed but not stored, so the error code can still
                // report success.
                if (Calculations[0].IsSelected)
                {
                    // CalculationNameParams comes from ResultBase because this class does not
                    // override it.
                    source.SetCalculation(this, CalculationId, springRate, Calculations[0].Name,
                        limitStart, limitEnd, CalculationNameParams);
                }
            }
            // otherwise place value in retValues param
            else
            {
                // Place calculation value into return collection
                retValues[CalculationId] = new CalculationItem(springRate, null, null);
            }

            // The events computed above are left out of both the stored and the returned values.
            return EResultError.NoError;
        }

        #endregion
    }
}
