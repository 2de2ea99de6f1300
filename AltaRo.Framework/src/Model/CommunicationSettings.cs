using AltaRo.Common;
using AltaRo.Communication;
using System;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Gauge communication settings
    /// </summary>
    public class CommunicationSettings : ExtendedViewModelBase, ICloneable, IAppSerialize
    {
        /// <summary>
        /// Communication type to support <see cref="ECommunication"/>
        /// </summary>
        private ECommunication _communicationType;
        /// <summary>
        /// Gauge used by tests
        /// </summary>
        private AltaRo.Communication.GaugeDevice _gauge;
        /// <summary>
        /// Communication mode uses <see cref="ECommunication">ECommunication</see>
        /// </summary>
        public ECommunication CommunicationType
        {
            get => _communicationType;
            set
            {
                SetProperty(ref _communicationType, value, nameof(CommunicationType));
            }
        }

        public AltaRo.Communication.GaugeDevice Gauge
        {
            get => _gauge;
            set
            {
                SetProperty(ref _gauge, value, nameof(Gauge));
            }
        }

        /// <summary>
        /// GET: Returns the settings for the communication device, null if not initialized
        /// </summary>
        public GaugeDevice CurrentDevice
        {
            get => _gauge;
            internal set
            {
                // The setter casts to SerialPortGaugeDevice, so any other device type throws
                // InvalidCastException.
                _gauge = (SerialPortGaugeDevice)value;
            }
        }

        /// <inheritdoc />
        public object Clone()
        {
            // MemberwiseClone copies the fields; the gauge is then cloned separately so the copy
            // does not share the device object.
            var clone = MemberwiseClone() as CommunicationSettings;
            clone.Gauge = clone.Gauge?.Clone() as AltaRo.Communication.GaugeDevice;
            return clone;
        }

        /// <summary>
        /// Saves Communication settings
        /// </summary>
        public void Save(ApplicationSettingsBase settings)
        {
            var sett = (Properties.Settings)settings;
            sett.CommunicationType = CommunicationType;
            // Baud rate and port are saved only for a serial gauge; for other gauges only the
            // communication type is saved.
            if (_gauge is SerialPortGaugeDevice)
            {
                sett.DefaultBaudrate = ((SerialPortGaugeDevice)_gauge).Baudrate;
                sett.SerialPort = _gauge.Address;
            }
        }

        /// <summary>
        /// Loads Communication settings
        /// </summary>
        public void Load(ApplicationSettingsBase settings)
        {
            var sett = (Properties.Settings)settings;
            // The backing field is set directly, so no property-changed notification is raised on
            // load.
            _communicationType = sett.CommunicationType;
            if (_gauge is SerialPortGaugeDevice serialGauge)
            {
                // Only the baud rate is read back into an existing serial gauge; the saved port is
                // not loaded, and nothing is created when no gauge is set.
                serialGauge.Baudrate = sett.DefaultBaudrate;
            }
        }
    }
}
