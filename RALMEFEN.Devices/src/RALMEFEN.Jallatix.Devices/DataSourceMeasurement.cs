using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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
    /// Readings of one device. A reading without a time of its own carries the time since the
    /// measurement was last reset.
    /// In Collection mode, StartDataCollection reads the device at the interval and hands each
    /// reading to the running test and to the event sink. A refused read is reported to the sink
    /// as an error; a lost link stops collection and disconnects the device.
    /// </summary>
    public class DataSourceMeasurement : IForceMeasurement
    {
        private readonly Stopwatch _time = Stopwatch.StartNew();
        private Timer _timer;
        private int _reading;

        internal ExtendedMeasuringDeviceBase Device { get; set; }

        /// <summary>
        /// The test running on the device, which marks the readings of its stages.
        /// </summary>
        internal DfTestBase Test { get; set; }

        public bool IsPrimary => Device.DataSourceType == EDataSource.Primary;

        public ECollectionMode CollectionMode { get; set; }

        public IMeasuringEvents MeasuringEventSink { get; set; }

        public bool IsNormalPolarity => Device.ReadPolarity();

        public Amount GetCurrentReading(string dsName) => GetCurrentReading().Readings.TryGetValue(dsName, out var amount) ? amount : null;

        public IReadingPacket GetCurrentReading()
        {
            var values = Device.ReadValues().ToList();
            var timeIdentifier = Device.Identifier(EQuantity.Time);
            if (values.All(p => p.Key != timeIdentifier))
                values.Insert(0, new KeyValuePair<string, Amount>(timeIdentifier, new Amount(_time.Elapsed.TotalMilliseconds, TimeUnits.MilliSecond)));
            var packet = new StagedReadingPacket(values) { Tag = Device.IsSimulatedDevice };
            Test?.OnReading(packet);
            return packet;
        }

        public PeakReading[] GetPeakReadings(params EPeak[] peaks) => peaks.Select(Device.ReadPeak).ToArray();

        /// <summary>
        /// Zeroes the reading and restarts the time.
        /// </summary>
        public void Reset()
        {
            ResetReading();
            _time.Restart();
        }

        public void ResetReading() => Device.Zero();

        public void Flush() => Device.Flush();

        public void StartDataCollection(int interval) => StartDataCollection((double)interval);

        public void StartDataCollection(double interval)
        {
            StopDataCollection();
            var period = TimeSpan.FromMilliseconds(Math.Max(1, interval));
            _timer = new Timer(_ => Collect(), null, period, period);
        }

        public void StopDataCollection()
        {
            Interlocked.Exchange(ref _timer, null)?.Dispose();
        }

        /// <summary>
        /// One timer tick; a tick that comes while the previous read still runs is skipped.
        /// </summary>
        private void Collect()
        {
            if (CollectionMode != ECollectionMode.Collection || Interlocked.Exchange(ref _reading, 1) == 1)
                return;
            try
            {
                var packet = (StagedReadingPacket)GetCurrentReading();
                MeasuringEventSink?.OnReadingReceived(new[] { packet });
                Test?.Detect(packet);
            }
            catch (CommandException)
            {
                if (Test != null)
                    (MeasuringEventSink as IForceMeasuringEvents)?.OnError(EResponseError.CommandRefused);
            }
            catch (System.Exception)
            {
                if (_timer != null)
                {
                    if (Test != null)
                        (MeasuringEventSink as IForceMeasuringEvents)?.OnError(EResponseError.NoResponse);
                    Device.OnDisconnected();
                }
            }
            finally
            {
                Interlocked.Exchange(ref _reading, 0);
            }
        }
    }
}
