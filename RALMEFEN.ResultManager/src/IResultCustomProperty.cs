using RALMEFEN.Test.Common;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Additional functions to bypass the result management framework.
    /// </summary>
    /// <remarks>
    /// To implement it, define the calculation class derived from <see cref="Calculation"/> base-class.
    /// </remarks>
    public interface IResultCustomProperty
    {
        /// <summary>
        /// Both arrays are set from outside the result framework; pairing each descriptor with a
        /// data point by index is left to the implementer, since the interface does not enforce it.
        /// </summary>
        DataSourceDescriptor[] DataSources { get; set; }
        DataSourceDataPoint[] DataPoints { get; set; }
    }
}
