/*
 * Lets the user build an ordered list of quantity and unit pairs plus a data folder, and then
 * drives a simulation gauge device through the communicator shared with the main view model.
 * Setting IsEnabled always disconnects first: true reseeds the list from the main view model's
 * data sources, and false runs the configuration view's connect command. Activation uses the first
 * force or extension pair to pick a data source connection and creates the simulation device once.
 * It connects that device only when nothing is connected and raises GaugeUpdated, then hands the
 * folder and the full quantity-to-unit map to the device. Each command is rebuilt with its
 * CanExecute check every time its property is read.
 */
using AltaRo.Common;
using AltaRo.Communication;
using DevExpress.Mvvm;
using RALMEFEN.Jallatix.Devices.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RALMEFEN.Test.Common;
using TypedUnits;
using StandardUnits;
using Unit = TypedUnits.Unit;

namespace AltaRo.Framework.ViewModel {
    public class SimulationViewModel : DialogHelperObservableObject, IGaugeEvent {
        /// <summary>
        /// Taken from the main view model in the constructor, so connecting or disconnecting here
        /// changes the main view model's connection too.
        /// </summary>
        internal JallatixGaugeCommunication Communicator { get; private set; }
        private readonly MainViewModel _mainViewModel;
        /// <summary>
        /// Created on the first activation that resolves a connection and reused afterwards,
        /// because ??= keeps the first device even when a later activation resolves a different
        /// connection.
        /// </summary>
        private GaugeDevice _simulationGaugeDevice;
        #region Properties

        private string _folderPath;
        public string FolderPath {
            get => _folderPath;
            set => SetProperty(ref _folderPath, value);
        }

        public ObservableCollection<QuantityUnitPair> QuantitySourceMap { get; set; } =
            new ObservableCollection<QuantityUnitPair>();

        public Unit[] UnitSource { get; set; }

        private string _selectedQuantity;
        public string SelectedQuantity {
            get => _selectedQuantity;
            set {
                SetValue(ref _selectedQuantity, value);
                // Runs on every assignment, even when the value is unchanged, and the value must
                // be an EQuantity name, because Enum.Parse throws for anything else, including
                // null.
                OnSelectedQuantityChanged(value);
            }
        }

        private Unit _selectedUnit;
        public Unit SelectedUnit {
            get => _selectedUnit;
            set => SetValue(ref _selectedUnit, value);
        }

        private QuantityUnitPair _selectedQuantityUnitMap;
        public QuantityUnitPair SelectedQuantityUnitMap {
            get => _selectedQuantityUnitMap;
            set => SetProperty(ref _selectedQuantityUnitMap, value);
        }

        private bool _isEnabled;
        public bool IsEnabled {
            get => _isEnabled;
            set {
                SetProperty(ref _isEnabled, value);
                // Runs on every assignment, so setting the same value again still disconnects and
                // either reseeds the list or reconnects.
                OnEnabled(value);
            }
        }

        public event EventHandler<GaugeUpdatedEventArgs> GaugeUpdated;

        #endregion

        public SimulationViewModel(MainViewModel mainViewModel) {
            _mainViewModel = mainViewModel;
            Communicator = _mainViewModel.Communicator;
        }

        #region Command

        public ICommand BrowseFolderCommand => new DelegateCommand(OnBrowseFolder);

        /// <summary>
        /// Activation needs a folder and at least two pairs, which OnActivate checks again before
        /// it looks for a connection.
        /// </summary>
        public ICommand ActivateCommand =>
            new DelegateCommand(OnActivate,
                                    () => !string.IsNullOrEmpty(FolderPath) &&
                                            QuantitySourceMap.Count > 1);

        /// <summary>
        /// Blocks a quantity that is already listed, because OnActivate builds a dictionary keyed
        /// by quantity, and Dictionary.Add throws on a duplicate key.
        /// </summary>
        public DelegateCommand AddCommand => new DelegateCommand(OnAdd,
                                                                 () => SelectedQuantity != null
                                                                        && SelectedUnit != null
                                                                        && QuantitySourceMap.FirstOrDefault(p =>
                                                                                p.Quantity == SelectedQuantity) ==
                                                                        null);

        public DelegateCommand DeleteCommand => new DelegateCommand(OnDelete,
                                                                        () => QuantitySourceMap.Count > 0 &&
                                                                                SelectedQuantityUnitMap != null);

        /// <summary>
        /// Equals against the first or last item disables moving past the ends; with an empty list
        /// FirstOrDefault is null and the selection check fails first.
        /// </summary>
        public DelegateCommand MoveUpCommand => new DelegateCommand(OnMoveUp,
                                                                        () => SelectedQuantityUnitMap != null &&
                                                                                !SelectedQuantityUnitMap.Equals(
                                                                                        QuantitySourceMap
                                                                                                .FirstOrDefault()));

        public DelegateCommand MoveDownCommand => new DelegateCommand(OnMoveDown,
                                                                          () => SelectedQuantityUnitMap != null &&
                                                                                  !SelectedQuantityUnitMap.Equals(
                                                                                          QuantitySourceMap
                                                                                                  .LastOrDefault()));

        #endregion

        #region Event Responder

