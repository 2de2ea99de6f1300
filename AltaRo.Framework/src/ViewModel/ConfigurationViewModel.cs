/*
 * Holds the application configuration and gauge connection state behind the settings view. The
 * constructor loads saved settings, applies the saved language, loads the gauge catalogue and
 * restores the last gauge. RefreshPortCommand asks the communicator to scan, and its DeviceScanned
 * event rebuilds SerialDevices on the UI dispatcher, reselects a device and can auto-connect. A
 * successful connection matches the device to a catalogue gauge or builds one from the device
 * name, and every SelectedGauge assignment raises GaugeUpdated. SaveConfig writes the
 * configuration and gauge choice back to the application settings.
 */
using AltaRo.Common;
using AltaRo.Communication;
using AltaRo.Framework.Model;
using AltaRo.Framework.Utilities;
using DevExpress.Xpf.CodeView;
using DevExpress.Mvvm;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AltaRo.Framework.ViewModel
{
    public class ConfigurationViewModel : DialogHelperObservableObject, IGaugeEvent
    {
        #region [PRIVATE]

        /// <summary>
        /// Created and loaded in the constructor and read by most properties. Replacing it through
        /// ConfigurationSettings points all of those properties at the new object.
        /// </summary>
        private AppConfiguration _configuration;
        private List<Gauge> _gaugeList;
        private Gauge _selectedGauge;
        /// <summary>
        /// SerialDevices always returns this one instance, and each scan clears and refills it in
        /// place.
        /// </summary>
        private ObservableCollection<GaugeDevice> _serialPortDevices;
        private bool _isDeviceSelected;
        private System.Windows.Input.ICommand _refreshComPortCommand;
        private System.Windows.Input.ICommand _connectCommand;
        private System.Windows.Input.ICommand _gaugeSelectionCommand;
        /// <summary>
        /// Set by OnRefresh to the requested scan type and reset to null at the end of each
        /// scan-result handling.
        /// </summary>
        private ECommunication? _deviceSearchType;
        private Language _currentLanguage;

        #endregion

        #region [EVENT]

        public event EventHandler<GaugeUpdatedEventArgs> GaugeUpdated;
        public event EventHandler<ExportDirectoryChangedEventArgs> ExportDirectoryChanged;

        #endregion

        #region [PUBLIC PROPERTIES]

        public AppConfiguration ConfigurationSettings
        {
            get => _configuration;
            set
            {
                _configuration = value;
                RaisePropertiesChanged(nameof(ConfigurationSettings));
            }
        }

        public List<Gauge> GaugeList => _gaugeList;

        public ObservableCollection<GaugeDevice> SerialDevices => _serialPortDevices;

        /// <summary>
        /// Null unless the communicator reports a connection; otherwise it is the settings'
        /// CurrentDevice, which is stored apart from SelectedGaugeDevice.
        /// </summary>
        public GaugeDevice ConnectedDevice
        {
            get
            {
                if (!IsConnected)
                    return null;
                return _configuration.CommunicationSettings.CurrentDevice;
            }
        }

        public bool IsDeviceSelected
        {
            get => _isDeviceSelected;
            set
            {
                _isDeviceSelected = value;
                RaisePropertiesChanged(nameof(IsDeviceSelected));
            }
        }

        public ECommunication CommunicationType
        {
            get => _configuration.CommunicationSettings.CommunicationType;
            set
            {
                _configuration.CommunicationSettings.CommunicationType = value;
                RaisePropertiesChanged(nameof(CommunicationType));
            }
        }

        public ECommunication? DeviceSearchType
        {
            get => _deviceSearchType;
            set
            {
                _deviceSearchType = value;
                RaisePropertiesChanged(nameof(DeviceSearchType));
            }
        }

        /// <summary>
        /// Stored directly in the application settings rather than in the configuration object, and
        /// copied onto the selected device when that device is a serial one. It reaches disk only
        /// when SaveConfig saves the settings.
        /// </summary>
        public int Baudrate
        {
            get => Properties.Settings.Default.DefaultBaudrate;
            set
            {
                Properties.Settings.Default.DefaultBaudrate = value;

                if (SelectedGaugeDevice is SerialPortGaugeDevice serialPortGauge)
                    serialPortGauge.Baudrate = value;

                RaisePropertiesChanged(nameof(Baudrate));
            }
        }

        public GaugeDevice SelectedGaugeDevice
        {
            get => _configuration.CommunicationSettings.Gauge;
            set
            {
                _configuration.CommunicationSettings.Gauge = value;
                RaisePropertiesChanged(nameof(SelectedGaugeDevice));
            }
        }

        public CommunicationSettings CommunicationSettings => _configuration.CommunicationSettings;

        public GeneralSettings GeneralSettings => _configuration.GeneralSettings;

        /// <summary>
        /// Saves the language's EnglishName, which is the key InitLanguage looks up on the next
        /// start, and switches the UI language by its Name. A null value throws when EnglishName is
        /// read.
        /// </summary>
        public Language CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                _currentLanguage = value;
                _configuration.GeneralSettings.Language = value.EnglishName;

                RaisePropertiesChanged(nameof(CurrentLanguage));

                LanguageManager.ChangeLanguage(value.Name);
            }
        }

        /// <summary>
        /// ExportDirectoryChanged is raised after the property notification and carries the new
        /// value.
        /// </summary>
        public string DefaultExportDirectory
        {
            get => _configuration.GeneralSettings.DefaultExportDirectory;
            set
            {
                _configuration.GeneralSettings.DefaultExportDirectory = value;

                RaisePropertiesChanged(nameof(DefaultExportDirectory));

                OnExportDirectoryChanged();
            }
        }

        /// <summary>
        /// Created on first read; its parameter is the communication type to scan.
        /// </summary>
        public System.Windows.Input.ICommand RefreshPortCommand =>
            _refreshComPortCommand ??= new DelegateCommand<ECommunication>(OnRefresh);

        /// <summary>
        /// The bool parameter chooses the action: true connects and false disconnects. The command
        /// is enabled only while a device is selected.
        /// </summary>
        public System.Windows.Input.ICommand ConnectCommand =>
            _connectCommand ??= new DelegateCommand<bool>(OnConnect, CanConnect);

        public System.Windows.Input.ICommand GaugeSelectionCommand =>
            _gaugeSelectionCommand ??=
                new DelegateCommand<GaugeCapacity>(OnGaugeSelection);

        /// <summary>
        /// Not cached, so the UI learns of changes only through the explicit notifications in
        /// Connect, Disconnect and UpdateConnectionState.
        /// </summary>
        public bool IsConnected => Communicator.IsConnected;

        /// <summary>
        /// GaugeUpdated is raised on every assignment, including null and an unchanged value.
        /// </summary>
        public Gauge SelectedGauge
        {
            get => _selectedGauge;
            set
            {
                _selectedGauge = value;
                RaisePropertiesChanged(nameof(SelectedGauge));

                OnGaugeUpdated(value);
            }
        }

        public SimulationViewModel SimulationViewModel { get; set; }

        public bool ShowTestView
        {
            get => _configuration.GeneralSettings.ShowTestRunView;
            set
            {
                _configuration.GeneralSettings.ShowTestRunView = value;
                RaisePropertiesChanged(nameof(ShowTestView));
            }
        }

        /// <summary>
        ///     Gets or sets the service used to show the gauge selection dialog for this ViewModel.
        /// </summary>
        internal AltaRo.Common.IDialogService GaugeSelectionDialogService { get; set; }

        internal JallatixGaugeCommunication Communicator { get; private set; }

        public LanguageManagerBase LanguageManager { get; private set; }

        public System.Windows.Input.ICommand BrowseExportFolderCommand => new DelegateCommand(OnBrowseExportFolder);

        #endregion
        /// <summary>
        /// Order matters here: the configuration must be loaded before InitLanguage reads its
        /// language, and the gauge list before LoadDefaultGauge searches it. A Disconnected event
        /// from the communicator runs Disconnect, which only re-raises IsConnected when the link is
        /// already down.
        /// </summary>
        public ConfigurationViewModel(JallatixGaugeCommunication communicator)
        {
            LanguageManager = LanguageManagerBase.Instance;

            Communicator = communicator;
            Communicator.DeviceScanned += OnDevicesScanned;
            Communicator.Disconnected += (s, e) => { Disconnect(); };

            //Create gauge list to bind to UI and Load gauge list
            _serialPortDevices = new ObservableCollection<GaugeDevice>();

            //Read the configuration and load it to the view modal
            _configuration = new AppConfiguration();
            _configuration.Load(Properties.Settings.Default);

            // search available languages with matching language
            InitLanguage();

            _gaugeList = GaugeProvider.LoadGauges();

            // Runs inside the constructor, before any GaugeUpdated handler can be attached, so
            // later subscribers do not receive the restored gauge through the event.
            LoadDefaultGauge();
        }

        /// <summary>
        /// Looks up the saved English name among the supported languages and falls back to the
        /// default language when none is saved or none matches. Assigning through CurrentLanguage
        /// then stores and applies the result.
        /// </summary>
        private void InitLanguage()
        {
            Language language = null;
            if (!string.IsNullOrWhiteSpace(_configuration.GeneralSettings.Language))
            {
                language = LanguageManager.SupportedLanguages.FirstOrDefault(p =>
                    p.EnglishName == _configuration.GeneralSettings.Language);
            }

            language ??= (LanguageManager.GetDefaultLanguage());

            CurrentLanguage = language; // load current language
        }

        private void OnRefresh(ECommunication type)
        {
            try
            {
                // Scan speeds are the fixed 9600, the saved default and the selected serial
                // device's current rate. Distinct removes repeats, so a default of 9600 and a
                // device at 115200 give [9600, 115200].
                List<int> commonReadingSpeed = [9600, Properties.Settings.Default.DefaultBaudrate];

                if (SelectedGaugeDevice is SerialPortGaugeDevice { Baudrate: var baudrate })
                    commonReadingSpeed.Add(baudrate);

                Communicator.RefreshDevices(
					type, 
                    GeneralSettings.ScanDF2, 
                    GeneralSettings.ScanDF3,
                    GeneralSettings.ScanTcm, 
                    commonReadingSpeed.Distinct().ToArray()
                    );
                // Reached only when RefreshDevices does not throw; any exception is shown to the
                // user instead.
                DeviceSearchType = type;
            }
            catch (Exception ex)
            {
                MessageBoxService.Show(ex.Message);
            }
        }

        private bool CanConnect(bool obj)
        {
            return SelectedGaugeDevice != null;
        }

        /// <summary>
        /// On a failed connection, shows the LOCMain_TCM_ConnectionError text when the selected
        /// device's data source is a primary extension, and the LOCMain_DFG_ConnectionError text
        /// otherwise.
        /// </summary>
        private void OnConnect(bool connect)
        {
            if (connect)
            {
                if (!Connect())
                {
                    var connectErrorMessage = LanguageManager.GetString("LOCMain_DFG_ConnectionError");

                    if (SelectedGaugeDevice != null && SelectedGaugeDevice.DataSource.IsPrimaryExtension)
                        connectErrorMessage = LanguageManager.GetString("LOCMain_TCM_ConnectionError");

                    MessageBoxService.ShowMessage(
                        connectErrorMessage,
                        LanguageManager.GetString("LOCMain_Communication"), 
                        MessageButton.OK, 
                        MessageIcon.Error
                    );
                }
            }
            else
                Disconnect();
        }

        private NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Exceptions are logged rather than rethrown, so the result is whatever the communicator
        /// reports afterwards, and IsConnected is notified on every path. The gauge is taken from
        /// the device only when the connection holds and the device has a measurement module.
        /// </summary>
        private bool Connect()
        {
			try
            {
                if (SelectedGaugeDevice != null)
                {
                    Communicator.Connect(SelectedGaugeDevice);

                    //if connected, update the gauge based on the connected device
                    if (Communicator.IsConnected && SelectedGaugeDevice.HasMeasurementModule)
                    {

                        OnConnected(SelectedGaugeDevice);
                    }
                }
            }
            catch(Exception ex)
            {
                _logger.Error(ex, "Error occured while connecting " + SelectedGaugeDevice?.DeviceName);
            }

            RaisePropertiesChanged(nameof(IsConnected));

            return Communicator.IsConnected;
        }

        /// <summary>
        /// Calls the communicator only while it is connected, so a repeated call, including one
        /// from the communicator's own Disconnected event, just re-raises the notification.
        /// </summary>
        private void Disconnect()
        {
            if (Communicator.IsConnected)
                Communicator.Disconnect();
            RaisePropertiesChanged(nameof(IsConnected));
        }

        /// <summary>
        /// Expects a "Model-Capacity" name. For "DFS2-010", the name splits into "DFS2" and "010".
        /// The model is matched exactly, or else by the first catalogue model containing "DFS2".
        /// "010" parses to 10 and selects the capacity of 10. A capacity that fails to parse or is
        /// 0 picks the gauge's first capacity. Returns true only when a capacity gets selected.
        /// </summary>
        private bool UpdateGauge(string deviceName)
        {
            _logger.Debug("Updating gauge details of " + deviceName);

            if (!string.IsNullOrWhiteSpace(deviceName))
            {
                var deviceDetail = deviceName.Split(new[] { '-' }); ;

                if (deviceDetail.Count() > 1)
                {
                    var gauge = _gaugeList.FirstOrDefault(p => p.Model == deviceDetail[0]) ?? _gaugeList.FirstOrDefault(p => p.Model.Contains(deviceDetail[0]));

                    if (gauge != null)
                    {
                        _logger.Debug("Found gauge for " + deviceName);
                        int.TryParse(deviceDetail[1], out var capacity);

                        var gaugeCapacity = capacity == 0
                            ? gauge.Capacities[0]
                            : gauge.Capacities.Find(p => p.Capacity == capacity);

                        if (gaugeCapacity != null)
                        {
                            OnGaugeSelection(gaugeCapacity);
                            _logger.Debug($"{capacity} found as gauge capacity for {deviceName}");
                            return true;
                        }
                        _logger.Error("Couldn't find the gauge capacity. Try manual.");
                    }
                    else
                    {
                        _logger.Error("Couldn't find the gauge. Try manual.");
                    }
                }
            }

            // Every failure path, including a name without '-' or a capacity that is not found,
            // clears SelectedGauge, which raises GaugeUpdated with null.
            SelectedGauge = null;

            return false;
        }

        private void OnGaugeSelection(GaugeCapacity selectedGaugeCapacity)
        {
            // A null capacity is only logged and leaves the current selection unchanged.
            if (selectedGaugeCapacity != null)
            {
                // The previously selected capacity of the current gauge and of the chosen one's
                // gauge are cleared so that only one capacity stays selected.
                var currCap = SelectedGauge?.Capacities.Find(p => p != selectedGaugeCapacity && p.IsSelected == true);
                if(currCap != null)
                    currCap.IsSelected = false;

                selectedGaugeCapacity.Gauge.Capacities.ForEach(p => p.IsSelected = p == selectedGaugeCapacity);

                // Assigning through the property raises GaugeUpdated for the capacity's own gauge.
                SelectedGauge = selectedGaugeCapacity.Gauge;
                _logger.Debug($"Gauge selection is successful for {SelectedGauge.Model} - {SelectedGauge.SelectedCapacity}");
            }
            else
            {
                _logger.Debug($"Gauge selection is failed due to invalid capacity");
            }
            
        }

        internal void RefreshDevices()
        {
            OnRefresh(CommunicationType);
        }

        /// <summary>
        /// The gauge name and selected capacity are stored only when a gauge is selected. The
        /// configuration is written into the settings before Settings.Default.Save persists
        /// everything, including Baudrate.
        /// </summary>
        internal void SaveConfig()
        {
			if(_selectedGauge != null)
			{
                Properties.Settings.Default.GaugeName = _selectedGauge.Model;
                Properties.Settings.Default.GaugeCapacity = _selectedGauge.SelectedCapacity.Capacity;
			}
            _configuration.Save(Properties.Settings.Default);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// GaugeUpdated handlers run before ActiveDataSources is set, so they see the gauge's
        /// previous data sources. Exceptions, including ones thrown by handlers, are caught and
        /// logged at debug level.
        /// </summary>
        private void OnGaugeUpdated(Gauge value)
        {
            try
            {
                GaugeUpdated?.Invoke(this, new GaugeUpdatedEventArgs(value, ConnectedDevice));
                if (ConnectedDevice != null && value != null)
                {
                    _logger.Debug("Setting the connected datasources");
                    value.ActiveDataSources = Communicator.ConnectedDataSources?.ToArray();
                }
            }
            catch(Exception ex)
            {
                _logger.Debug(ex, "Error occured while invoking the gauge updated");
            }
        }

        /// <summary>
        /// Invoked synchronously on the UI dispatcher, since it shows dialogs and sets bound
        /// properties. Nothing happens for an unnamed device at the saved serial port while
        /// auto-connect is enabled. Otherwise, a DF2 device whose name UpdateGauge cannot match
        /// brings a warning and the gauge selector. In every other case, including a DF2 match, the
        /// else branch replaces SelectedGauge with a gauge built from the device name.
        /// </summary>
        private void OnConnected(GaugeDevice device)
        {
            _logger.Debug(device.DeviceName + " connected successfully");
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (!(!device.HasName &&
                    GeneralSettings.IsAutoConnectEnabled &&
                    device.Address.Trim() == Properties.Settings.Default.SerialPort)
                    )
                    if (device.IsDf2 && !UpdateGauge(device.DeviceName))
                    {
                        _logger.Debug("OnConnected: failed to UpdateGauge, about to prompt user");
                        MessageBoxService.ShowMessage(
                                LanguageManager.GetString("LOCMain_NoGaugeWarning"),
                                LanguageManager.GetString("LOCMain_Title"),
                                MessageButton.OK,
                                MessageIcon.Warning);

                        _logger.Debug("OnConnected: failed to UpdateGauge, about to show gauge selector ");
                        GaugeSelectionDialogService.ShowDialog(this, Array.Empty<object>());
                        _logger.Debug("OnConnected: failed to UpdateGauge, gauge selector done");
                    }
                    else
                    {
                        SelectedGauge = DeviceNameToGauge(device);
                    }
            });
        }

        /// <summary>
        /// Uses the device's name, or, when the communicator has a primary measuring source, that
        /// source's model with every "G" removed, followed by its unit. The text before the first
        /// space is split on '-', and the second part is parsed as an amount. For example,
        /// "DFS2-10N x" gives model text "DFS2-10N" and amount text "10N". A name with no '-' in
        /// that part throws. The gauge is always created as RS232 with its capacity selected.
        /// </summary>
        private Gauge DeviceNameToGauge(GaugeDevice device)
        {
            var deviceName = device.DeviceName;
            var dataSource = device.DataSource;
            var attachedDataSourceDescriptor = Communicator.PrimaryMeasuringSource;
            
            

			if (attachedDataSourceDescriptor != null)
			{
                deviceName = $"{attachedDataSourceDescriptor.Model.Replace("G", string.Empty)}{attachedDataSourceDescriptor.DataSource.Unit}";
                dataSource = attachedDataSourceDescriptor.DataSource;
			}

            var newid = deviceName.Split(' ');
            var originid = newid[0].Split('-');

            TypedUnits.Amount amt = new TypedUnits.Amount(originid.ElementAt(1).Trim());
            return new Gauge(newid[0], new GaugeCapacity(Convert.ToInt32(amt.Value), amt.Unit.Symbol) { IsSelected = true }, ECommunication.RS232, dataSource.QuantityType);
        }

        /// <summary>
        /// The directory changes only when the dialog returns true; the property setter then raises
        /// ExportDirectoryChanged.
        /// </summary>
        private void OnBrowseExportFolder()
        {
            var isUserSelected = FolderBrowserDialogService.ShowDialog();
            if (isUserSelected)
            {
                DefaultExportDirectory = FolderBrowserDialogService.ResultPath;
            }
        }

        /// <summary>
        /// Rebuilds the device list on the UI dispatcher and waits for it to finish, then
        /// auto-connects outside the dispatcher when not connected and auto-connect is enabled.
        /// Errors are logged, and DeviceSearchType is cleared in every case.
        /// </summary>
        private void OnDevicesScanned(object sender, DeviceScanEventArgs e)
        {
            try
            {
                var result = e.Devices;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    var previousGauge = SelectedGaugeDevice;
                    _serialPortDevices.Clear();
                    // Clearing the selection first means an empty or null scan result leaves no
                    // device selected.
                    SelectedGaugeDevice = null;

                    if (result != null && result.Any())
                    {
                        _serialPortDevices.AddRange(result);

                        // Load-sensing devices come first; the earlier choice is kept when a
                        // device at its address is found again.
                        var dfgGaugeDevices = _serialPortDevices.Where(p => p.DataSource.IsPrimaryLoad).ToArray();

                        if (dfgGaugeDevices.Any())
                        {
                            GaugeDevice previousSelectedDevice = null;
                            if (previousGauge != null)
                                previousSelectedDevice = dfgGaugeDevices.FirstOrDefault(p => p.Address == previousGauge.Address);
                            // The pick is cast to SerialPortGaugeDevice, so a device of another
                            // type leaves SelectedGaugeDevice null.
                            SelectedGaugeDevice = (previousSelectedDevice ?? dfgGaugeDevices.FirstOrDefault()) as SerialPortGaugeDevice;
                        }
                        else
                        {
                            SelectedGaugeDevice = _serialPortDevices.FirstOrDefault() as SerialPortGaugeDevice;
                        }
                    }
                });

                // auto connect
                if (!IsConnected && GeneralSettings.IsAutoConnectEnabled)
                    AutoConnect(SelectedGaugeDevice);
            }
            catch (Exception ex)
            {
                _logger.Error("Error in processing end of available ports {0}", ex.Message);
            }
            finally
            {
                DeviceSearchType = null;
            }
        }

        /// <summary>
        /// Connects only a device whose data source is primary. It calls Connect directly, so no
        /// error box appears on failure. The log line and Connect use SelectedGaugeDevice, which is
        /// the value the only caller passes in.
        /// </summary>
        private void AutoConnect(GaugeDevice forceGaugeDevice)
        {

            var canConnect = forceGaugeDevice != null &&
                             forceGaugeDevice.DataSource.IsPrimaryDataSource;
            _logger.Debug($"Initiating Auto Connection... - Can Connect {canConnect}");
            if (canConnect)
            {
                _logger.Debug("Auto connecting $" + SelectedGaugeDevice.DeviceName);
                Connect();
            }
        }


        private void OnExportDirectoryChanged()
        {
            ExportDirectoryChanged?.Invoke(this, new ExportDirectoryChangedEventArgs(DefaultExportDirectory));
        }

        protected override void OnParentViewModelChanged(object parentViewModel)
        {
            // SimulationViewModel is passed to AssignParentViewModel before the base handling of
            // the parent change.
            AssignParentViewModel(SimulationViewModel);
            base.OnParentViewModelChanged(parentViewModel);
        }

        /// <summary>
        /// Lets other code refresh bindings after the communicator's connection changes outside
        /// this class.
        /// </summary>
        public void UpdateConnectionState()
        {
            RaisePropertiesChanged(nameof(IsConnected));
        }
        /// <summary>
        /// Falls back to "DFS2-010" when no gauge name is saved. Otherwise it joins the saved name
        /// and capacity, so "DFS2" with 50 gives "DFS2-50", which UpdateGauge then parses.
        /// </summary>
        private void LoadDefaultGauge()
        {
            var deviceName = "DFS2-010";

            var defaultGauge = Properties.Settings.Default.GaugeName ?? string.Empty;
            _logger.Debug("LoadDefaultGauge:" + defaultGauge);
            if (!string.IsNullOrWhiteSpace(defaultGauge))
                deviceName = $"{defaultGauge}-{Properties.Settings.Default.GaugeCapacity}";

            UpdateGauge(deviceName);
        }
    }
}
