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
        /// become the run's readings, and a reached limit or a break stops the test.
        /// </summary>
        private class Run : IForceMeasuringEvents
        {
            public DfTestBase Test;
            public readonly List<IGaugeReading> Readings = new List<IGaugeReading>();
            public readonly ManualResetEventSlim Stopped = new ManualResetEventSlim();
            public int Received;
            public bool? LimitOnGauge;
            public IGaugeReading Break;

            public void OnReadingReceived(IReadingPacket[] readings)
            {
                Interlocked.Add(ref Received, readings.Length);
                lock (Readings)
                    Readings.AddRange(readings.OfType<StagedReadingPacket>().Where(p => p.IsDriveReading).Select(p => new CalculatedGaugeReading(1, p, p.DriveOffset)));
            }

            public void OnLimitReached(IReadingPacket limitValue, bool limitOnGauge)
            {
                LimitOnGauge = limitOnGauge;
                Test.Stop();
                Stopped.Set();
            }

            public void OnBreakDetected(EPeak direction, IReadingPacket breakValue, bool breakOnGauge)
            {
                // TestRecord.OnBreakDetected
                Break = new CalculatedGaugeReading(1, breakValue as ReadingPacket, (breakValue as StagedReadingPacket)?.DriveOffset);
                Test.Stop();
                Stopped.Set();
            }

            public void OnLimitReached(Amount value) { }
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

        /// <summary>
        /// A setup as the setup editors leave it: the load zeroed at the start (its own zero
        /// option), a stop limit and break detection (a fall by half from a peak past 10 N), both
        /// watched by the program, not the gauge.
        /// </summary>
        private static TestSetupParams Setup(double stopLimit)
        {
            var setup = new TestSetupParams(new Df3Test(Sources) { TcmMode = EDirection.Negative }, Sources) { DataRate = 100 };
            setup.AutoZero.ZeroOption = EAutoZero.Force;
            setup.StopLimit.IsEnabled = true;
            setup.StopLimit.LimitValue.Value = stopLimit;
            setup.BreakDetector.IsEnabled = true;
            setup.BreakDetector.Threshold.Value = 10;
            setup.BreakDetector.ChangeValue.Value = 50;
            return setup;
        }

        /// <summary>
        /// Runs the setup on the simulated gauge as JallatixGaugeCommunication.Start does, after
        /// the live readings have read it once. The gauge replays its stored readings, one every
        /// 10 ms: a load of 6 N, then 6, 8, 12, 16, 20, 10, 4 N.
        /// </summary>
        private static Run Simulate(TestSetupParams setup)
        {
            var folder = Path.Combine(Path.GetTempPath(), "DradeLix.Tests-simulation");
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "readings.csv"), new[] { "Time,Force", "0,6", "10,6", "20,8", "30,12", "40,16", "50,20", "60,10", "70,4" });
            var device = new SimulationDevice(EQuantity.Force);
            device.SetParameters(folder, new Dictionary<string, Unit> { { "Time", TimeUnits.MilliSecond }, { "Force", ForceUnits.Newton } });
            var run = new Run { Test = setup.Test };
            var measurement = (IForceMeasurement)device.Measurement;
            measurement.MeasuringEventSink = run;
            measurement.CollectionMode = ECollectionMode.Collection;
            measurement.GetCurrentReading();

            setup.Test.ExecutionDataSources = Sources;
            setup.Test.UseGaugeStopCondition = false;
            setup.Test.Configure(device);
            setup.Test.Start();
            Assert.True(run.Stopped.Wait(5000));
            SpinWait.SpinUntil(() => run.Received >= 10, 5000);
            measurement.StopDataCollection();
            return run;
        }

        private static double[] Loads(Run run)
        {
            lock (run.Readings)
                return run.Readings.Select(p => (double)p.Load).ToArray();
        }

        // Zeroed at the start, the run reads 0, 2, 6, 10, 14, 4 N. With a stop limit of 12 N it
        // stops at 14 N; with one of 30 N at the break, 4 N, 50 ms into the run, and both the run
        // and its break are stored and read back.
        [Fact]
        public void ARun_StopsAtItsLimitOrAtABreak_AndIsRecorded()
        {
            var limited = Simulate(Setup(12));
            Assert.Equal(new[] { 0.0, 2, 6, 10, 14 }, Loads(limited));
            Assert.False(limited.LimitOnGauge);
            Assert.Null(limited.Break);

            var broken = Simulate(Setup(30));
            Assert.Equal(new[] { 0.0, 2, 6, 10, 14, 4 }, Loads(broken));
            Assert.Null(broken.LimitOnGauge);
            Assert.Equal(50, broken.Break.Time);

            const string name = "DradeLix.Tests-run";
            var dataSource = Create(name);
            var runId = AddRun(name, AddTest(name, "Pull", false), 0);
            lock (broken.Readings)
                Write(dataSource, runId, broken.Readings);
            Assert.Equal(new[] { 0.0, 2, 6, 10, 14, 4 }, Rows(dataSource, "LoadTestReading", runId).Select(p => System.Convert.ToDouble(p["Force"])));
            Assert.Equal(new[] { 0, 10, 20, 30, 40, 50 }, Rows(dataSource, "LoadTestReading", runId).Select(p => System.Convert.ToInt32(p["Time"])));
            Assert.Equal(4f, (float)Call(dataSource, "GetBreakDetectorValue", runId, broken.Break.Time, EQuantity.Force));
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
