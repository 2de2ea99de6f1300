/*
 * Exposes the communication channel an object uses.
 */
using RALMEFEN.Communication;

namespace RALMEFEN.Devices
{
    public interface ICommunicationInfo
    {
        ICommunication Communication { get; }
    }
}
