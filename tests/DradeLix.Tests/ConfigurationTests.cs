using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Properties;
using AltaRo.Framework.ViewModel;
using DevExpress.Mvvm;
using DeviceAgent;
using GaugeStandIn;
using RALMEFEN.Communication;
using RALMEFEN.DeviceAgent.Common;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;
using Tests;
using Xunit;

namespace DradeLix.Tests
{
    /// <summary>
    /// What the program has around its view models when it runs, made for tests under Mono.
    /// </summary>
    internal static class ProgramHost
    {
        /// <summary>
        /// Reaches both public and non-public instance members; Set, Start and Main use it for
        /// members of the program that tests cannot reach directly.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        /// <summary>
        /// Makes changing the application base and checking for a language manager a single step,
        /// so two concurrent Start calls cannot both create a Languages.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// The program reads Gauges.xml and Languages beside itself (the application base), which the
        /// test host puts in its own folder; the program's LanguageManager holds a WPF Application, so a
        /// plain one answers the IDs.
        /// </summary>
        public static void Start()
        {
            lock (Sync)
            {
                // The public SetupInformation returns a copy, so only this live setup object lets
                // ApplicationBase change for the running domain.
                var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", Members).GetValue(AppDomain.CurrentDomain);
                // This is the test assembly's folder, where the program's data files are found.
                setup.ApplicationBase = Path.GetDirectoryName(typeof(ProgramHost).Assembly.Location);
                // Another test's plain one may already be there.
                if (LanguageManagerBase.Instance == null)
                    new Languages();
            }
        }

        /// <summary>
        /// Looks the property up on the runtime type. A name the type does not have gives null from
        /// GetProperty and so a NullReferenceException, and static properties are never found.
        /// </summary>
        public static void Set(object target, string property, object value) => target.GetType().GetProperty(property, Members).SetValue(target, value);

