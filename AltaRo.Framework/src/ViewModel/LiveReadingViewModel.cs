/*
 * Shows live readings for each attached data source and keeps, per group, which source feeds the
 * communicator. Rows are rebuilt from descriptors, with their enabled and reading-source flags
 * loaded from ForceTestDataSource. The reading source is then resolved from the saved setting or
 * from per-quantity defaults, pushed to Communicator.ExecutingDataSource, and written back to the
 * store. Later flag changes on a row arrive through its events and repeat the push, the saved name
 * and the write-back. Reading packets come in through Update after the constructor registers with
 * the reading sink.
 */
using AltaRo.Framework;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using System.Linq;
using JallatixCommon;
using DevExpress.Mvvm.POCO;
using AltaRo.Common;
using AltaRo.Communication;
using RALMEFEN.Devices;
using TypedUnits;
using StandardUnits;
using RALMEFEN.Jallatix.Devices;
using System.Runtime.InteropServices.ComTypes;
using AltaRo.Framework.Model;
using AltaRo.Framework.Properties;

namespace AltaRo.Framework.ViewModel
{
    public class LiveReadingViewModel : ExtendedViewModelBase, IReceiver<IReadingPacket[]>
    {
        /// <summary>
        /// Store of each source's enabled and reading-source flags; it is read when rows are built
        /// and written on each change.
        /// </summary>
        private readonly ForceTestDataSource _forceTestDataSource;
        private ICollectionView _dataSourceCollectionView;
        private bool _isEnabled = true;
        private bool _isSimulationData;

        public ICommunicator Communicator { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public ObservableCollection<DataSourceReadingViewModel> DataSourceReadings { get; }

        public bool IsSimulationData
        {
            get { return _isSimulationData; }
            set { SetProperty(ref _isSimulationData, value); }
        }

        public ICollectionView DataSourceCollectionView
        {
            get => _dataSourceCollectionView;
            private set => SetProperty(ref _dataSourceCollectionView, value);
        }

        /// <summary>
        /// Only the first packet is used. Each row looks up its value under its quantity type's
        /// integer value as a string, e.g. a quantity whose enum value is 2 reads key "2", and a
        /// row with no match keeps its last reading. An empty array changes nothing, while null
        /// clears every row.
        /// </summary>
        public void Update(IReadingPacket[] data)
        {
            if (data != null)
            {
                if (data.Any())
                {
                    foreach (var reading in DataSourceReadings)
                    {
                        if (data[0] != null)
                        {
                            if (data[0].Readings.TryGetValue(((int)reading.QuantityType).ToString(), out var amountReading))
                            {
                                reading.UpdateReading(amountReading);
                            }
                        }
                    }
                    // True only for a staged packet whose Tag is set and true; any other packet
                    // sets IsSimulationData to false.
                    IsSimulationData = data[0] is StagedReadingPacket stagedReadingPack && stagedReadingPack.Tag != null && (bool)stagedReadingPack.Tag;
                }
            }
            else
            {
                DataSourceReadings?.ForEach(p => p.UpdateReading(null));
            }
        }

        public void UpdateAttachedDataSources(AttachedDataSourceDescriptor[] dataSourceDescriptors)
        {
            // Old rows are dropped and new ones built, so every flag below is re-derived from the
            // store on each call.
            DataSourceReadings.Clear();
            foreach(var dataSourceDescriptor in dataSourceDescriptors) 
            {
                DataSourceReadingViewModel dataSourceReadingViewModel = new DataSourceReadingViewModel(dataSourceDescriptor); 
                // A source the store has no entry for starts disabled and not a reading source.
                if (_forceTestDataSource.GetDataSourceInfo(dataSourceDescriptor, out bool isEnabled, out bool isReadingSource) == false)
                {
                    isEnabled = false;
                    isReadingSource = false;
                }

                dataSourceReadingViewModel.ReadingFormat.IsEnabled = isEnabled;
                dataSourceReadingViewModel.ReadingFormat.IsReadingSource = isReadingSource;

                DataSourceReadings.Add(dataSourceReadingViewModel);
            }

            // The reading source must be resolved before the push to the communicator, so the
            // communicator receives the final selection.
            ValidateReadingSource();

            UpdateExecutingDataSource();

            // Writes every row back, which also saves the resolved flags and creates entries for
            // sources the store did not know.
            DataSourceReadings.ForEach(UpdateDb);
            // Handlers are attached only after the flags above are set, so those initial changes
            // reach none of this class's handlers.
            DataSourceReadings.ForEach(p => p.IsReadingSourceChanged += OnReadingSourceChanged);
            DataSourceReadings.ForEach(p => p.IsEnabledChanged += OnLiveDisplayChanged);

            DataSourceCollectionView?.GroupDescriptions.Clear();

            // The view is built over an array copy, so it reflects the rows as of this call; it is
            // grouped by GroupName.
            DataSourceCollectionView = CollectionViewSource.GetDefaultView(DataSourceReadings.ToArray());
            DataSourceCollectionView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(DataSourceReadingViewModel.GroupName)));
        }

        void UpdateDb(DataSourceReadingViewModel viewModel)
        {
            _forceTestDataSource.UpdateDataSourceInfo(viewModel.AttachedDataSource, viewModel.ReadingFormat.IsEnabled, viewModel.ReadingFormat.IsReadingSource);
        }

        private void OnLiveDisplayChanged(object sender, bool e)
        {
            UpdateDb(sender as DataSourceReadingViewModel);
        }

