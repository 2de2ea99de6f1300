/*
 * Event sink told when a device connects or disconnects.
 */
using RALMEFEN.Communication;

namespace RALMEFEN.Devices
{
    public interface IDeviceEvents : IEvents
    {
        void OnConnected();
        void OnDisconnected();
    }
}
