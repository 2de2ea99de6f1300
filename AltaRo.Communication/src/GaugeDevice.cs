/*
 * Wraps a measuring device found on a port, together with its data source descriptor and the
 * device record reported by an external agent service. Before using a device that belongs to a
 * primary extension, callers request access and later release it. Both calls go through
 * ApiRequest, posting or deleting an Access message that names the running application and the
 * device. ComlessGaugeDevice has no port and is used to build simulation devices.
 * SerialPortGaugeDevice holds serial line settings and can rebuild its Device from the reported
 * device type.
 */
using System;
using System.IO.Ports;
using AltaRo.Communication.WebApi;
using NLog;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.DF2;
using RALMEFEN.Communication;
using RALMEFEN.Devices;
using RALMEFEN.Test.Common;

namespace AltaRo.Communication
{
    [Serializable]
    public abstract class GaugeDevice : ICloneable
    {
        public DataSourceDescriptor DataSource { get; internal set; }

        protected GaugeDevice(string portName, string deviceName)
        {
            Address = portName;
            DeviceName = deviceName;
        }

        public bool IsActual => !Device.IsSimulatedDevice;

        public bool IsDf2 => Device is Df2Device;

        public bool IsDf3 => Device is Df3Device;

        public bool IsTCM => Device is TCMDevice;

        public ExtendedMeasuringDeviceBase Device { get; internal set; }

        public DeviceInfo DeviceInfo { get; internal set; }

        public string DeviceName { get; internal set; }

        public string Address { get; internal set; }

        /// <summary>
        /// Maximum rate by device kind: 1000 for Df3, 250 for TCM and 100 for anything else,
        /// including Df2 and simulated devices.
        /// </summary>
        public int MaxDataRate => Device is Df3Device ? 1000 : Device is TCMDevice ? 250 : 100;

        /// <summary>
        /// A name equal to the port, such as "COM3" on port "COM3", does not count as a name.
        /// </summary>
        public bool HasName => !string.IsNullOrWhiteSpace(DeviceName) && DeviceName != Address;

        public bool HasMeasurementModule => Device != null && Device.Measurement != null;

        protected virtual bool DeviceAccess(bool request)
        {
            // Devices outside a primary extension, or without agent info, need no access grant and
            // succeed at once.
            if (!DataSource.IsPrimaryExtension || DeviceInfo == null)
                return true;

            Logger.Debug((request ? "Requesting" : "Releasing") + $" {DeviceName} access from CYRIVIK Device Agent");
            var result = ApiRequest.GetHttpResponse<Access, AccessResponse>(
                new Access
                {
                    Application = System.Reflection.Assembly.GetEntryAssembly().GetName().Name,
                    Device = DeviceInfo
                },
                request ? ApiRequest.EApiRequest.Post : ApiRequest.EApiRequest.Delete
            );

            if (result == null) Logger.Error($"No response is received. CYRIVIK Device Agent is not running");

            // A missing response yields false here, since DeviceInfo is known to be non-null at
            // this point.
            return result?.IsSuccess ?? DeviceInfo == null;
        }


        public bool RequestAccess() => DeviceAccess(true);

        public bool ReleaseAccess() => DeviceAccess(false);

        #region ICloneable Methods

        /// <summary>
        /// No need to deep copy.
        /// </summary>
        /// <returns></returns>
        public object Clone() => MemberwiseClone();

        #endregion ICloneable Methods

        public override string ToString()
        {         
            return $"Name - {DeviceName}; Type - {DataSource.Name}; Port - {Address}";
        }


        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }

    public class ComlessGaugeDevice : GaugeDevice
    {
        public ComlessGaugeDevice(string deviceName) : base(string.Empty, deviceName) { }

        public static ComlessGaugeDevice GetSimulationDevice(DataSourceDescriptor ds)
        {
            var extDevice = new RALMEFEN.Jallatix.Devices.Simulation.SimulationDevice(ds.QuantityType);

            // The simulation device's own name becomes the device name, and the address stays
            // empty.
            return new ComlessGaugeDevice(extDevice.Name) { Device = extDevice, DataSource = ds };
        }
    }

    public class SerialPortGaugeDevice : GaugeDevice
    {
        public SerialPortGaugeDevice(string portName, string deviceName)
            : base(portName, deviceName)
        {
            // Defaults to 9600 baud, 8 data bits, no parity and one stop bit; Handshake keeps its
            // default enum value.
            Baudrate = 9600;
            StopBits = StopBits.One;
            DataBits = 8;
            Parity = Parity.None;
        }

        public int Baudrate { get; set; }

        public Parity Parity { get; set; }

        public StopBits StopBits { get; set; }

        public int DataBits { get; set; }

        public Handshake Handshake { get; set; }

        internal void UpdateDevice()
        {
            // Matching is exact and case-sensitive, and any other type leaves Device unchanged.
            // Both branches open a COM port connection at Address with UTF-8 text.
            if (DeviceInfo.Type == "TCM")
                Device = new TCMDevice(DeviceInfo.Name, new TCMComCommunication(new ComPortConnection(Address), System.Text.Encoding.UTF8));
            else if (DeviceInfo.Type == "Df3")
                Device = new Df3Device(DeviceInfo.Name, new ComCommunication(new ComPortConnection(Address), System.Text.Encoding.UTF8), null);
        }

        public override string ToString()
        {
            return $"Name - {DeviceName}; Type - {DataSource.Name}; Port - {Address}; Baud - {Baudrate}";
        }
    }
}
