using RALMEFEN.Jallatix.Devices.Enums;

namespace RALMEFEN.Devices
{
    /// <summary>
    /// Gauge events during a test besides readings. The flags tell whether the gauge itself
    /// detected the limit or break.
    /// </summary>
    public interface IForceMeasuringEvents : IMeasuringEvents
    {
        void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge);
        void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge);
        void OnOverloaded();
        void OnTestAutoStopped();
        void OnError(EResponseError error);
    }
}
