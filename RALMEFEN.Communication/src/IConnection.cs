/*
 * Names a device endpoint as one string: port name, device id or host:port.
 */
namespace RALMEFEN.Communication
{
    public interface IConnection
    {
        string Connection { get; set; }
    }
}
