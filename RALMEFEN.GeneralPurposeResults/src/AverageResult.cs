using RALMEFEN.ResultManager;
using StandardUnits;
using RALMEFEN.Test.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using TypedUnits;

namespace RALMEFEN.GeneralPurposeResults
{
    /// <summary>
    /// General purpose result to Calculate the Average of a data source
    /// </summary>
    [Serializable]
    public class AverageResult : ResultBase
    {
        public AverageResult()
            : base(_resultId, "Average", "Avg", "Average of a data source", new CategoryList { "General" }, new ResultIdCollection(), GetCalculations(), null, false, false, new[] { "Average" })
        {
            Properties[(int)EProp.AverageDS] = new DataPointResultProperty("Average Of", ResultDataPointHelper.LoadDataPoint, null, true);
        }

        #region members
        /// <summary>
        /// ResultId (a util result that isn't tagged in the xml)
        /// </summary>
        private static readonly Guid _resultId = new Guid("E90E3EC2-CBFA-4455-B78C-7F07C3BAE3D2");

        /// <summary>
        /// Calculation id
        /// </summary>
        private static readonly Guid _calculationId = new Guid("AAB1F73E-2875-47FC-81B8-AC00C95158F4");



        /// <summary>
        /// Enumeration for what properties are stored in this result
        /// </summary>
        public enum EProp
        {
            /// <summary>
            /// Data source for which to calculate the average
            /// </summary>
            AverageDS,
            Report = AverageDS,
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets the result Id for this result type.  Each result type will have a static
        /// Guid id that is used to identify resultys of this type.
        /// </summary>
        static public Guid ResultId
        {
            // The Guid is the persisted identity of this result type, so changing it disconnects
            // results already stored under it.
            get { return _resultId; }
        }

        /// <summary>
        /// Gets the Calculation Id associated with the Calculation object that this result returns
        /// </summary>
        static public Guid CalculationId
        {
            get { return _calculationId; }
        }

        /// <summary>
        /// Get the list of output parameters as params to be used in string construction is GetUniqueName
        /// </summary>
        public override object[] CalculationNameParams
        {
            get
            {
                // Assumes the property at index AverageDS holds a DataSourceDataPoint; any other
                // type throws InvalidCastException here and in Calculate.
                DataSourceDataPoint dataPoint = (DataSourceDataPoint)Properties[(int)EProp.AverageDS].Value;
                // This array fills the "{0}" slot of the calculation name, so the data point's
                // string form becomes part of the displayed name.
                return (new object[] {
                    dataPoint,
                });
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Creates and returns calculation object(s) that is returned by this result type.
        /// </summary>
        /// <returns>A list of one or more calculation object instances</returns>
        static public CalculationCollection GetCalculations()
        {
            // The "{0}" placeholder is required because GetUniqueName formats this string with
            // CalculationNameParams; dropping it makes every average share one name.
            string calcName = "Average {0}";
            CalculationCollection calcs = new CalculationCollection();
            // The true argument is the same for every result in this group, and Calculate reads
            // Calculations[0], so this must stay the first and only entry.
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
            // The calculationId argument is ignored because this result has a single calculation.
            return String.Format(base.Calculations[0].Name, CalculationNameParams);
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
            DataSourceDataPoint dataPoint = (DataSourceDataPoint)Properties[(int)EProp.AverageDS].Value;

            ////////////////////////////////////////////////////////////////////
            // Perform calculations
            ////////////////////////////////////////////////////////////////////
            Amount average = source.SelectCalculate(EQueryFunction.Average, dataPoint, limitStart, limitEnd, out _);

            // A null average means the query found no usable value between the limits, so nothing
            // is stored or returned.
            if (null == average)
            {
                return EResultError.InvalidCalculation;
            }

            ////////////////////////////////////////////////////////////////////
            // Optionally store Calculation results
            ////////////////////////////////////////////////////////////////////
            // If return values object is not provided, we place the results
            // into the ResultData (source)
            if (null == retValues)
            {
                // The average is recorded as an event under the first event name; an empty
                // EventNames would make First() throw.
                List<ResultEvent> events = new List<ResultEvent>();
                events.Add(new ResultEvent(average, EventNames.First()));

                // Unlike the other results here, this stores even when Calculations[0].IsSelected
                // is false.
                source.SetCalculation(this, CalculationId, average, Calculations[0].Name,
                    limitStart, limitEnd, CalculationNameParams, null, events, null);
            }
            // otherwise place value in retValues param
            else
            {
                // Place calculation value into return collection
                retValues[CalculationId] = new CalculationItem(average, null, null);
            }

            // In the retValues case nothing is written to the source; the caller owns the value.
            return EResultError.NoError;
        }
        #endregion
    }
}
