using System;
using System.Collections.Generic;
using TypedUnits;
using RALMEFEN.Test.Common;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Interface that must be implemented by the test routine-specific result data provider.
    /// </summary>
    public interface IResultData : IDisposable
    {
        /// <summary>
        /// Identifies the test whose recorded channels this provider reads.
        /// </summary>
        int TestID { get; }

        /// <summary>
        /// Start and end are Amount values, so they carry units and can be passed straight to the
        /// limitStart and limitEnd parameters below.
        /// </summary>
        Amount TestStart { get; }

        Amount TestEnd { get; }

        /// <summary>
        /// Settable so a long calculation can be asked to stop; implementations are expected to
        /// check it between steps.
        /// </summary>
        bool Cancel { get; set; }


        /// <summary>
        /// Results that have been calculated and can be used by other results
        /// </summary>
        ResultCollection CompletedResults { get; }


        /// <summary>
        /// Lock on this object when several calculations read or write CompletedResults at the same
        /// time, so one result never sees another half stored.
        /// </summary>
        object SyncObj { get; }


        /// <summary>
        /// Common test data provider object
        /// </summary>
        ITestConstraintData TestConstraintData { get; }

        /// <summary>
        /// Data sources of the test.
        /// </summary>
        DataSourceDescriptor[] DataSources { get; }

        /// <summary>
        /// Returns all data sources that can be read from the disk or as a live feed.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// Some of the sources are calculated. For example, dual-strain extensometer has:
        /// - DS_SAMPLE_EXTENSION_AVG = AVG(DS_SAMPLE_EXTENSION1, DS_SAMPLE_EXTENSION2)
        /// - DS_SAMPLE_EXTENSION_DIFF = DIFF(DS_SAMPLE_EXTENSION1, DS_SAMPLE_EXTENSION2)
        /// Both DS_SAMPLE_EXTENSION_AVG and DS_SAMPLE_EXTENSION_DIFF are calculated on the fly, and are not serialized
        /// to the media such as disk or CAN bus.
        /// </remarks>
        DataSourceDescriptor[] GetAllDataSources();



        /// <summary>
        /// Returns a data point between the specified limits.
        /// </summary>
        /// <param name="ds">Data source of the data point to choose (see also <see cref="ChooseDataPoints" /> comments).</param>
        /// <param name="limitStart">Specifies where to search for data point. If zero, the search is performed form the data source beginning till the specified limitEnd.
        /// If set, the search is from the specified limit till the data source end.
        /// </param>
        /// <param name="limitEnd">Specifies where to search for data point. If zero, the search is performed form the start till the specified limit.
        /// If set, the search is from the specified beginning till the end of the data source.
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// The data may be collected with multiple sampling frequencies that can be different. The choice of the frame depends on the data source specified as first parameter.
        /// For example, if the DS_LOAD data source is used, the first data point is found that has the load value assigned.
        /// Another example is DS_TIME data source that has data frame for each data sample. The call
        /// <code>AxialForceResultProperties.GetDataPoint(DataSourceDataPoint.DS_TIME, limitStart, limitEnd);</code>
        /// returns the DataSourceDataPoint(DS_TIME) that has END value equal to the NominalDurationCycle of this cycle.
        /// </remarks>
        Amount GetDataPointInterval(Amount limitStart);


        /// <summary>
        /// The chooser decides which sampling frame supplies rows, because channels may be recorded
        /// at different frequencies.
        /// </summary>
        LargeDataTable GetDataPoints(ChooseDataPoints ds, Amount limitStart, Amount limitEnd);




        /// <summary>
        /// Returns a value of the specified calculation result.
        /// </summary>
        /// <param name="id">Normally the value determined by ResultMetadata.Id in metadata library classes.</param>
        /// <param name="uniqueName">Normally an empty string. If the test routine has several calculations of the same result ID, this value differentiated them.For example, the FailureTime result may have many failures. Several calculations may identify them as 'FAILUREn'.</param>
        /// <param name="limitStart">Specifies where to search for calculation. If zero, the search is performed form the data source beginning till the specified limitEnd.
        /// If set, the search is from the specified limit till the data source end.</param>
        /// <param name="limitEnd">Specifies where to search for calculation. If zero, the search is performed form the start till the specified limit.
        /// If set, the search is from the specified beginning till the end of the data source.</param>
        /// <returns></returns>
        Amount GetCalculation(Guid id, string uniqueName, Amount limitStart, Amount limitEnd);

        /// <summary>
        /// Returns the stored calculation item itself rather than a value limited to a data range;
        /// uniqueName tells apart several calculations that share one result id.
        /// </summary>
        CalculationItem GetCalculation(Guid id, string uniqueName);

        /// <summary>
        /// Returns the reference point of a value of the specified calculation result.
        /// </summary>
        /// <param name="id">Normally the value determined by ResultMetadata.Id in metadata library classes.</param>
        /// <param name="uniqueName">Normally an empty string. If the test routine has several calculations of the same result ID, this value differentiated them.For example, the FailureTime result may have many failures. Several calculations may identify them as 'FAILUREn'.</param>
        /// <param name="limitStart">Specifies where to search for calculation. If zero, the search is performed form the data source beginning till the specified limitEnd.
        /// If set, the search is from the specified limit till the data source end.</param>
        /// <param name="limitEnd">Specifies where to search for calculation. If zero, the search is performed form the start till the specified limit.
        /// If set, the search is from the specified beginning till the end of the data source.</param>
        /// <returns>The reference point of a value of the specified calculation result.</returns>
        Amount GetCalculationReferencePoint(Guid id, string uniqueName, Amount limitStart, Amount limitEnd);


        /// <summary>
        /// Gives the data source that holds extensometer strain, which may be a calculated source
        /// such as the average of two extensions.
        /// </summary>
        DataSourceDescriptor GetExtensometerStrainDataSource();

        /// <summary>
        /// Picks the recorded data point at the given reference point, typically one returned by
        /// SelectCalculate or GetCalculationReferencePoint.
        /// </summary>
        ResultDataPoint SelectDataPoint(Amount referencePoint);


        /// <summary>
        /// Generates a result data point from the test data sources using the specified function.
        /// </summary>
        /// <param name="fn">Function describing how to generate the data point.</param>
        /// <param name="actualDataPoint">Selected real data point at referencePoint generated using the specified query function.</param>
        /// <param name="limitStart">Data selection start</param>
        /// <param name="limitEnd">Data selection end</param>
        /// <param name="referencePoint">Reference point, such as limitStart or limitEnd of the data generation function.</param>
        /// <returns></returns>
        /// <remarks>
        /// The specified function has limitStart and limitEnd parameters that describe the data rannge where to search for a value.
        /// </remarks>
        Amount SelectCalculate(EQueryFunction fn, DataSourceDataPoint actualDataPoint, Amount limitStart,
            Amount limitEnd, out Amount referencePoint);


        /// <summary>
        /// Searches the data source for a data point that exceed the given value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="actualDataPoint"></param>
        /// <param name="limitStart"></param>
        /// <param name="limitEnd"></param>
        /// <param name="acceptFirstExceeding">Defines how to find data point when several of them exceed the given limit</param>
        /// <returns></returns>
        /// <remarks>
        /// For axial force, data analysis normally takes four cycles and performs waveform filtering.
        /// The reason are instabilities during the loading.
        /// Usually, the passed value is maximum force.
        /// - acceptFirstExceeding == true - the method returns the first point that exceeds this force.
        /// - acceptFirstExceeding == false - the method search end point that has the highest value that is first point having value less than the maximum of preceding point.
        /// For example, if datasource has these values {3, 2, 4, 6, 5, 6, 7}, and 6 is given, the results for two cases are teh following:
        /// - acceptFirstExceeding == true - 6 (index 3)
        /// - acceptFirstExceeding == false - 7 (index 6)
        /// </remarks>
        Amount SelectIntercept(Amount value, DataSourceDataPoint actualDataPoint, Amount limitStart, Amount limitEnd, bool acceptFirstExceeding = false);

        /// <summary>
        /// Saves the result of the calculation in the database.
        /// </summary>
        /// <param name="result">The calculation object itself.</param>
        /// <param name="id">The GUID identifying a result, such as <see cref="ResultMetadata.Id"/>.</param>
        /// <param name="value">The value to store in the database.</param>
        /// <param name="calculationName">The unique name of the calculation in the test routine.</param>
        /// <param name="limitStart">Defines the data limit boundary where the result was found</param>
        /// <param name="limitEnd">Defines the data limit boundary where the result was found</param>
        /// <param name="parms">Extra parameters when a test routine has more than one way to calculate the same result.</param>
        /// <param name="referencePoint">The reference point of the value to be displayed on the UI.</param>
        /// <param name="events">List of events passed by this calculation.</param>
        /// <param name="lines">Lines added by this calculation to be plotted to ResultLines.</param>
        void SetCalculation(IResult result, Guid id, Amount value, string calculationName, Amount limitStart, Amount limitEnd,
                            object[] parms = null, Amount referencePoint = null, List<ResultEvent> events = null, List<ResultLine> lines = null);


        /// <summary>
        /// Counts the number of cycles that have nominal duration.
        /// </summary>
        /// <param name="limitStart"></param>
        /// <param name="limitEnd"></param>
        /// <returns></returns>
        /// <remarks>
        /// This method shall be called in calculation of 'CYCLES' result.
        /// </remarks>
        int GetCyclesCount(Amount limitStart, Amount limitEnd);


        /// <summary>
        /// Raised after a result value changes so dependent results and display columns can
        /// refresh; the column config id names the column affected.
        /// </summary>
        void OnResultUpdated(IResult result, Guid calculationId, int resultColumnConfigId);

        /// <summary>
        /// Calculates an integration of area under the curve of two test data sources, such as stress&amp;strain or force&amp;time, using Simpson's formula.
        /// </summary>
        /// <param name="majorAxis">
        /// Major axis data source descriptor.<br/>
        /// </param>
        /// <param name="minorAxis">
        /// Minor axis data source descriptor.<br/>
        /// Can be a <see cref="SlabTimesAnalogDataSource"/>.
        /// </param>
        /// <param name="limitStart">Starting reference point, inclusive of the value.</param>
        /// <param name="limitEnd">End reference point, inclusive of the value.</param>
        /// <remarks>
        /// The result value is returned in the physical units of the major amount, multiplied by the physical units of the minor amount.
        /// To calculate inegration on major amount only, such as stress-strain, use <see cref="SlabTimesAnalogDataSource"/> that has constants for minor axis.
        /// For example,
        /// <code>
        /// IResultData.Integrate(DataSourceDataPoint.DS_SAMPLE_STRAIN, new SlabTimesAnalogDataSource(Constants.STANDARD_GRAVITY, 1.0), amountLimitStart, amountLimitEnd);
        /// </code>
        /// </remarks>
        /// <returns>
        /// Integration in [MapDataSource.Units * SlabTimesAnalogDataSource.Units]
        /// </returns>
        Amount Integrate(DataSourceDataPoint majorAxis, DataSourceDataPoint minorAxis, Amount limitStart, Amount limitEnd);

        /// <summary>
        /// Reports the share of one result's calculation that is done; percent is a float.
        /// </summary>
        void Progress(IResult result, float percent);

        /// <summary>
        /// Storage access for entities such as result values.
        /// </summary>
        IDataProvider<IEntity> DataProvider { get; }
    }
}
