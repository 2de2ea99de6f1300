/*
 * Configuration that can also set the serial number and model, and that exposes a factory test.
 */
namespace RALMEFEN.Devices.Factory
{
    public interface IFactoryConfiguration: IDeviceConfiguration, IDeviceDescription
    {
        bool SetSerialNumber(string serialNumber);

        bool SetModel(string model);

        IFactoryTest Test { get; }
    }
}
