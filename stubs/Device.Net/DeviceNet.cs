// Stand-in for the Device.Net library (USB/HID device access), which no registry serves.
// Only the members RALMEFEN.Communication.HidCommunication calls. No factory is registered
// here, so GetDevice finds no device and the caller reports "Cannot find the device".
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Device.Net
{
    public enum DeviceType
    {
        Hid,
        Usb,
        SerialPort
    }

    public interface ILogger
    {
    }

    public interface ITracer
    {
    }

    public class DebugLogger : ILogger
    {
    }

    public class DebugTracer : ITracer
    {
    }

    public struct ReadResult
    {
        public byte[] Data { get; set; }
    }

    public interface IDevice : System.IDisposable
    {
        bool IsInitialized { get; }

        Task InitializeAsync();

        Task<ReadResult> ReadAsync();

        Task WriteAsync(byte[] data);

        void Close();
    }

    public interface IDeviceFactory
    {
        DeviceType DeviceType { get; }

        IDevice GetDevice(ConnectedDeviceDefinition deviceDefinition);
    }

    public class ConnectedDeviceDefinition
    {
        public ConnectedDeviceDefinition(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; }

        public DeviceType? DeviceType { get; set; }

        public uint? VendorId { get; set; }

        public uint? ProductId { get; set; }
    }

    public class DeviceManager
    {
        public static DeviceManager Current { get; } = new DeviceManager();

        public List<IDeviceFactory> DeviceFactories { get; } = new List<IDeviceFactory>();

        public IDevice GetDevice(ConnectedDeviceDefinition deviceDefinition)
        {
            foreach (var factory in DeviceFactories)
            {
                if (factory.DeviceType == deviceDefinition.DeviceType)
                {
                    return factory.GetDevice(deviceDefinition);
                }
            }

            return null;
        }
    }
}

namespace Hid.Net.Windows
{
    using Device.Net;

    public static class WindowsHidDeviceFactory
    {
        /// <summary>
        /// Windows HID access is not available here: nothing is added to the device manager.
        /// </summary>
        public static void Register(ILogger logger, ITracer tracer)
        {
        }
    }
}
