using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Enums;

namespace RALMEFEN.Jallatix.Devices.Interfaces
{
    /// <summary>
    /// Measurement of a force gauge: peak registers and polarity besides the readings.
    /// </summary>
    public interface IForceMeasurement : IMeasurement
    {
        ECollectionMode CollectionMode { get; set; }

        /// <summary>
        /// Drops readings the gauge has sent but the measurement has not handed on yet.
        /// </summary>
        void Flush();

        /// <summary>
        /// One reading per peak asked for, in the order asked.
        /// </summary>
        PeakReading[] GetPeakReadings(params EPeak[] peaks);

        bool IsNormalPolarity { get; }
    }
}
