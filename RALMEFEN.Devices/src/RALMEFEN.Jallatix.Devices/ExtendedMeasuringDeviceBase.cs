using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RALMEFEN.Communication;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Exception;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// Base of the gauges and the test stand. Commands go out as text lines through the
    /// communication; each gets one reply line, and a reply starting with "ERR" is a refusal.
    /// Connect identifies the device ("ID?" answers family,model,serial,firmware,unit); readings,
    /// peaks and zero go through the same exchange.
    /// </summary>
    public abstract class ExtendedMeasuringDeviceBase : MeasuringDeviceBase, IExtendedMeasuringDevice, IAttachedDataSource
    {
        private readonly object _exchange = new object();
        private readonly StringBuilder _received = new StringBuilder();

        protected ExtendedMeasuringDeviceBase(string name, ICommunication communication, IMeasurement measurement)
            : base(communication, measurement ?? new DataSourceMeasurement())
        {
            Name = name;
            IsEnabled = true;
            DataSourceType = EDataSource.Primary;
            if (Measurement is DataSourceMeasurement dataSourceMeasurement)
                dataSourceMeasurement.Device = this;
        }

        public virtual bool IsSimulatedDevice => false;
        public bool IsActive { get; protected set; }
        public bool IsEnabled { get; set; }
        public string Model { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string Unit => BaseUnit?.Symbol;
        public string FirmwareVersion { get; protected set; }

        public event EventHandler Disconnected;

        /// <summary>
        /// Type of the device's own readings, from its base unit.
        /// </summary>
        protected internal EQuantity Quantity => BaseUnit.UnitType.FromUnitType();

        /// <summary>
        /// Quantities the device's readings carry.
        /// </summary>
        protected internal virtual IEnumerable<EQuantity> Quantities => new[] { Quantity };

        /// <summary>
        /// Readings key of a quantity of this device.
        /// </summary>
        protected internal string Identifier(EQuantity quantity) => $"{(int)DataSourceType + (int)quantity}";

        public override void Connect()
        {
            base.Connect();
            Flush();
            var identity = Exchange("ID?").Split(',');
            if (identity.Length < 5 || !string.Equals(identity[0], Type, StringComparison.OrdinalIgnoreCase))
                throw new CommandException("ID?", string.Join(",", identity));
            Model = identity[1];
            SerialNumber = identity[2];
            FirmwareVersion = identity[3];
            BaseUnit = UnitManager.GetUnitBySymbol(identity[4]);
            Id = SerialNumber;
            Name ??= Model;
            IsActive = true;
        }

        public override void Disconnect()
        {
            Measurement.StopDataCollection();
            base.Disconnect();
        }

        /// <summary>
        /// The link was lost: collection stops and listeners hear of it.
        /// </summary>
        protected internal void OnDisconnected()
        {
            Measurement.StopDataCollection();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        public override IDeviceConfiguration ReadConfiguration() => new GaugeConfiguration(this);

        internal void Flush()
        {
            lock (_exchange)
            {
                _received.Clear();
                _communication?.Flush();
            }
        }

        /// <summary>
        /// Sends a command line and returns the reply line; a refusal throws CommandException.
        /// </summary>
        protected internal string Exchange(string command)
        {
            lock (_exchange)
            {
                _communication.WriteLine(command);
                var response = Read();
                if (response.StartsWith("ERR", StringComparison.OrdinalIgnoreCase))
                    throw new CommandException(command, response);
                return response;
            }
        }

        /// <summary>
        /// Next non-empty reply line (a line ends at CR or LF), without NUL padding.
        /// </summary>
        public override string Read()
        {
            lock (_exchange)
            {
                while (true)
                {
                    var end = _received.ToString().IndexOfAny(new[] { '\r', '\n' });
                    if (end < 0)
                    {
                        var text = _communication.Read();
                        if (text.Length == 0)
                            throw new System.IO.IOException($"{_communication.Connection?.Connection} closed the connection.");
                        _received.Append(text);
                        continue;
                    }

                    var line = _received.ToString(0, end).Trim('\0', ' ');
                    _received.Remove(0, end + 1);
                    if (line.Length > 0)
                        return line;
                }
            }
        }

        private static string ToText(ICommand command) => command.Data == null ? $"{command.Command}" : $"{command.Command} {command.Data}";

        public override IResponse Read(ICommand command) => new DeviceResponse(Exchange(ToText(command)), command);

        public override IResponse ReadLine(ICommand command) => Read(command);

        public override void Write(ICommand command) => _communication.Write(ToText(command));

        public override void WriteLine(ICommand command) => _communication.WriteLine(ToText(command));

        protected static double ParseNumber(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        protected static string FormatNumber(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// The device's present values ("READ?" answers one value, or a stand position and load),
        /// keyed by data source.
        /// </summary>
        protected internal virtual IEnumerable<KeyValuePair<string, Amount>> ReadValues()
        {
            var values = Exchange("READ?").Split(',').Select(ParseNumber).ToArray();
            yield return new KeyValuePair<string, Amount>(Identifier(Quantity), new Amount(values[0], BaseUnit));
            if (values.Length > 1)
                yield return new KeyValuePair<string, Amount>(Identifier(EQuantity.Force), new Amount(values[1], ForceUnits.Newton));
        }

        /// <summary>
        /// Zeroes the device's reading.
        /// </summary>
        protected internal virtual void Zero() => Exchange("ZERO");

        /// <summary>
        /// A peak register ("PEAK? T" or "PEAK? C" answers the peak and, from a stand, the
        /// extension at the peak).
        /// </summary>
        protected internal virtual PeakReading ReadPeak(EPeak peak)
        {
            var values = Exchange(peak == EPeak.Tension ? "PEAK? T" : "PEAK? C").Split(',').Select(ParseNumber).ToArray();
            return new PeakReading(Identifier(Quantity), new Amount(values[0], BaseUnit),
                values.Length > 1 ? new Amount(values[1], LengthUnits.MilliMeter) : null);
        }

        /// <summary>
        /// Whether the gauge is in normal polarity, the one for compression tests ("POL?" answers 1
        /// or 0).
        /// </summary>
        protected internal virtual bool ReadPolarity() => Exchange("POL?") == "1";

        /// <summary>
        /// Sets the reading filter of the gauge.
        /// </summary>
        protected internal virtual void SetFilter(EFilter option, int value) => Exchange($"FILTER {(int)option} {value}");
    }
}
