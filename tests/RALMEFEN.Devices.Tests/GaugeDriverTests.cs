using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaugeStandIn;
using RALMEFEN.Communication;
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
        private static ICommunication Link(GaugeHost host) => new TcpIpCommunication(new TcpIpConnection("127.0.0.1", host.Port));

        private class Sink : IForceMeasuringEvents
        {
            public readonly List<IReadingPacket> Readings = new List<IReadingPacket>();
            public IReadingPacket Break;
            public void OnReadingReceived(IReadingPacket[] readings) { lock (Readings) Readings.AddRange(readings); }
            public void OnLimitReached(Amount value) { }
            public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge) { }
            public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge) { if (direction == EPeak.Tension && breakOnGauge) Break = breakValue; }
            public void OnOverloaded() { }
            public void OnTestAutoStopped() { }
            public void OnError(EResponseError error) { }
        }

        [Fact]
        public void Df3Driver_IdentifiesTheGauge_AndReadsItsForceAndPeaks()
        {
            using (var host = new GaugeHost("DF3", "DF3-50N", "N") { SerialNumber = "D3-117" })
            using (var device = new Df3Device(null, Link(host), null))
            {
                device.Connect();
                host.Load = 12.5;
                host.Load = -4;

                Assert.Equal("DF3-50N", device.Name);
                Assert.Equal("D3-117", device.ReadConfiguration().SerialNumber);
                Assert.Equal(ForceUnits.Newton, device.BaseUnit);
                Assert.Equal(-4, device.Measurement.GetCurrentReading().PrimaryLoad.Value);
                var peaks = ((IForceMeasurement)device.Measurement).GetPeakReadings(EPeak.Compression, EPeak.Tension);
                Assert.Equal(new[] { -4f, 12.5f }, peaks.Select(p => p.Reading));
            }
        }

        [Fact]
        public void Stand_IsZeroed_Jogs_AndReturnsToZero_AndRefusesToJogBeforeActivation()
        {
            using (var host = new GaugeHost("TCM", "TCM-1", "mm"))
            using (var stand = new TCMDevice("stand", Link(host)))
            {
                stand.Connect();
                Assert.Throws<CommandException>(() => stand.Jog(EJog.Up));

                host.Load = 3;
                stand.Activate();
                stand.Measurement.ResetReading();
                Assert.Equal(0, stand.Measurement.GetCurrentReading().Readings[((int)EQuantity.Force).ToString()].Value);

                stand.Jog(EJog.Up, new Amount(600, SpeedUnits.MilliMeterPerMinute));
                Thread.Sleep(200);
                stand.StopJog();
                Assert.True(stand.Measurement.GetCurrentReading().PrimaryExtension.Value > 0);

                stand.ReturnToZero();
                Assert.Equal(0, host.Position);
            }
        }

        [Fact]
        public void SimulationDevice_ReplaysTheReadingsFileThroughTheMeasurementEvents()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "run.csv"), "Time,Force\n0,1.5\n100,2.5\n");
            var device = new SimulationDevice(EQuantity.Force);
            var sink = new Sink();
            device.SetParameters(folder, new Dictionary<string, Unit> { { "Time", TimeUnits.MilliSecond }, { "Force", ForceUnits.Newton } });
            var measurement = (IForceMeasurement)device.Measurement;
            measurement.MeasuringEventSink = sink;
            measurement.CollectionMode = ECollectionMode.Collection;

            measurement.StartDataCollection(10);
            SpinWait.SpinUntil(() => { lock (sink.Readings) return sink.Readings.Count >= 3; }, 5000);
            measurement.StopDataCollection();

            var readings = sink.Readings.Take(3).ToArray();
            Assert.Equal(new[] { 1.5, 2.5, 1.5 }, readings.Select(p => p.PrimaryLoad.Value));
            Assert.Equal(new[] { 0.0, 100, 0 }, readings.Select(p => p.Time.Value));
            Assert.True(readings.All(p => (bool)((StagedReadingPacket)p).Tag));
            Directory.Delete(folder, true);
        }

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
            var device = Replay("1", "3", "5", "3", "2");
            var sink = new Sink();
            var measurement = (IForceMeasurement)device.Measurement;
            measurement.MeasuringEventSink = sink;
            measurement.CollectionMode = ECollectionMode.Collection;
            var load = RALMEFEN.Test.Common.DataSourceDescriptor.PrimaryLoad;
            var test = new Df3Test(new[] { load }) { ExecutionDataSources = new[] { load } };
            test.StartStage.IsEnabled = true;
            test.StartStage.Value.Value = new Amount(2, ForceUnits.Newton);
            test.BreakStage.IsEnabled = test.BreakStage.AutoDetectionEnabled = true;
            test.BreakStage.Threshold.Value = new Amount(4, ForceUnits.Newton);

            test.Configure(device);
            test.Start();
            measurement.StartDataCollection(10);
            SpinWait.SpinUntil(() => sink.Break != null, 5000);
            measurement.StopDataCollection();
            test.Stop();

            var drive = sink.Readings.Take(5).Cast<StagedReadingPacket>().ToArray();
            Assert.Equal(new[] { false, true, true, true, true }, drive.Select(p => p.IsDriveReading));
            Assert.Equal(3, drive[4].DriveOffset.PrimaryLoad.Value);
            Assert.Equal(2, sink.Break.PrimaryLoad.Value);

            var torque = new RALMEFEN.Test.Common.DataSourceDescriptor(RALMEFEN.Test.Common.EDataSource.Primary, EQuantity.Torque);
            Assert.Throws<DataSourceException>(() => new Df3Test(new[] { torque }) { ExecutionDataSources = new[] { torque } }.Configure(device));
        }

        // A stage value keeps its amount while it suits the data source, and becomes the same
        // number in the data source's unit when the source changes kind (force to torque).
        [Fact]
        public void StageParameter_FollowsTheDataSourceUnit()
        {
            var torque = new RALMEFEN.Test.Common.DataSourceDescriptor(RALMEFEN.Test.Common.EDataSource.Primary, EQuantity.Torque);
            var threshold = new Amount(5, ForceUnits.KiloNewton);

            Assert.Same(threshold, DfTestBase.DataSourceToMtmParameter(RALMEFEN.Test.Common.DataSourceDescriptor.PrimaryLoad, threshold).Value);
            Assert.Equal(new Amount(5, torque.Unit), DfTestBase.DataSourceToMtmParameter(torque, threshold).Value);
        }

        [Fact]
        public async Task Scan_WithNoGaugePresent_FindsNone()
        {
            Assert.Empty(await new Df3Scanner().ScanDevicesAsync());
        }
    }
}
