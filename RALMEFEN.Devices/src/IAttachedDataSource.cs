/*
 * Data source attached to a device that can read its own configuration.
 */
namespace RALMEFEN.Devices
{
    public interface IAttachedDataSource : IDeviceDescription
    {
        string Name { get; }
        IDeviceConfiguration ReadConfiguration();
    }
}
