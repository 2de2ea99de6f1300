using System;
using RALMEFEN.Devices;

namespace RALMEFEN.Jallatix.Devices.Interfaces
{
    /// <summary>
    /// A gauge or one of its attached data sources. An inactive device is left out of the data
    /// source list, though its attached sources are still listed.
    /// </summary>
    public interface IExtendedMeasuringDevice : IMeasuringDevice
    {
        string Name { get; }
        bool IsActive { get; }
        bool IsEnabled { get; set; }
        IAttachedDataSource[] AttachedDataSources { get; }
        event EventHandler Disconnected;
    }
}
