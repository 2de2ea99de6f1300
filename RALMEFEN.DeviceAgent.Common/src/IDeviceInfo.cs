/*
 * Read-only view of a device's identity and attached sources, with T as the type of the attached
 * entries.
 */
using RALMEFEN.Devices;

namespace RALMEFEN.DeviceAgent.Common
{
    public interface IDeviceInfo<T>
    {
        string Name { get; }
        string Model { get; }
        string SerialNo { get; }
        bool IsActive { get; }
        T[] AttachedDataSources { get; }
        IDevice Device { get; }
    }
}