        /// <summary>
        /// MainViewModel's constructor stops under Mono at GraphParamsViewModel (GraphAxis holds a WPF
        /// Color). What it builds before that is built here the same way on an instance made without the
        /// constructor: the reading sink (given the view model before its communicator exists, as there),
        /// the communicator over that sink, and the supported data sources.
        /// </summary>
        public static MainViewModel Main()
        {
            Start();
            // GetUninitializedObject runs neither a constructor nor any field initializers, so
            // every field not set below stays null or zero.
            var main = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));
            // The order matters: the sink is built from main first, the communicator takes that
            // sink, and only then is InitDataSources invoked by reflection with no arguments.
            main._readingSink = new ReadingSink(main);
            main._gaugeCommunication = new JallatixGaugeCommunication(main._readingSink);
            typeof(MainViewModel).GetMethod("InitDataSources", Members).Invoke(main, null);
            return main;
        }

        /// <summary>
        /// Lets tests reach the sink that the constructor-less MainViewModel was given.
        /// </summary>
        public static ReadingSink Sink(this MainViewModel main) => main._readingSink;

        /// <summary>
        /// A serial gauge whose driver reaches the stand-in over TCP (Mono cannot open a serial port).
        /// </summary>
        public static SerialPortGaugeDevice Gauge(GaugeHost host, DataSourceDescriptor dataSource)
        {
            var link = new TcpIpCommunication(new TcpIpConnection("127.0.0.1", host.Port));
            var gauge = new SerialPortGaugeDevice($"127.0.0.1:{host.Port}", host.Model);
            // Set is used because Device and DataSource may lack public setters. A stand host gets
            // a TCMDevice named after its model; any other host gets a Df3Device.
            Set(gauge, nameof(GaugeDevice.Device), host.IsStand ? new TCMDevice(host.Model, link) : new Df3Device(null, link, null));
            Set(gauge, nameof(GaugeDevice.DataSource), dataSource);
            return gauge;
        }

        /// <summary>
        /// Points the program's ServiceUrl (device agent, update service) at url.
        /// </summary>
        public static void UseServiceAt(string url) => ServiceSettings.Use(url);

        /// <summary>
        /// Registers service in the view model's container so that its service lookups find it, and
        /// returns the same view model so the call can follow construction.
        /// </summary>
        public static T With<T>(this T viewModel, object service) where T : ViewModelBase
        {
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(service);
            return viewModel;
        }

        private class Languages : LanguageManagerBase
        {
            /// <summary>
            /// en-US is the language until ChangeLanguage stores another name;
            /// CultureInfo.GetCultureInfo throws CultureNotFoundException for a name it does not
            /// know.
            /// </summary>
            private string _name = "en-US";

            public override void ChangeLanguage(string langaugeName) => _name = langaugeName;

            public override Language CurrentLangauge() => new Language(System.Globalization.CultureInfo.GetCultureInfo(_name), string.Empty);

            /// <summary>
            /// Answering with the ID lets tests compare message keys such as
            /// LOCMain_TCM_ConnectionError.
            /// </summary>
            public override string GetString(string ID) => ID;
        }
    }

    /// <summary>
    /// The view's message box: records what is shown and answers with the given result.
    /// </summary>
    internal class MessageBox : IMessageBoxService
    {
        private readonly MessageResult _answer;

        /// <summary>
        /// Without an argument, every box is answered OK.
        /// </summary>
        public MessageBox(MessageResult answer = MessageResult.OK) => _answer = answer;

        /// <summary>
        /// Caption and default result are not recorded; tests compare only the text, buttons and
        /// icon.
        /// </summary>
        public List<(string Text, MessageButton Button, MessageIcon Icon)> Shown { get; } = new List<(string, MessageButton, MessageIcon)>();

        public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
        {
            Shown.Add((messageBoxText, button, icon));
            return _answer;
        }
    }

    /// <summary>
    /// Tests that name this collection run one after another, and xUnit does not run any other
    /// collection in parallel with it.
    /// </summary>
    [CollectionDefinition("Program settings", DisableParallelization = true)]
    public class ProgramSettings
    {
    }

    [Collection("Program settings")]
    public class ConfigurationTests
    {
        /// <summary>
        /// The braces hold the port name that the scan reports as the stand's Address, COM13.
        /// </summary>
        private const string StandName = @"\\?\STCDEVICE_BUS_ENUMERATOR\DeviceManager\Enumerator01\{COM13}";

        [Fact]
        public void Scan_FindsTheStand_ConnectConnectsIt_AndTheChosenGaugeGetsItsSources()
        {
            // Main supplies a communicator built over the program's reading sink, as in the
            // running program.
            var main = ProgramHost.Main();
            var communicator = main.Communicator;
            using (var agent = new AgentHost())
            using (var host = new GaugeHost("TCM", "TCM-1", "mm") { Load = 12 })
            {
                agent.Devices.Add(new DeviceInfo { Name = StandName, Type = "TCM", Model = "TCM-1", SerialNo = "T-9" });
                ProgramHost.UseServiceAt(agent.Url);
                var scanned = new TaskCompletionSource<GaugeDevice[]>();
                // Heard before the configuration's own handler, which runs on WPF's dispatcher.
                communicator.DeviceScanned += (s, e) => scanned.TrySetResult(e.Devices);
                var configuration = new ConfigurationViewModel(communicator).With(new MessageBox());
                // With DF2 and DF3 scanning turned off, the stand listed by the agent is the only
                // device the scan should return.
                configuration.GeneralSettings.ScanDF2 = configuration.GeneralSettings.ScanDF3 = false;

                // The test waits on its own handler for at most 60 s.
                configuration.RefreshPortCommand.Execute(ECommunication.RS232);
                Assert.True(scanned.Task.Wait(60000));
                var stand = (SerialPortGaugeDevice)scanned.Task.Result.Single();
                // Address comes from the braces in the agent's device name, and SerialNo from the
                // agent's entry.
                Assert.Equal(("COM13", "T-9"), (stand.Address, stand.DeviceInfo.SerialNo));

                // The stand's serial port, which Mono cannot open, is reached over TCP by the same driver.
                ProgramHost.Set(stand, nameof(GaugeDevice.Device), new TCMDevice(StandName, new TcpIpCommunication(new TcpIpConnection("127.0.0.1", host.Port))));
                // Connecting must mark the configuration as connected to this very device and
                // register a holder for the stand with the agent.
                configuration.SelectedGaugeDevice = stand;
                configuration.ConnectCommand.Execute(true);
                Assert.True(configuration.IsConnected);
                Assert.Same(stand, configuration.ConnectedDevice);
                Assert.NotNull(agent.HolderOf(StandName));

                GaugeUpdatedEventArgs updated = null;
                // The handler is attached before the gauge is chosen, so the event raised by the
                // selection is caught.
                configuration.GaugeUpdated += (s, e) => updated = e;
                var df3 = configuration.GaugeList.Single(p => p.Model == "DF3");
                // Choosing a DF3 capacity selects the DF3 gauge, announces the connected stand in
                // GaugeUpdated, and makes the stand's TCM sources active beside the gauge's DFG
                // ones.
                configuration.GaugeSelectionCommand.Execute(df3.Capacities[0]);
                Assert.Same(df3, configuration.SelectedGauge);
                Assert.Same(stand, updated.GaugeDevice);
                Assert.Equal(new[] { "TCM", "DFG" }, df3.ActiveDataSources.Select(p => p.GroupName));

                // Disconnecting releases the stand in the agent, which then names no holder.
                configuration.ConnectCommand.Execute(false);
                Assert.False(configuration.IsConnected);
                Assert.Null(agent.HolderOf(StandName));
            }
        }

        [Theory]
        [InlineData("TCM", "LOCMain_TCM_ConnectionError")]
        [InlineData("DF3", "LOCMain_DFG_ConnectionError")]
        public void Connect_ToAGaugeThatDoesNotAnswer_ShowsTheConnectionError(string family, string message)
        {
            var main = ProgramHost.Main();
            var box = new MessageBox();
            var configuration = new ConfigurationViewModel(main.Communicator).With(box);
            // The host is disposed when this using ends, before ConnectCommand runs, so nothing
            // answers at its port. A TCM gets the primary extension source and a DF3 the primary
            // load.
            using (var host = new GaugeHost(family, family + "-1", "N"))
                configuration.SelectedGaugeDevice = ProgramHost.Gauge(host, family == "TCM" ? DataSourceDescriptor.PrimaryExtension : DataSourceDescriptor.PrimaryLoad);

            configuration.ConnectCommand.Execute(true);

            Assert.False(configuration.IsConnected);
            // Each family shows its own connection error ID in one OK box with the error icon.
            Assert.Equal((message, MessageButton.OK, MessageIcon.Error), box.Shown.Single());
        }

        /// <summary>
        /// A saved DF3 with capacity 0 still selects DF3 at 50, the capacity that Capacities[0]
        /// gives in the preferences test. An empty name selects DFS2 at 10. An unknown model, or a
        /// capacity the model lacks, selects nothing, which reads as null and 0.
        /// </summary>
        [Theory]
        [InlineData("DF3", 0, "DF3", 50)]
        [InlineData("", 0, "DFS2", 10)]
        [InlineData("FG", 10, null, 0)]
        [InlineData("DF3", 7, null, 0)]
        public void TheSavedGauge_IsSelectedAtStart(string savedModel, int savedCapacity, string model, int capacity)
        {
            ProgramHost.Start();
            var settings = Settings.Default;
            // Settings.Default is shared by the whole process, so the saved pair is put back in
            // finally whatever the test does.
            var saved = (settings.GaugeName, settings.GaugeCapacity);
            try
            {
                (settings.GaugeName, settings.GaugeCapacity) = (savedModel, savedCapacity);
                // A communicator with no sink is enough, since only what the constructor reads
                // from the settings is checked.
                var configuration = new ConfigurationViewModel(new JallatixGaugeCommunication(null));

                Assert.Equal(model, configuration.SelectedGauge?.Model);
                Assert.Equal(capacity, configuration.SelectedGauge?.SelectedCapacity.Capacity ?? 0);
            }
            finally
            {
                (settings.GaugeName, settings.GaugeCapacity) = saved;
            }
        }

        [Fact]
        public void Preferences_AreSavedInTheSettings_AndReadBack()
        {
            ProgramHost.Start();
            var settings = Settings.Default;
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The units and decimals the program keeps for this run; each start here begins without them.
            var quantities = (List<QuantityInfo>)typeof(QuantityHelper).GetField("AppQuantityInfos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The array holds the same QuantityInfo objects, so finally can put the program's list
            // back exactly as it was.
            var kept = quantities.ToArray();
            try
            {
                quantities.Clear();
                var configuration = new ConfigurationViewModel(new JallatixGaugeCommunication(null));
                string exported = null;
                // The handler is attached before DefaultExportDirectory is set, so the change
                // event that setting raises is caught.
                configuration.ExportDirectoryChanged += (s, e) => exported = e.Directory;
                configuration.DefaultExportDirectory = folder;
                configuration.GeneralSettings.ScanDF2 = false;
                configuration.GeneralSettings.IsAutoConnectEnabled = false;
                configuration.Baudrate = 19200;
                var force = configuration.GeneralSettings.AppQuantityInfos.Single(p => p.QuantityType == StandardUnits.EQuantity.Force);
                (force.BaseUnit, force.NoOfDecimals) = (StandardUnits.ForceUnits.KiloNewton, 3);
                // The gauge is chosen through the command, as a user would choose it, and its
                // model and capacity are what the read-back checks.
                configuration.GaugeSelectionCommand.Execute(configuration.GaugeList.Single(p => p.Model == "DF3").Capacities[0]);
                configuration.SaveConfig();

                // Reload drops the values held in memory and reads the stored ones, so the second
                // view model sees only what SaveConfig persisted.
                settings.Reload();
                // Clearing again keeps the second view model from reusing the unit list the first
                // one filled.
                quantities.Clear();
                var read = new ConfigurationViewModel(new JallatixGaugeCommunication(null));

                Assert.Equal(folder, exported);
                Assert.Equal((folder, false, false, 19200), (read.DefaultExportDirectory, read.GeneralSettings.ScanDF2, read.GeneralSettings.IsAutoConnectEnabled, read.Baudrate));
                // The language is the Languages manager's default en-US, shown by its display
                // name.
                Assert.Equal(("en-US", "English (United States)"), (read.CurrentLanguage.Name, read.GeneralSettings.Language));
                force = read.GeneralSettings.AppQuantityInfos.Single(p => p.QuantityType == StandardUnits.EQuantity.Force);
                Assert.Equal(("kN", 3), (force.UnitSymbol, force.NoOfDecimals));
                // The DF3's Capacities[0] is the 50 that is selected again here.
                Assert.Equal(("DF3", 50), (read.SelectedGauge.Model, read.SelectedGauge.SelectedCapacity.Capacity));
            }
            finally
            {
                // Reset returns the stored settings to their defaults and Reload reads them in, so
                // later tests start from the defaults. The program's unit list is then refilled
                // with the kept objects.
                settings.Reset();
                settings.Reload();
                quantities.Clear();
                quantities.AddRange(kept);
            }
        }
    }
}
