using System.Threading;
using AltaRo.Framework.ViewModel;
using GaugeStandIn;
using RALMEFEN.Test.Common;
using StandardUnits;
using Xunit;

namespace DradeLix.Tests
{
    public class LiveReadingTests
    {
        /// <summary>
        /// The live view as MainViewModel makes it, with the rows UpdateAttachedDataSources makes for the
        /// connected sources (it then groups them in a WPF collection view, and only that reads the data
        /// source given here).
        /// </summary>
        internal static LiveReadingViewModel Live(MainViewModel main)
        {
            var live = new LiveReadingViewModel(main.Communicator, null, main.Sink());
            foreach (var source in main.Communicator.ConnectedDataSources)
                live.DataSourceReadings.Add(new DataSourceReadingViewModel(source));
            return live;
        }

        /// <summary>
        /// The second value shown from now, so it was read after the call.
        /// </summary>
        internal static double Shown(DataSourceReadingViewModel row)
        {
            var shown = 0;
            row.PropertyChanged += (s, e) => Interlocked.Increment(ref shown);
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref shown) > 1, 5000));
            return double.Parse(row.DisplayValue, row.ReadingFormat.NumberFormat);
        }

        [Fact]
        public void Readings_AreShownInTheChosenUnit_AndZeroReachesTheGauge()
        {
            var main = ProgramHost.Main();
            using (var host = new GaugeHost("DF3", "DF3-5K", "kN") { Load = 0.5 })
            {
                Assert.True(main.Communicator.Connect(ProgramHost.Gauge(host, DataSourceDescriptor.PrimaryLoad)));
                var load = Live(main).DataSourceReadings.Single(p => p.QuantityType == EQuantity.Force);
                Assert.Equal("N", load.ReadingFormat.Unit.Symbol);
                Assert.Equal(500, Shown(load));

                load.ZeroCommand.Execute(null);
                Assert.Equal(0, Shown(load));
                main.Communicator.Disconnect();
            }
        }

        [Fact]
        public void Stand_Jogs_AndReturnsToZero()
        {
            var main = ProgramHost.Main();
            using (var host = new GaugeHost("TCM", "TCM-1", "mm"))
            {
                // No stand: the jog buttons are off, and a jog does nothing.
                Assert.False(main.JogUpCommand.CanExecute(true));
                main.JogUpCommand.Execute(true);
                Assert.True(main.Communicator.Connect(ProgramHost.Gauge(host, DataSourceDescriptor.PrimaryExtension)));
                // The stand and its load cell are two sources, each with its own stored row.
                Assert.Equal(2, main.Communicator.ConnectedDataSources.Select(p => (p.SNo, p.Model)).Distinct().Count());
                var position = Live(main).DataSourceReadings.Single(p => p.GroupName == "TCM");

                main.JogUpCommand.Execute(true);
                Thread.Sleep(300);
                main.JogUpCommand.Execute(false);
                Assert.True(host.Position > 0);
                Assert.True(Shown(position) > 0);

                position.ReturnToZeroCommand.Execute(null);
                Assert.Equal(0, host.Position);
                main.Communicator.Disconnect();
            }
        }
    }
}
