using RALMEFEN.ResultManager;
using StandardUnits;
using RALMEFEN.Test.Common;
using System;
using System.Collections.Generic;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Describes a spring rate method result type, last cycle
    /// </summary>
    [Serializable]
    public class LastCycleSpringRate : ResultBase
    {
        public LastCycleSpringRate()
            : base(_resultId, "Last Cycle Spring Rate", "Spring Rate N", "Spring rate of the last cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, false, false, SpringRateConfig.EventNames)
        {
            Properties[(int)EProp.Configuration] = new ResultProperty("Configuration", EPropertyType.Custom, new SpringRateConfig(), null, null, true);
        }

        #region members
        /// <summary>
        /// ResultId 
        /// </summary>
        private static readonly Guid _resultId = new Guid("C51C4987-A117-429A-8A59-BE90037244D5");

        /// <summary>
        /// Calculation id
        /// </summary>
        private static readonly Guid _calculationId = new Guid("20B5A148-B8BE-40CE-9B75-69784FB17EB5");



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
            // GetUniqueName returns this text as it is.
            string calcName = "Last Cycle Spring Rate";
            CalculationCollection calcs = new CalculationCollection();
            calcs.Add( new Calculation(_calculationId, calcName, true, null));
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
            // The calculationId argument is ignored because there is a single calculation.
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
        /// The calculation limitStart time in test time
        /// </param>
        /// <param name="limitEnd">
        /// The calculation limitEnd time in test time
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

            Amount maxCHTime = null;
            // LastMaximum and LastMinimum locate the final crosshead peak and trough, which bound
            // the last cycle.
            source.SelectCalculate(EQueryFunction.LastMaximum, ResultDataPointHelper.CrossheadDataPoint,
                                            limitStart, limitEnd, out maxCHTime);
            
            // Without a last peak the last cycle cannot be located.
            if (maxCHTime == null)
            {
                return (EResultError.InvalidCalculation);
            }

            // The trough is searched across the whole window, not only after the peak, so its time
            // may come before maxCHTime.
            Amount minCHTime = null;
            source.SelectCalculate(EQueryFunction.LastMinimum, ResultDataPointHelper.CrossheadDataPoint,
                                            limitStart, limitEnd, out minCHTime);
            
            // Both ends are required, so a missing trough fails the whole result.
            if (minCHTime == null)
            {
                return (EResultError.InvalidCalculation);
            }

            ////////////////////////////////////////////////////////////////////
            // Perform calculations
            ////////////////////////////////////////////////////////////////////
            // Generate Events
            List<ResultEvent> events = null;

            // The window runs from the last peak to the last trough, for example from 80 s to 95
            // s, the reverse of the first-cycle order.
            Amount springRate = SpringRateConfig.Calculate(source, cfg, out events, maxCHTime, minCHTime);

            if (springRate == null)
            {
                // Reached when the configured points are not found inside that window.
                return (EResultError.InvalidCalculation);
            }

            ////////////////////////////////////////////////////////////////////
            // Optionally store Calculation results
            ////////////////////////////////////////////////////////////////////
            // If return values object is not provided, we place the results
            // into the ResultData (source)
            if (null == retValues)
            {
                // A deselected calculation is computed but not stored.
                if (Calculations[0].IsSelected)
                {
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

            // The events are discarded here as well.
            return EResultError.NoError;
        }
        #endregion
    }
}
