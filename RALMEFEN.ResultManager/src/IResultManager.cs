using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Runs the calculation of result collections against a data provider and creates result
    /// objects from their metadata.
    /// </summary>
    public interface IResultManager
    {
        /// <summary>
        /// Tells whether the manager can accept a Calculate call.
        /// </summary>
        EResultStatus ReadyStatus { get; }


        /// <summary>
        /// Verifies and calculates results.
        /// </summary>
        /// <param name="results">Collection of results to calculate.</param>
        /// <param name="source">Source of the data, to call the test library.</param>
        /// <param name="limitStart">Start limit. It may be different from zero for a modified test, such as resuming after interruption(s).</param>
        /// <param name="limitEnd">End limit. It may be different from the source end for a modified test, such as resuming after interruption(s).</param>
        /// <param name="disposeSource">Dispose source if no further processing is possible.</param>
        /// <returns></returns>
        /// <remarks>
        /// 'start' and 'end' are prefixes that indicate a data field: the actual beginning and the actual end of the data that must be analyzed to produce results.
        /// The start and end of the data can be different if:<br/>
        /// - the test resumed after interruption<br/>
        /// - the data was modified (re-gauged)
        /// </remarks>
        IResultStatus Calculate(ResultCollection results, IResultData source, Amount limitStart, Amount limitEnd, bool disposeSource = true);

        /// <summary>
        /// Builds an empty result instance from its metadata; the returned result has no value
        /// until it is calculated.
        /// </summary>
        IResult CreateResult(IResultMetadata resultInfo);

        /// <summary>
        /// Lists metadata for every result this manager can calculate.
        /// </summary>
        ResultMetadataCollection GetResults();
    }
}
