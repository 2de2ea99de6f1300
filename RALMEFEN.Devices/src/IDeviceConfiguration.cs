/*
 * Device description plus firmware version and named properties, which can be read or set by name
 * and then saved.
 */
namespace RALMEFEN.Devices
{
    public interface IDeviceConfiguration : IDeviceDescription
    {
        string FirmwareVersion { get; }
        IProperty[] Properties { get; }
        IProperty this[string name] { get; set; }
        void Save();
    }
}
