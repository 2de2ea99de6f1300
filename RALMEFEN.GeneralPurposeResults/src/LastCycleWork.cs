using System;
using RALMEFEN.ResultManager;

using StandardUnits;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Work result specialization for the "Last Cycle Work" result type.  This contains
    /// all calculations.
    /// </summary>
    /// <seealso cref="ResultBase" />
    [Serializable]
    public class LastCycleWork : ResultBase
    {
        public LastCycleWork()
            : base(_resultId, "Last Cycle Work", "Work N", "Work done in the last cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, false, false, null)
        {
            Properties[(int)EProp.LoadAxis] = new DataPointResultProperty("Load Axis", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.ExtensionAxis] = new DataPointResultProperty("Extension Axis", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        #region members
        /// <summary>
        /// ResultId for nontypical result, it is defined here, in the code, and not in the xml
        /// </summary>
        private static readonly Guid _resultId = new Guid("8B7E55F4-2D52-4683-9BE0-B7DE51C0B112");

        /// <summary>
        /// Calculation id
        /// </summary>
        private static readonly Guid _calculationId = new Guid("72A622C6-9542-4448-80ED-A30EC8AEB970");
        #endregion

        #region sub-types

        /// <summary>
        /// Enumeration for what properties are stored in this result
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// Load data source used when integrating the work
            /// </summary>
            LoadAxis,
            /// <summary>
            /// Extension data source used when integrating the work
            /// </summary>
            ExtensionAxis,
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the result Id for this result type.  Each result type will have a static
        /// Guid id that is used to identify results of this type.
        /// </summary>
        static public Guid ResultId
        {
            // The result id lives in code, so it must stay fixed to keep stored results readable.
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
            // GetUniqueName formats this string, so it must not contain stray braces.
            string calcName = "Last Cycle Work";
            CalculationCollection calcs = new CalculationCollection();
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
            return String.Format(Calculations[0].Name, CalculationNameParams);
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
            // Get Property values
            DataSourceDataPoint force = (DataSourceDataPoint)Properties[(int)EProp.LoadAxis].Value;
            // A property holding another type throws InvalidCastException rather than returning an
            // error.
            DataSourceDataPoint extension = (DataSourceDataPoint)Properties[(int)EProp.ExtensionAxis].Value;

            // Calculate test time corresponding to maximum crosshead deflection
            Amount minCHTime = null;
            // The crosshead absolute maximum is the start of the last cycle; the variable name
            // says min, but the query asks for the maximum.
            source.SelectCalculate(EQueryFunction.AbsoluteMaximum, ResultDataPointHelper.CrossheadDataPoint,
                limitStart, limitEnd, out minCHTime);

            // Without the peak time the integration window has no start.
            if (minCHTime == null)
            {
                return (EResultError.InvalidCalculation);
            }

            // The integration runs from the peak to limitEnd, which is the complement of the
            // first-cycle window up to the peak.
            Amount averageValue = source.Integrate(extension, force, minCHTime, limitEnd);

            // If return values object is not provided, we place the results
            // into the ListResultData (source)
            if (null == retValues)
            {
                // A deselected calculation is computed but not stored.
                if (Calculations[0].IsSelected)
                {
                    source.SetCalculation(this, _calculationId, averageValue, Calculations[0].Name,
                        limitStart, limitEnd, CalculationNameParams);
                }
            }
            // otherwise place value in retValues param
            else
            {
                // Place calculation value into return collection
                retValues[_calculationId] = new CalculationItem(averageValue, null, null);
            }

            // NoError is returned whatever Integrate gave.
            return EResultError.NoError;
        }

        #endregion
    }
}