        private void OnEnabled(bool enabled) {
            // Disconnecting before both branches means simulation and real-device modes never
            // share a live connection.
            if (Communicator.IsConnected) Communicator.Disconnect();

            if (enabled) {
                ResetQuantitySourceMap();
            }
            else {
                var command = _mainViewModel.ConfigurationViewModel.ConnectCommand;
                // Passes true as the command parameter, but only when the configuration view says
                // the command can run.
                if (command.CanExecute(null)) command.Execute(true);
            }
        }

        /// <summary>
        /// Targets outside the list are ignored: with three items and the last one selected,
        /// MoveDown asks for index 3 and nothing changes. The pair is saved before RemoveAt and
        /// assigned back after Insert, so the moved item stays selected.
        /// </summary>
        private void MoveTo(int fromIndex, int toIndex) {
            if (toIndex > -1 && toIndex < QuantitySourceMap.Count) {
                var pair = SelectedQuantityUnitMap;
                QuantitySourceMap.RemoveAt(fromIndex);
                QuantitySourceMap.Insert(toIndex, pair);
                SelectedQuantityUnitMap = pair;
            }
        }

        private void OnMoveUp() {
            var index = QuantitySourceMap.IndexOf(SelectedQuantityUnitMap);
            MoveTo(index, index - 1);
        }

        private void OnMoveDown() {
            var index = QuantitySourceMap.IndexOf(SelectedQuantityUnitMap);
            MoveTo(index, index + 1);
        }

        private void OnBrowseFolder() {
            if (FolderBrowserDialogService.ShowDialog())
                FolderPath = FolderBrowserDialogService.ResultPath;
        }

        private void OnActivate() {
            try {
                DataSourceDescriptor connection = null;
                // List order decides which pair wins: for [Extension, PullMasterForce], Extension
                // is used to find the connection.
                var mainDataPair = QuantitySourceMap.FirstOrDefault(p =>
                                                                            p.Quantity == EQuantity.PullMasterForce
                                                                                    .ToString() ||
                                                                            p.Quantity == EQuantity.PullSpecimenForce
                                                                                    .ToString() ||
                                                                            p.Quantity == EQuantity.Extension
                                                                                    .ToString());

                if (mainDataPair != null && QuantitySourceMap.Count > 1) {
                    // The quantity is held as a string in the list, so it is parsed back to
                    // EQuantity to match a data source's QuantityType.
                    var quantityType = (EQuantity) Enum.Parse(typeof(EQuantity), mainDataPair.Quantity);

                    connection = _mainViewModel.SupportedDataSources
                                               .FirstOrDefault(p => p.QuantityType == quantityType)?.Connection;
                }

                // With no matching pair or data source, activation silently does nothing.
                if (connection != null) {
                    _simulationGaugeDevice ??= ComlessGaugeDevice.GetSimulationDevice(connection);
                    var simulationDevice = _simulationGaugeDevice.Device as SimulationDevice;
                    // On a repeat activation while connected, only the parameters below are
                    // resent; no new gauge is announced.
                    if (!Communicator.IsConnected)
                    {
                        // The gauge is described with a single selected capacity expressed in the
                        // connection's unit symbol.
                        var gauge = new Gauge(simulationDevice.ReadConfiguration().Model,
                                              new[] { new GaugeCapacity(75, connection.Unit.Symbol) { IsSelected = true } },
                                              ECommunication.RS232, connection.QuantityType);
                        Communicator.Connect(_simulationGaugeDevice);
                        GaugeUpdated?.Invoke(this,
                                             new GaugeUpdatedEventArgs(gauge, _simulationGaugeDevice));
                    }

                    var detail = new Dictionary<string, Unit>();
                    // Every pair is sent, not only the one that chose the connection, keyed by
                    // quantity name.
                    foreach (var element in QuantitySourceMap) detail.Add(element.Quantity, element.Unit);

                    simulationDevice?.SetParameters(FolderPath, detail);
                }
            }
            catch (Exception e) {
                // Any failure, such as a duplicate key or a failed parse, is shown as a message
                // instead of propagating.
                MessageBoxService.Show(e.Message);
            }
        }

        private void OnDelete() {
            try {
                QuantitySourceMap.Remove(SelectedQuantityUnitMap);
            }
            catch { }
        }

        #endregion

        #region Methods

        private void OnSelectedQuantityChanged(string value) {
            var quantityType = (EQuantity) Enum.Parse(typeof(EQuantity), value);
            // Choosing a quantity replaces the unit choices and preselects that quantity's base
            // unit.
            UnitSource = UnitProvider.GetUnits(quantityType).ToArray();
            SelectedUnit = BaseUnits.GetBaseUnit(quantityType);
            // UnitSource is an auto-property with no notification of its own, so its change is
            // raised here.
            RaisePropertiesChanged("UnitSource");
        }

        private void OnAdd() {
            QuantitySourceMap.Add(new QuantityUnitPair(SelectedQuantity, SelectedUnit));
        }

        private void ResetQuantitySourceMap() {
            QuantitySourceMap.Clear();
            // Each connected data source is added, and Displacement is always added, each in its
            // base unit.
            foreach (var element in _mainViewModel.SupportedDataSources)
                if (element.IsConnected || element.QuantityType == EQuantity.Displacement)
                    QuantitySourceMap.Add(new QuantityUnitPair(element.QuantityType.ToString(),
                                                             BaseUnits.GetBaseUnit(element.QuantityType)));
        }

        #endregion
    }
}
