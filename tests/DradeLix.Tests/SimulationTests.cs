/*
 * Checks simulation mode. With simulation switched on, activating a folder of stored readings
 * connects a simulated force gauge whose values show as live readings. Activating again with
 * another folder swaps the readings without announcing a second gauge, and switching simulation
 * off disconnects. A folder that does not exist is reported through the message box, and its path
 * appears in the text.
 */
using AltaRo.Framework.ViewModel;
using DevExpress.Mvvm;
using StandardUnits;
using Xunit;

namespace DradeLix.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// A folder of stored readings: force and displacement columns (the order of the pairs), with a header line.
        /// </summary>
        private static string Folder(params double[] loads)
        {
            // Each call makes a new, uniquely named temporary folder.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Writes a header line, then one "load,index" line per value; for example, Folder(2.5,
            // 4.5) gives "2.5,0" and "4.5,1".
            File.WriteAllLines(Path.Combine(folder, "run.csv"), new[] { "Force,Displacement" }.Concat(loads.Select((p, i) => $"{p},{i}")));
            return folder;
        }

        /// <summary>
        /// Simulation switched on (the connected sources and displacement), force added and moved first so
        /// that the simulated gauge is a force gauge.
        /// </summary>
        private static SimulationViewModel Simulation(MainViewModel main, MessageBox box)
        {
            var simulation = new SimulationViewModel(main).With(box);
            simulation.IsEnabled = true;
            simulation.SelectedQuantity = nameof(EQuantity.Force);
            simulation.AddCommand.Execute(null);
            // The last entry in the map is selected before moving up, so that the move applies to
            // the force mapping.
            simulation.SelectedQuantityUnitMap = simulation.QuantitySourceMap.Last();
            simulation.MoveUpCommand.Execute(null);
            return simulation;
        }

        [Fact]
        public void Activate_ReplaysTheFolder_AsAConnectedGauge()
        {
            var main = ProgramHost.Main();
            var simulation = Simulation(main, new MessageBox());
            var announced = new List<GaugeUpdatedEventArgs>();
            simulation.GaugeUpdated += (s, e) => announced.Add(e);
            simulation.FolderPath = Folder(2.5, 4.5);

            simulation.ActivateCommand.Execute(null);

            Assert.True(main.Communicator.IsConnected && main.Communicator.IsSimulation);
            Assert.Equal(EQuantity.Force, announced.Single().Gauge.Type);
            var live = LiveReadingTests.Live(main);
            // Contains accepts either stored value, since the replay may be on either line when
            // the live reading is read.
            Assert.Contains(LiveReadingTests.Shown(live.DataSourceReadings.Single()), new[] { 2.5, 4.5 });
            Assert.True(live.IsSimulationData);

            simulation.FolderPath = Folder(7);
            simulation.ActivateCommand.Execute(null);
            // The second folder holds only 7, so the live reading changes to 7, while the single
            // announcement shows that no new gauge was raised.
            Assert.Equal(7, LiveReadingTests.Shown(live.DataSourceReadings.Single()));
            Assert.Single(announced);

            // Switched off, the simulated gauge lets go (no gauge is chosen to connect instead).
            typeof(MainViewModel).GetField("_configurationViewModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(main, new ConfigurationViewModel(main.Communicator));
            simulation.IsEnabled = false;
            Assert.False(main.Communicator.IsConnected);
        }

        [Fact]
        public void Activate_WithAFolderThatIsNotThere_SaysSo()
        {
            var main = ProgramHost.Main();
            var box = new MessageBox();
            var simulation = Simulation(main, box);
            // A random path under the temporary directory that is never created.
            simulation.FolderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            simulation.ActivateCommand.Execute(null);

            Assert.Contains(simulation.FolderPath, box.Shown.Single().Text);
            // Simulation is still switched on here, so the communicator is disconnected at the
            // end.
            main.Communicator.Disconnect();
        }
    }
}
