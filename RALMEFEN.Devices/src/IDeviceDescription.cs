/*
 * Model, serial number and unit shared by devices, data sources and configurations.
 */
namespace RALMEFEN.Devices
{
    public interface IDeviceDescription
    {
        string Model { get; }
        string SerialNumber { get; }
        string Unit { get; }
    }
}
