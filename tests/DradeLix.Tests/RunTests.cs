using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Jallatix.Devices.Interfaces;
using RALMEFEN.Jallatix.Devices.Simulation;
using StandardUnits;
using TypedUnits;
using Xunit;
using static DradeLix.Tests.ProgramDatabase;

namespace DradeLix.Tests
{
    public class RunTests
    {
        /// <summary>
        /// Receives the gauge's events as TestViewModel and TestRecord do: the drive readings
        /// become the run's readings, and a reached limit stops the test.
        /// </summary>
        private class Run : IForceMeasuringEvents
        {
            public DfTestBase Test;
            public readonly List<IGaugeReading> Readings = new List<IGaugeReading>();
            public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();
            public int Received;

            public void OnReadingReceived(IReadingPacket[] readings)
            {
                Interlocked.Add(ref Received, readings.Length);
                lock (Readings)
                    Readings.AddRange(readings.OfType<StagedReadingPacket>().Where(p => p.IsDriveReading).Select(p => new CalculatedGaugeReading(1, p, p.DriveOffset)));
            }

            public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge)
            {
                Test.Stop();
                Stopped.Set();
            }

            public void OnLimitReached(Amount value) { }
            public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge) { }
            public void OnOverloaded() { }
            public void OnTestAutoStopped() { }
            public void OnError(EResponseError error) { }
        }

        /// <summary>TestRecord.WriteReadings: one transaction per batch.</summary>
        private static void Write(ForceTestDataSource dataSource, int runId, IEnumerable<IGaugeReading> readings)
        {
            dataSource.BeginTransaction();
            foreach (var reading in readings)
                Call(dataSource, "SaveTestReading", runId, reading);
            dataSource.CommitTransaction();
        }

        // A run on the simulated gauge (its stored readings replayed, load rising by 2 N) with a
        // stop limit at 5 N records the readings up to the one that reached the limit.
        [Fact]
        public void ARun_IsRecorded_UpToItsStopLimit()
        {
            const string name = "DradeLix.Tests-run";
            var folder = Path.Combine(Path.GetTempPath(), "DradeLix.Tests-simulation");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "readings.csv"), new[] { "Time,Force", "0,0", "10,2", "20,4", "30,6", "40,8", "50,10" });
            var device = new SimulationDevice(EQuantity.Force);
            device.SetParameters(folder, new Dictionary<string, Unit> { { "Time", TimeUnits.MilliSecond }, { "Force", ForceUnits.Newton } });
            var setup = new TestSetupParams(new Df3Test(Sources) { TcmMode = EDirection.Negative }, Sources) { DataRate = 100 };
            setup.StopLimit.IsEnabled = true;
            setup.StopLimit.DriveLimit.AutoDetectionEnabled = true;
            setup.StopLimit.LimitValue.Value = 5;
            var run = new Run { Test = setup.Test };
            var measurement = (IForceMeasurement)device.Measurement;
            measurement.MeasuringEventSink = run;
            measurement.CollectionMode = ECollectionMode.Collection;

            // JallatixGaugeCommunication.Start(test)
            setup.Test.ExecutionDataSources = Sources;
            setup.Test.UseGaugeStopCondition = false;
            setup.Test.Configure(device);
            setup.Test.Start();
            Assert.True(run.Stopped.Wait(5000));
            SpinWait.SpinUntil(() => run.Received >= 8, 5000);
            measurement.StopDataCollection();

            var dataSource = Create(name);
            var runId = AddRun(name, AddTest(name, "Pull", false), 0);
            lock (run.Readings)
                Write(dataSource, runId, run.Readings);
            Assert.Equal(new[] { 0.0, 2, 4, 6 }, Rows(dataSource, "LoadTestReading", runId).Select(p => System.Convert.ToDouble(p["Force"])));
            Assert.Equal(new[] { 0, 10, 20, 30 }, Rows(dataSource, "LoadTestReading", runId).Select(p => System.Convert.ToInt32(p["Time"])));
            dataSource.CloseConnection();
        }

        // Opening a stored test reads its setups, its runs (each with the setup it ran with), their
        // readings, and the load at a run's break time.
        [Fact]
        public void AStoredTest_LoadsItsRunsAndReadings()
        {
            const string name = "DradeLix.Tests-open";
            var dataSource = Create(name);
            var testId = AddTest(name, "Pull", false);
            var setup = new TestSetupParams(new Df3Test(Sources), Sources);
            setup.Save(dataSource, null, testId, false);
            var runId = AddRun(name, testId, setup.TestSetupParamID);
            Write(dataSource, runId, new[] { new GaugeReading(1, 0, 1.5f), new GaugeReading(1, 100, 7.25f) });
            dataSource.CloseConnection();

            dataSource.SetConnection(PathOf(name));
            var test = Rows(dataSource, "LoadTests").Single();
            var loaded = new TestSetupParams(new Df3Test(Sources), Sources);
            loaded.Load(Rows(dataSource, "LoadTestSetupParams", System.Convert.ToInt64(test["TestID"])).Single(), dataSource);
            var record = Rows(dataSource, "GetTestRecords", System.Convert.ToInt64(test["TestID"])).Single();
            Assert.Equal(loaded.TestSetupParamID.ToString(), record["TestSetupParamID"].ToString());
            var recordId = System.Convert.ToInt32(record["TestRecordID"]);
            Assert.Equal(new[] { 1.5, 7.25 }, Rows(dataSource, "LoadTestReading", recordId).Select(p => System.Convert.ToDouble(p["Force"])));
            Assert.Equal(7.25f, (float)Call(dataSource, "GetBreakDetectorValue", recordId, 100, EQuantity.Force));
            dataSource.CloseConnection();
        }

        // TestRecord.SaveNote stores the note as UTF-8 and TestRecord.Load reads it back.
        [Fact]
        public void ARunsNote_IsSaved()
        {
            const string name = "DradeLix.Tests-note";
            var dataSource = Create(name);
            var runId = AddRun(name, AddTest(name, "Pull", false), 0);

            Call(dataSource, "SaveTestRecordNote", Encoding.UTF8.GetBytes("Probe 4 – torn"), runId);

            var record = Rows(dataSource, "GetTestRecords", 1L).Single();
            Assert.Equal("Probe 4 – torn", Encoding.UTF8.GetString((byte[])record["UserComment"]));
            dataSource.CloseConnection();
        }
    }
}
