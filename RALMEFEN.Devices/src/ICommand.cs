/*
 * Command sent to a device, with untyped command and data values.
 */
namespace RALMEFEN.Devices
{
    public interface ICommand
    {
        object Command { get; set; }
        object Data { get; set; }
    }
}
