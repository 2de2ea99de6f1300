using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Exception;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// A test the gauge runs in stages. Start zeroes the device when a data source is set to zero
    /// at the beginning (or is the one channel zeroed), drives a stand in the TcmMode direction,
    /// and from the start condition on marks the readings as drive readings relative to the first
    /// of them. It reports the drive limit (and, with UseGaugeStopCondition, stops there) and a
    /// break: a fall from the peak by ChangeValue once the peak has passed the threshold; the
    /// stages' AutoDetectionEnabled tells the sink whether the gauge detected them.
    /// </summary>
    public abstract class DfTestBase : ICloneable
    {
        private ExtendedMeasuringDeviceBase _device;
        private IReadingPacket _driveOffset;
        private bool _started;
        private bool _paused;
        private bool _limitReported;
        private bool _breakReported;
        private double _peak;

        protected DfTestBase(DataSourceDescriptor[] dataSources)
        {
            var main = dataSources?.FirstOrDefault(p => p.IsPrimaryLoad) ?? dataSources?.FirstOrDefault(p => p.QuantityType != EQuantity.Time);
            ZeroStage = new MtmStageInitializeZero { IsEnabled = true };
            StartStage = new MtmStageStartCondition(main, DataSourceToMtmParameter(main, null), new MtmSpeedParameter(Amount.DefualtOne(SpeedUnits.InchPerMinute)));
            LimitStage = new MtmStageMachineDrive { DriveLimit = { DataSource = main, Limit = DataSourceToMtmParameter(main, null) } };
            BreakStage = new MtmDetectorChange(main, DataSourceToMtmParameter(main, null), MtmDetectorChange.EChangeType.Percentage, new MtmUnitlessParameter(new Amount(50)));
        }

        public DataSourceDescriptor[] ExecutionDataSources { get; set; }
        public bool UseGaugeStopCondition { get; set; }

        /// <summary>
        /// Readings a second while the test runs; 0 keeps the collection rate the device has.
        /// </summary>
        public int DataRate { get; set; }

        /// <summary>
        /// Stand direction: an enum whose value 0 means up (tension), any other down.
        /// </summary>
        public Enum TcmMode { get; set; }

        public MtmStageInitializeZero ZeroStage { get; private set; }
        public MtmStageStartCondition StartStage { get; private set; }
        public MtmStageMachineDrive LimitStage { get; private set; }
        public MtmDetectorChange BreakStage { get; private set; }

        private DataSourceMeasurement Measurement => _device.Measurement as DataSourceMeasurement;

        /// <summary>
        /// A stage parameter for the data source: the value as it is when its unit suits the data
        /// source, else the same number in the data source's unit (zero when there is no value).
        /// </summary>
        public static MtmParameter DataSourceToMtmParameter(DataSourceDescriptor dataSource, Amount value)
        {
            if (dataSource?.Unit == null || dataSource.Unit == Unit.None)
                return new MtmUnitlessParameter(value ?? new Amount(0));
            if (value == null)
                return new MtmParameter(Amount.Zero(dataSource.Unit));
            return new MtmParameter(value.Unit.IsCompatibleTo(dataSource.Unit) ? value : new Amount(value.Value, dataSource.Unit));
        }

        /// <summary>
        /// Takes the device the test runs on and sends it the setup stages (only the given one,
        /// if any). Throws DataSourceException when the device lacks a data source of the test.
        /// </summary>
        public void Configure(ExtendedMeasuringDeviceBase device, MtmStage stage = null)
        {
            var missing = (ExecutionDataSources ?? new DataSourceDescriptor[0])
                .Where(p => p.QuantityType != EQuantity.Time && !device.Quantities.Contains(p.QuantityType)).ToArray();
            if (missing.Any())
                throw new DataSourceException($"{device.Name} has no {string.Join(", ", missing.Select(p => p.Name))} data source.");
            _device = device;
            ConfigureStages(stage);
        }

        protected virtual void ConfigureStages(MtmStage stage)
        {
        }

        protected ExtendedMeasuringDeviceBase Device => _device;

        public void Start()
        {
            _started = !StartStage.IsEnabled;
            _paused = _limitReported = _breakReported = false;
            _driveOffset = null;
            _peak = 0;
            if (ZeroStage.IsEnabled && ZeroStage.DataSources.Values.Any(p => p == EZero.Beginning || p == EZero.BothEnds || p == EZero.Enabled))
                _device.Zero();
            Measurement.Test = this;
            Drive();
            if (DataRate > 0)
                Measurement.StartDataCollection(1000.0 / DataRate);
        }

        public void Stop()
        {
            if (Measurement.Test == this)
                Measurement.Test = null;
            if (_device is TCMDevice tcm)
                tcm.StopJog();
        }

        public void Pause()
        {
            _paused = true;
            if (_device is TCMDevice tcm)
                tcm.StopJog();
        }

        public void Resume()
        {
            _paused = false;
            Drive();
        }

        private void Drive()
        {
            if (_device is TCMDevice tcm)
                tcm.Jog(TcmMode == null || Convert.ToInt32(TcmMode) == 0 ? EJog.Up : EJog.Down, StartStage.Speed.Value);
        }

        /// <summary>
        /// Marks a reading of the running test: a drive reading once the start condition is met,
        /// unless the test is paused.
        /// </summary>
        internal void OnReading(StagedReadingPacket packet)
        {
            if (_paused)
                return;
            _started = _started || Value(packet, StartStage.DataSource, StartStage.Value.Value) >= Math.Abs(StartStage.Value.Value.Value);
            if (!_started)
                return;
            _driveOffset ??= packet;
            packet.IsDriveReading = true;
            packet.DriveOffset = _driveOffset;
        }

        /// <summary>
        /// Reports the drive limit and a break of a drive reading the sink has received.
        /// </summary>
        internal void Detect(StagedReadingPacket packet)
        {
            var sink = Measurement.MeasuringEventSink as IForceMeasuringEvents;
            if (!packet.IsDriveReading || sink == null)
                return;

            var limit = LimitStage.DriveLimit;
            if (!_limitReported && LimitStage.IsEnabled && Value(packet, limit.DataSource, limit.Limit.Value) >= Math.Abs(limit.Limit.Value.Value))
            {
                _limitReported = true;
                sink.OnLimitReached(packet, limit.AutoDetectionEnabled);
                if (UseGaugeStopCondition)
                {
                    Stop();
                    sink.OnTestAutoStopped();
                }
            }

            if (!_breakReported && BreakStage.IsEnabled && IsBreak(packet))
            {
                _breakReported = true;
                sink.OnBreakDetected(_peak < 0 ? EPeak.Compression : EPeak.Tension, packet, BreakStage.AutoDetectionEnabled);
            }
        }

        private bool IsBreak(StagedReadingPacket packet)
        {
            var threshold = BreakStage.Threshold.Value;
            var value = Signed(packet, BreakStage.DataSource, threshold);
            if (value == null)
                return false;
            if (Math.Abs(value.Value) > Math.Abs(_peak))
                _peak = value.Value;
            if (Math.Abs(_peak) < Math.Abs(threshold.Value))
                return false;
            var drop = Math.Abs(_peak) - Math.Abs(value.Value);
            var change = BreakStage.ChangeValue.Value;
            return BreakStage.ChangeType == MtmDetectorChange.EChangeType.Percentage
                ? drop >= Math.Abs(_peak) * change.Value / 100
                : drop >= Math.Abs(change.Unit.IsCompatibleTo(threshold.Unit) ? change.ConvertedTo(threshold.Unit).Value : change.Value);
        }

        /// <summary>
        /// The reading of a data source in the unit of the amount it is compared with (size only);
        /// -1 when the packet has no such reading.
        /// </summary>
        private double Value(StagedReadingPacket packet, DataSourceDescriptor dataSource, Amount comparedWith)
            => Signed(packet, dataSource, comparedWith) is double value ? Math.Abs(value) : -1;

        private double? Signed(StagedReadingPacket packet, DataSourceDescriptor dataSource, Amount comparedWith)
        {
            if (dataSource == null || !packet.Readings.TryGetValue(_device.Identifier(dataSource.QuantityType), out var reading) || reading == null)
                return null;
            return reading.Unit.IsCompatibleTo(comparedWith.Unit) ? reading.ConvertedTo(comparedWith.Unit).Value : reading.Value;
        }

        public virtual object Clone()
        {
            var clone = (DfTestBase)MemberwiseClone();
            clone.ZeroStage = ZeroStage.Clone();
            clone.StartStage = (MtmStageStartCondition)StartStage.CloneStage();
            clone.LimitStage = (MtmStageMachineDrive)LimitStage.CloneStage();
            clone.BreakStage = (MtmDetectorChange)BreakStage.CloneStage();
            clone._device = null;
            return clone;
        }
    }
}
