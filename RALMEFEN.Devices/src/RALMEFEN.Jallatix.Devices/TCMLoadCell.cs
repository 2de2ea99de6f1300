using System;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// Load cell of a TCM stand, attached to it as the primary load source. Its force comes in
    /// the stand's readings, so it shares the stand's model, link state and measurement; its name
    /// and serial number are the stand's marked as its load cell's, so it is a source of its own.
    /// </summary>
    public class TCMLoadCell : IExtendedMeasuringDevice, IAttachedDataSource
    {
        private readonly TCMDevice _stand;

        internal TCMLoadCell(TCMDevice stand)
        {
            _stand = stand;
        }

        public string Name => $"{_stand.Name} load cell";
        public bool IsActive => _stand.IsActive;
        public bool IsEnabled { get; set; } = true;
        public IAttachedDataSource[] AttachedDataSources => null;
        public string Id => SerialNumber;
        public EDataSource DataSourceType => _stand.DataSourceType;
        public Unit BaseUnit => ForceUnits.Newton;
        public IMeasurement Measurement => _stand.Measurement;
        public string Model => _stand.Model;
        public string SerialNumber => $"{_stand.SerialNumber}-LC";
        public string Unit => BaseUnit.Symbol;

        public event EventHandler Disconnected
        {
            add => _stand.Disconnected += value;
            remove => _stand.Disconnected -= value;
        }

        public IDeviceConfiguration ReadConfiguration() => _stand.ReadConfiguration();
    }
}
