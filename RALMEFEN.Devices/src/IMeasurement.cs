/*
 * Gives current readings, either one amount per data source name or a whole packet. It also
 * resets, and starts or stops collection at an interval, reporting to MeasuringEventSink.
 */
using TypedUnits;

namespace RALMEFEN.Devices
{
    public interface IMeasurement
    {
        bool IsPrimary { get; }
        Amount GetCurrentReading(string dsName);
        IReadingPacket GetCurrentReading();
        void Reset();
        void ResetReading();
        void StartDataCollection(int interval);
        void StopDataCollection();

        IMeasuringEvents MeasuringEventSink { get; set; }
    }
}
