/*
 * Data returned by a device, with the command that requested it.
 */
namespace RALMEFEN.Devices
{
    public interface IResponse
    {
        object Data { get; }
        ICommand Command { get; }
    }
}
