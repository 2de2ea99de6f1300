/*
 * Holds a snapshot of the identity a device read in Connect, as four constant properties. The
 * indexer finds a property by name or swaps it into a new array, and Save sends nothing.
 */
using System.Linq;
using RALMEFEN.Devices;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// What a device reported when it was identified; the properties are constants, so Save has
    /// nothing to send.
    /// </summary>
    public class GaugeConfiguration : IDeviceConfiguration
    {
        public GaugeConfiguration(ExtendedMeasuringDeviceBase device)
        {
            // The values are copied now, so a later reconnection that changes the device leaves
            // this configuration as it was.
            Model = device.Model;
            SerialNumber = device.SerialNumber;
            Unit = device.Unit;
            FirmwareVersion = device.FirmwareVersion;
            Properties = new IProperty[]
            {
                new DeviceProperty(nameof(Model), Model, isConstant: true),
                new DeviceProperty(nameof(SerialNumber), SerialNumber, isConstant: true),
                new DeviceProperty(nameof(Unit), Unit, isConstant: true),
                new DeviceProperty(nameof(FirmwareVersion), FirmwareVersion, isConstant: true)
            };
        }

        public string Model { get; }
        public string SerialNumber { get; }
        public string Unit { get; }
        public string FirmwareVersion { get; }
        public IProperty[] Properties { get; private set; }

        public IProperty this[string name]
        {
            // Returns null when no property has that name.
            get => Properties.FirstOrDefault(p => p.Name == name);
            // Replaces every property with that name; an unknown name changes nothing.
            set => Properties = Properties.Select(p => p.Name == name ? value : p).ToArray();
        }

        public void Save()
        {
        }
    }
}
