/*
 * Drives a Df3Test against a simulated force device that replays a stored file. It checks which
 * readings count as drive readings, the offset those readings carry and the break the gauge
 * reports. It also checks that a test needing torque cannot be configured on a force-only device.
 * Sink collects every reading and keeps the tension break reported on the gauge, which the test
 * polls to know when to stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Exception;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Jallatix.Devices.Simulation;
using StandardUnits;
using TypedUnits;
using Xunit;

namespace RALMEFEN.Devices.Tests
{
    public class GaugeDriverTests
    {
        private class Sink : IForceMeasuringEvents
        {
            public readonly List<IReadingPacket> Readings = new List<IReadingPacket>();
            public IReadingPacket Break;
            /// <summary>
            /// Readings are added under a lock because they arrive from the collection while the
            /// test thread waits on Break.
            /// </summary>
            public void OnReadingReceived(IReadingPacket[] readings) { lock (Readings) Readings.AddRange(readings); }
            public void OnLimitReached(Amount value) { }
            public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge) { }
            /// <summary>
            /// Only a tension break detected on the gauge is kept, and other breaks are ignored.
            /// </summary>
            public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge) { if (direction == EPeak.Tension && breakOnGauge) Break = breakValue; }
            public void OnOverloaded() { }
            public void OnTestAutoStopped() { }
            public void OnError(EResponseError error) { }
        }

        /// <summary>
        /// Writes the lines to run.txt and maps the Force column to newtons. The folder is deleted
        /// right after SetParameters, so the replay relies on the readings having been taken in by
        /// then.
        /// </summary>
        private static SimulationDevice Replay(params string[] lines)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "run.txt"), lines);
            var device = new SimulationDevice(EQuantity.Force);
            device.SetParameters(folder, new Dictionary<string, Unit> { { "Force", ForceUnits.Newton } });
            Directory.Delete(folder, true);
            return device;
        }

        // A test run records only drive readings: those from the start condition on, measured
        // from the first of them; the gauge reports a break once the load has passed the
        // threshold and fallen from its peak by the set share.
        [Fact]
        public void GaugeTest_CountsReadingsFromTheStartCondition_AndDetectsTheBreak()
        {
            // The replayed loads are 1, 3, 5, 3 and 2 N.
            var device = Replay("1", "3", "5", "3", "2");
            var sink = new Sink();
            var measurement = (IForceMeasurement)device.Measurement;
            measurement.MeasuringEventSink = sink;
            // The collection mode is set before the test is configured and started.
            measurement.CollectionMode = ECollectionMode.Collection;
            var load = RALMEFEN.Test.Common.DataSourceDescriptor.PrimaryLoad;
            var test = new Df3Test(new[] { load }) { ExecutionDataSources = new[] { load } };
            test.StartStage.IsEnabled = true;
            // With a start condition of 2 N, the first reading (1) is not a drive reading and the
            // readings from 3 onward are.
            test.StartStage.Value.Value = new Amount(2, ForceUnits.Newton);
            test.BreakStage.IsEnabled = test.BreakStage.AutoDetectionEnabled = true;
            // The peak of 5 passes the 4 N threshold, and the break is expected at the last
            // reading, 2.
            test.BreakStage.Threshold.Value = new Amount(4, ForceUnits.Newton);

            // The order matters: configure, start the test, start collection, wait up to 5 s for
            // the break, then stop collection before stopping the test.
            test.Configure(device);
            test.Start();
            measurement.StartDataCollection(10);
            SpinWait.SpinUntil(() => sink.Break != null, 5000);
            measurement.StopDataCollection();
            test.Stop();

            // The first five readings are the replayed lines, read as staged packets.
            var drive = sink.Readings.Take(5).Cast<StagedReadingPacket>().ToArray();
            Assert.Equal(new[] { false, true, true, true, true }, drive.Select(p => p.IsDriveReading));
            // The last reading's DriveOffset is 3, the load of the first drive reading.
            Assert.Equal(3, drive[4].DriveOffset.PrimaryLoad.Value);
            Assert.Equal(2, sink.Break.PrimaryLoad.Value);

            var torque = new RALMEFEN.Test.Common.DataSourceDescriptor(RALMEFEN.Test.Common.EDataSource.Primary, EQuantity.Torque);
            // A test that needs a torque source throws DataSourceException when configured on this
            // force device.
            Assert.Throws<DataSourceException>(() => new Df3Test(new[] { torque }) { ExecutionDataSources = new[] { torque } }.Configure(device));
        }
    }
}