        /// <summary>
        /// Keeps one reading source per group. With none, the first row of the same quantity is
        /// picked, unless it is a TCM. With more than one, the group's are cleared and its first row
        /// is chosen.
        /// </summary>
        private void SetDefaultReadingSource(DataSourceReadingViewModel ds)
        {
            // Null when no row has the requested quantity; then nothing is chosen.
            if (ds != null)
            {
                if (!DataSourceReadings.Any(p => p.AttachedDataSource.GroupName == ds.GroupName && p.ReadingFormat.IsReadingSource))
                {
                    var readingSource = DataSourceReadings.FirstOrDefault(p => p.AttachedDataSource.DataSource.QuantityType == ds.QuantityType);
                    if (readingSource != null)
                    {
                        readingSource.ReadingFormat.IsReadingSource = !readingSource.AttachedDataSource.IsTCM;
                    }
                }
                else
                {
                    if (DataSourceReadings.Count(p => p.AttachedDataSource.GroupName == ds.GroupName && p.ReadingFormat.IsReadingSource) > 1)
                    {
                        DataSourceReadings.Where(p => p.AttachedDataSource.GroupName == ds.GroupName).ForEach(p => p.ReadingFormat.IsReadingSource = false);
                        DataSourceReadings.First(p => p.AttachedDataSource.GroupName == ds.GroupName).ReadingFormat.IsReadingSource = true;
                    }
                }
            }
        }

        private void ValidateReadingSource()
        {
            bool readingsourceDetected = false;
            // A saved source name wins: if a row with that name exists, it becomes the only
            // reading source in its group. Other groups keep their loaded flags, and the defaults
            // below are skipped.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.DataSource))
            {
                var readingSource = DataSourceReadings.FirstOrDefault(p => p.Name == Properties.Settings.Default.DataSource);
                if (readingSource != null)
                {
                    DataSourceReadings.Where((p) => p.GroupName == readingSource.GroupName && p.Name != Properties.Settings.Default.DataSource).
                        ForEach((p) => p.ReadingFormat.IsReadingSource = false);
                    readingSource.ReadingFormat.IsReadingSource = true;

                    readingsourceDetected = true;
                }
            }

            if (!readingsourceDetected)
            {
                // Defaults are applied per quantity in the order distance, force, time.
                SetDefaultReadingSource(DataSourceReadings.FirstOrDefault(p => p.QuantityType == StandardUnits.EQuantity.Distance));
                SetDefaultReadingSource(DataSourceReadings.FirstOrDefault(p => p.QuantityType == StandardUnits.EQuantity.Force));
                SetDefaultReadingSource(DataSourceReadings.FirstOrDefault(p => p.QuantityType == StandardUnits.EQuantity.Time));
            }
        }

        private void UpdateExecutingDataSource()
        {
            // Every flagged row across all groups is sent, possibly as an empty array.
            Communicator.ExecutingDataSource = DataSourceReadings.Where(p => p.ReadingFormat.IsReadingSource).Select(p => p.AttachedDataSource).ToArray();
        }

        private void OnReadingSourceChanged(object sender, bool enabled)
        {
            if (DataSourceReadings.Any())
            {
                UpdateExecutingDataSource();
            }
            else
            {
                // With no rows, null is sent rather than an empty array.
                Communicator.ExecutingDataSource = null;
            }

            // Selecting a source saves its name, so ValidateReadingSource prefers it on the next
            // rebuild; clearing one keeps the saved name.
            if (enabled)
            {
                if (sender is DataSourceReadingViewModel val)
                {
                    Properties.Settings.Default.DataSource = val.Name;
                    Properties.Settings.Default.Save();
                }
            }

            UpdateDb(sender as DataSourceReadingViewModel);
        }

        public LiveReadingViewModel(ICommunicator communicator, ForceTestDataSource forceTestDataSource, IObserver<IReadingPacket[]> readingSink, AttachedDataSourceDescriptor[] attachedDataSourceDescriptors = null)
        {
            _forceTestDataSource = forceTestDataSource;
            Communicator = communicator;
            readingSink.Register(this);
            // The collection has to exist before UpdateAttachedDataSources runs, because that
            // method clears and refills it.
            DataSourceReadings = new ObservableCollection<DataSourceReadingViewModel>();
            if (attachedDataSourceDescriptors != null)
                UpdateAttachedDataSources(attachedDataSourceDescriptors);
        }

        /// <summary>
        /// IsEnabled mirrors the LiveDisplayVisible setting in both directions through Load and
        /// Save.
        /// </summary>
        internal void Load(Settings settings)
        {
            IsEnabled = settings.LiveDisplayVisible;
        }

        internal void Save(Settings settings)
        {
            settings.LiveDisplayVisible = _isEnabled;
        }

        /// <summary>
        /// Gives the first connected source of the gauge's quantity the gauge's text as its model,
        /// but only if it has none. It then rebuilds all rows from the connected sources, even when
        /// the gauge is null.
        /// </summary>
        internal void OnGaugeUpdated(Gauge gauge)
        {
            if (gauge != null)
            {
                var ds = Communicator.ConnectedDataSources?.FirstOrDefault(p => p.DataSource.QuantityType == gauge.Type);
                if(ds != null)
                {
                    if(string.IsNullOrEmpty(ds.Model))
                    {
                        ds.Model = gauge.ToString();
                    }
                }
            }
            UpdateAttachedDataSources(Communicator.ConnectedDataSources.ToArray());
        }
    }
}
