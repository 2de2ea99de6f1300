/*
 * Plain mutable ICommand holding an untyped command and its untyped payload.
 */
namespace RALMEFEN.Devices
{
    public class DeviceCommand : ICommand
    {
        public object Command { get; set; }
        public object Data { get; set; }
    }
}
