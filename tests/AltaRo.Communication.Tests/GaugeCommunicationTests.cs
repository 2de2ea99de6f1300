using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AltaRo.Communication.WebApi;
using DeviceAgent;
using GaugeStandIn;
using RALMEFEN.Communication;
using RALMEFEN.Devices;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using StandardUnits;
using Tests;
using TypedUnits;
using Xunit;

namespace AltaRo.Communication.Tests
{
    public class GaugeCommunicationTests
    {
        /// <summary>
        /// The same name is given both to the agent's device list and to the TCMDevice, so
        /// agent.HolderOf can look the stand up by it.
        /// </summary>
        private const string StandName = @"\\?\STCDEVICE_BUS_ENUMERATOR\DeviceManager\Enumerator01\{COM13}";

        /// <summary>
        /// Receives the communicator's callbacks: readings are collected under a lock and limit
        /// events are dropped.
        /// </summary>
        private class Sink : IMeasuringEvents
        {
            private readonly List<IReadingPacket> _readings = new List<IReadingPacket>();

            public void OnReadingReceived(IReadingPacket[] readings)
            {
                lock (_readings) _readings.AddRange(readings);
            }

            public void OnLimitReached(Amount value) { }
        }

        private static ICommunication Link(GaugeHost host) => new TcpIpCommunication(new TcpIpConnection("127.0.0.1", host.Port));

        /// <summary>
        /// The address is host:port text rather than a COM name, and the Df3Device talks to the
        /// host through Link.
        /// </summary>
        private static SerialPortGaugeDevice Gauge(GaugeHost host)
            => new SerialPortGaugeDevice($"127.0.0.1:{host.Port}", host.Model) { Device = new Df3Device(null, Link(host), null), DataSource = DataSourceDescriptor.PrimaryLoad };

        /// <summary>
        /// The handler is attached before RefreshDevices so that an event raised during the call is
        /// not missed, and TrySetResult keeps the first device list while ignoring later events.
        /// The gauges flag is passed for both of the two flags after the interface. A scan that
        /// raises nothing within 60 s fails the test.
        /// </summary>
        private static GaugeDevice[] Scan(JallatixGaugeCommunication communicator, bool gauges)
        {
            var scanned = new TaskCompletionSource<GaugeDevice[]>();
            communicator.DeviceScanned += (s, e) => scanned.TrySetResult(e.Devices);
            communicator.RefreshDevices(ECommunication.RS232, gauges, gauges, true, 9600);
            Assert.True(scanned.Task.Wait(60000));
            return scanned.Task.Result;
        }

        /// <summary>
        /// ServiceSettings.Use is process-wide, so the agent's URL stays in force until another
        /// test sets its own.
        /// </summary>
        private static AgentHost AgentWithStand()
        {
            var agent = new AgentHost();
            agent.Devices.Add(new RALMEFEN.DeviceAgent.Common.DeviceInfo { Name = StandName, Type = "TCM", Model = "TCM-1", SerialNo = "T-9" });
            ServiceSettings.Use(agent.Url);
            return agent;
        }

        // The peaks come tension first, as TestViewModel and TestRecord read them; a gauge in the
        // polarity for tension fits a tension test (TestViewModel asks no question).
        [Fact]
        public void Gauge_WithoutStand_RefusesToJog_ButGivesItsPeaks()
        {
            using (var host = new GaugeHost("DF3", "DF3-50", "N") { Load = 7 })
            using (var communicator = new JallatixGaugeCommunication(new Sink()))
            {
                // The host starts at 7 and moves to -3 before Connect, and the peaks come back as
                // 7 then -3.
                host.Load = -3;
                communicator.Connect(Gauge(host));

                // With only a gauge and no stand, jogging throws NotSupportedException rather than
                // returning.
                Assert.Throws<NotSupportedException>(() => communicator.Jog(EJog.Up, true));
                Assert.Equal(new[] { 7f, -3f }, communicator.GetPeakRegisters().Select(p => p.Reading));
                Assert.True(communicator.IsInPositivePolarity(normalDirection: false));
            }
        }

        [Fact]
        public void Stand_HeldByAnotherApplication_IsNotConnected()
        {
            using (var agent = AgentWithStand())
            using (var host = new GaugeHost("TCM", "TCM-1", "mm"))
            using (var communicator = new JallatixGaugeCommunication(new Sink()))
            {
                // With gauges false, the scan must return exactly the one stand the agent lists.
                var stand = Scan(communicator, gauges: false).Single();
                // An application named Other first claims the stand through the agent's access
                // API, and that request must succeed.
                Assert.True(ApiRequest.GetHttpResponse<Access, AccessResponse>(new Access { Device = stand.DeviceInfo, Application = "Other" }, ApiRequest.EApiRequest.Post).IsSuccess);
                // The scanned stand is given a TCMDevice that reaches the host over TCP.
                stand.Device = new TCMDevice(StandName, Link(host));

                // Connect returns false and leaves the driver unconnected, while the agent still
                // names Other as the holder.
                Assert.False(communicator.Connect(stand));
                Assert.False(stand.Device.Connected);
                Assert.Equal("Other", agent.HolderOf(StandName));
            }
        }

        [Fact]
        public void Scan_WithNoGaugeAndNoAgent_FindsNone()
        {
            // Port 0 lets the OS pick a free port. Stopping the listener then leaves a URL on
            // which nothing listens, so every request to the agent fails.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            ServiceSettings.Use($"http://127.0.0.1:{((IPEndPoint)unused.LocalEndpoint).Port}/");
            unused.Stop();

            // Even when nothing is found, DeviceScanned must fire within Scan's wait, carrying an
            // empty array.
            using (var communicator = new JallatixGaugeCommunication(new Sink()))
                Assert.Empty(Scan(communicator, gauges: true));
        }
    }
}
