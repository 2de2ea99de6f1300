/*
 * Event sink receiving batches of reading packets and the value at which a limit was reached.
 */
using RALMEFEN.Communication;
using TypedUnits;

namespace RALMEFEN.Devices
{
    public interface IMeasuringEvents: IEvents
    {
        void OnReadingReceived(IReadingPacket[] readings);
        void OnLimitReached(Amount value);
    }
}
