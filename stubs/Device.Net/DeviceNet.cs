// Stand-in for the Device.Net library (USB/HID device access), which no registry serves.
// Only the members RALMEFEN.Communication.HidCommunication calls. No HID access is registered
// here, so GetDevice finds no device and the caller reports "Cannot find the device".
using System.Threading.Tasks;

namespace Device.Net
{
    public enum DeviceType
    {
        Hid
    }

    public class DebugLogger
    {
    }

    public class DebugTracer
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

        public IDevice GetDevice(ConnectedDeviceDefinition deviceDefinition)
        {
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
        public static void Register(DebugLogger logger, DebugTracer tracer)
        {
        }
    }
}
