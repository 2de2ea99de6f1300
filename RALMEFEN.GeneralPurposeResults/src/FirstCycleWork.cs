using System;
using RALMEFEN.ResultManager;

using StandardUnits;
using RALMEFEN.Test.Common;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// Work result specialization for the "First Cycle Work" result type.  This contains
    /// all calculations.
    /// </summary>
    /// <seealso cref="ResultBase" />
    [Serializable]
    public class FirstCycleWork : ResultBase
    {
        public FirstCycleWork()
            : base(_resultId, "First Cycle Work", "Work 1", "Work done in the first cycle", new CategoryList { "Cycle" }, new ResultIdCollection(), GetCalculations(), null, false, false, null)
        {
            Properties[(int)EProp.LoadAxis] = new DataPointResultProperty("Load Axis", ResultDataPointHelper.LoadDataPoint, null, true);
            Properties[(int)EProp.ExtensionAxis] = new DataPointResultProperty("Extension Axis", ResultDataPointHelper.CrossheadDataPoint, null, true);
        }

        #region members
        /// <summary>
        /// ResultId for nontypical result, it is defined here, in the code, and not in the xml
        /// </summary>
        private static readonly Guid _resultId = new Guid("A2858378-3242-4D1E-BEA0-1234A71D2833");

        /// <summary>
        /// Calculation id
        /// </summary>
        private static readonly Guid _calculationId = new Guid("B94405AA-F7F6-43CB-BC74-4374CBF6E687");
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
            // The result id lives in code and not in the xml, so it must stay fixed to keep stored
            // results readable.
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
            // GetUniqueName passes this to String.Format, so a literal brace in it would throw
            // FormatException.
            string calcName = "First Cycle Work";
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
            // CalculationNameParams comes from ResultBase here, and the name has no placeholders
            // to fill.
            return String.Format(Calculations[0].Name, CalculationNameParams);
        }

        /// <summary>
        /// Calculation method implemementation.  This performs all the actual calculations for this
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
            // Both axes are cast directly, so a property holding another type throws instead of
            // returning an error code.
            DataSourceDataPoint extension = (DataSourceDataPoint)Properties[(int)EProp.ExtensionAxis].Value;


            // Calculate test time corresponding to maximum crosshead deflection
            Amount maxCHTime = null;
            // AbsoluteMaximum of the crosshead marks the turning point, so the first cycle runs
            // from limitStart up to that time.
            source.SelectCalculate(EQueryFunction.AbsoluteMaximum, ResultDataPointHelper.CrossheadDataPoint,
                                            limitStart, limitEnd, out maxCHTime);

            // Without a turning point the integration window has no end, so the result fails.
            if (maxCHTime == null)
            {
                return (EResultError.InvalidCalculation);
            }

            // This is the area under load against extension up to the peak, e.g. 100 N averaged
            // over 2 mm gives 200 N·mm; despite the variable name it is work, not an average, and
            // it is not null-checked.
            Amount averageValue = source.Integrate(extension, force, limitStart, maxCHTime);

            // If return values object is not provided, we place the results
            // into the ListResultData (source)
            if (null == retValues)
            {
                // A deselected calculation is still integrated but never stored.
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
            // NoError is returned even if the integration gave null.
            return EResultError.NoError;
        }

        #endregion
    }
}
