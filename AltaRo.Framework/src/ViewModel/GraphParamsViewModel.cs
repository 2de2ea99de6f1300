/*
 * Holds a test chart's graph settings: which quantity each primary axis plots, its unit, and the
 * two viewports. Setting DataSources rebuilds DataChannels, one QuantityInfo per source in the
 * same order. Changing an axis's quantity through its property or command sets the axis unit and
 * raises AxisChanged. Unit changes from the app-wide quantities update the axis unit strings and,
 * once a test is bound, are saved for that test. Reset binds a TestViewModel and settles both axes
 * on available channels, and Save and Load persist GraphParameters under the test's ID.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using RALMEFEN.Test.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Linq;
using System.Windows.Input;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
    public class AxisChangedEventArgs : EventArgs
    {
        public AxisChangedEventArgs(EAxis axis)
        {
            Axis = axis;
        }

        public EAxis Axis { get; private set; }
    }

    public class GraphParamsViewModel : ExtendedViewModelBase
    {
        public event EventHandler<AxisChangedEventArgs> AxisChanged;

        public event EventHandler<bool> EnableActiveReadingAnnotationChanged;

        private ICommand _yAxisChannelCommand;
        private ICommand _xAxisChannelCommand;
        /// <summary>
        /// Rebuilt whenever DataSources is set. Reset uses index 0 and index 1 as fallbacks, and
        /// OnGaugeChanged replaces index 1.
        /// </summary>
        private QuantityInfo[] _dataChannels = null;
        private DataSourceDescriptor[] _dataSources;
        private bool _enableActiveReadingAnnotation;

        public bool EnableActiveReadingAnnotation
        {
            get
            {
                return _enableActiveReadingAnnotation;
            }

            // Raises the event on every assignment, even an unchanged value, and raises no
            // PropertyChanged.
            set
            {
                _enableActiveReadingAnnotation = value;
                EnableActiveReadingAnnotationChanged?.Invoke(this, value);
            }
        }

        public DataSourceDescriptor[] DataSources
        {
            get
            {
                return _dataSources;
            }

            // DataChannels is rebuilt before the property change is raised, but DataChannels
            // itself is only raised later by Reset, OnGaugeChanged and UpdateUnit.
            set
            {
                _dataSources = value;
                OnDataSourceChanged();
                RaisePropertiesChanged("DataSources");
            }
        }

        /// <summary>
        /// These quantity shortcuts return null when no data source has that quantity.
        /// </summary>
        public QuantityInfo TimeDataChannel
        {
            get
            {
                return GetDataChannel(StandardUnits.EQuantity.Time);
            }
        }

        public QuantityInfo LoadDataChannel
        {
            get
            {
                return GetDataChannel(StandardUnits.EQuantity.Load);
            }
        }

        public QuantityInfo ExtensionDataChannel
        {
            get
            {
                return GetDataChannel(StandardUnits.EQuantity.Extension);
            }
        }

        public QuantityInfo TorqueDataChannel
        {
            get
            {
                return GetDataChannel(StandardUnits.EQuantity.Torque);
            }
        }

        public QuantityInfo[] DataChannels
        {
            get
            {
                return _dataChannels;
            }
        }

        public Unit XUnit
        {
            get
            {
                return PrimaryXAxis.Unit;
            }
        }

        public Unit YUnit
        {
            get
            {
                return PrimaryYAxis.Unit;
            }
        }

        public GraphAxis PrimaryXAxis { get { return GraphParameters.PrimaryXAxis; } }

        public GraphAxis PrimaryYAxis { get { return GraphParameters.PrimaryYAxis; } }

        public TestViewModel TestViewModel { get; private set; }
        public GraphParameter GraphParameters { get; private set; }

        public StandardUnits.EQuantity YAxisDataChannel
        {
            get
            {
                return GraphParameters.PrimaryYAxis.DataChannel;
            }

            // Setting the same quantity is a no-op. Otherwise the axis unit is updated and
            // AxisChanged is raised before PropertyChanged. The new quantity must be among
            // DataChannels, or OnAxisTypeChanged dereferences a null channel.
            set
            {
                if (GraphParameters.PrimaryYAxis.DataChannel != value)
                {
                    GraphParameters.PrimaryYAxis.DataChannel = value;
                    OnAxisTypeChanged(EAxis.PrimaryY, value);
                    RaisePropertiesChanged("YAxisDataChannel");
                }
            }
        }

        public StandardUnits.EQuantity XAxisDataChannel
        {
            get
            {
                return GraphParameters.PrimaryXAxis.DataChannel;
            }

            set
            {
                if (GraphParameters.PrimaryXAxis.DataChannel != value)
                {
                    GraphParameters.PrimaryXAxis.DataChannel = value;
                    OnAxisTypeChanged(EAxis.PrimaryX, value);
                    RaisePropertiesChanged("XAxisDataChannel");
                }
            }
        }

        public ICommand XAxisChannelCommand
        {
            get
            {
                if (_xAxisChannelCommand == null)
                {
                    // The parameter must be a QuantityInfo, or the cast throws. Both axis commands
                    // are created once and cached.
                    _xAxisChannelCommand = new RelayCommand((o) =>
                    {
                        this.XAxisDataChannel = ((QuantityInfo)o).QuantityType;
                    });
                }

                return _xAxisChannelCommand;
            }
        }

        public ICommand YAxisChannelCommand
        {
            get
            {
                if (_yAxisChannelCommand == null)
                {
                    _yAxisChannelCommand = new RelayCommand((o) =>
                    {
                        this.YAxisDataChannel = ((QuantityInfo)o).QuantityType;
                    });
                }

                return _yAxisChannelCommand;
            }
        }

        public IViewportManager ViewportManager
        {
            get
            {
                return GraphParameters.Viewport;
            }
        }

        public IViewportManager SecondaryViewportManager
        {
            get
            {
                return GraphParameters.SecondaryViewport;
            }
        }

        public ICommand ResetAxisCommand
        {
            get
            {
                return new RelayCommand(OnResetAxis);
            }
        }

        /// <summary>
        /// Returns the first channel of that quantity, or null if there is none.
        /// </summary>
        private QuantityInfo GetDataChannel(StandardUnits.EQuantity type)
        {
            return DataChannels.FirstOrDefault(p => p.QuantityType == type);
        }

        private void OnDataSourceChanged()
        {
            // Duplicate quantities among the sources give duplicate entries, and GetDataChannel
            // always returns the first of them.
            _dataChannels = DataSources.Select(ds => QuantityHelper.GetAppQuantityInfo(ds.QuantityType)).ToArray();
        }

        /// <summary>
        /// The axis unit is the base unit of the chosen quantity's channel.
        /// </summary>
        private void OnAxisTypeChanged(EAxis axisType, StandardUnits.EQuantity quantity)
        {
            Unit unit = GetDataChannel(quantity).BaseUnit;

            if (axisType == EAxis.PrimaryY)
            {
                this.GraphParameters.PrimaryYAxis.UnitString = unit.Symbol;
                OnAxisChanged(this.GraphParameters.PrimaryYAxis, axisType);
            }
            else
            {
                this.GraphParameters.PrimaryXAxis.UnitString = unit.Symbol;
                OnAxisChanged(this.GraphParameters.PrimaryXAxis, axisType);
            }
        }

        private void OnAxisChanged(GraphAxis axis, EAxis axisType)
        {
            // The sender is the GraphAxis itself, not this view model, and the args say which axis
            // it is.
            AxisChanged?.Invoke(axis, new AxisChangedEventArgs(axisType));
        }

        /// <summary>
        /// Only a GraphAxis parameter is reset. Both axis properties are raised because the
        /// parameter can be either axis.
        /// </summary>
        private void OnResetAxis(object obj)
        {
            var axis = obj as GraphAxis;

            if (axis != null)
            {
                axis.SetDefault();
                RaisePropertiesChanged("PrimaryXAxis");
                RaisePropertiesChanged("PrimaryYAxis");
            }
        }

        internal void Save()
        {
            this.GraphParameters.Save(TestViewModel.ForceTestDataSource, TestViewModel.Test.TestID);
        }

        internal void Load()
        {
            this.GraphParameters.Load(TestViewModel.ForceTestDataSource, TestViewModel.Test.TestID);
        }

        public GraphParamsViewModel(DataSourceDescriptor[] datasources, GeneralSettings settings)
        {
            // A time source and a load source must both be present, or reading .Unit on the null
            // result throws.
            var timeMaster = datasources.FirstOrDefault(p => p.QuantityType == StandardUnits.EQuantity.Time);
            var loadMaster = datasources.FirstOrDefault(p => p.QuantityType == StandardUnits.EQuantity.Load);
            GraphParameters = new GraphParameter(timeMaster.Unit, loadMaster.Unit, new DefaultViewportManager(), settings);
            this.DataSources = datasources;

            foreach (var q in QuantityHelper.AppQuantities)
            {
                q.UnitChanged += this.QuantityInfo_UnitChanged;
                q.DecimalPointChanged += this.QuantityInfo_DecimalPointChanged;
            }
        }

        private void QuantityInfo_DecimalPointChanged(object sender, DecimalPointChangedEventArgs e)
        {
        }

        /// <summary>
        /// Updates the unit strings first, then, once a test is bound, saves the axis whose unit
        /// type matches. The X axis is checked first, so at most one axis is saved per change.
        /// </summary>
        private void QuantityInfo_UnitChanged(object sender, UnitChangedEventArgs e)
        {
            UpdateUnit(e.Unit);

            if (this.TestViewModel != null)
            {
                if (e.Unit.UnitType == this.PrimaryXAxis.Unit.UnitType)
                {
                    this.PrimaryXAxis.Save(TestViewModel.ForceTestDataSource, this.TestViewModel.Test.TestID, true);
                }
                else if (e.Unit.UnitType == this.PrimaryYAxis.Unit.UnitType)
                {
                    this.PrimaryYAxis.Save(TestViewModel.ForceTestDataSource, this.TestViewModel.Test.TestID, false);
                }
            }
        }

        /// <summary>
        /// This assigns the channel directly, so unlike the XAxisDataChannel and YAxisDataChannel
        /// setters it neither updates the unit string nor raises AxisChanged.
        /// </summary>
        private void ChangeAxisDataChannel(QuantityInfo qInfo, GraphAxis axis)
        {
            if (qInfo.QuantityType != axis.DataChannel)
            {
                axis.DataChannel = qInfo.QuantityType;
            }
        }

        /// <summary>
        /// The zoom is queued on the viewport at high priority. Both axes auto-ranged zooms fully,
        /// and one auto-ranged axis zooms along that axis only. With neither auto-ranged the
        /// surface is just redrawn, with its ranges left as they are.
        /// </summary>
        public void ZoomExtents(IViewportManager viewportManager)
        {
            viewportManager.BeginInvoke(() =>
            {
                if (PrimaryXAxis.IsAutoRange && PrimaryYAxis.IsAutoRange)
                {
                    viewportManager.ZoomExtents();
                }
                else if (PrimaryYAxis.IsAutoRange)
                {
                    viewportManager.ZoomExtentsY();
                }
                else if (PrimaryXAxis.IsAutoRange)
                {
                    viewportManager.ZoomExtentsX();
                }
                else
                {
                    viewportManager.InvalidateParentSurface(RangeMode.None);
                }
            }, SciChart.Core.Framework.DispatchPriority.High);
        }

        /// <summary>
        /// The chained constructor builds from TestDataSources, and Reset then replaces them with
        /// the test's DataSources.
        /// </summary>
        public GraphParamsViewModel(TestViewModel testViewModel, GeneralSettings settings)
            : this(testViewModel.TestDataSources, settings)
        {
            Reset(testViewModel);
        }

        public void Reset(TestViewModel testViewModel)
        {
            this.TestViewModel = testViewModel;
            this.DataSources = testViewModel.DataSources;
            // An axis whose quantity is not among the channels falls back to the first channel for
            // X and the second for Y, so a fallback needs at least two channels. For example, with
            // channels [Time, Load] and Y on Torque, Y becomes Load.
            var qX = _dataChannels.FirstOrDefault(p => p.QuantityType == this.PrimaryXAxis.DataChannel) ?? _dataChannels[0];
            ChangeAxisDataChannel(qX, this.PrimaryXAxis);
            var qY = _dataChannels.FirstOrDefault(p => p.QuantityType == this.PrimaryYAxis.DataChannel) ?? _dataChannels[1];
            ChangeAxisDataChannel(qY, this.PrimaryYAxis);
            RaisePropertiesChanged("DataChannels");
        }

        public void ZoomExtents()
        {
            ZoomExtents(ViewportManager);
            ZoomExtents(SecondaryViewportManager);
        }

        /// <summary>
        /// Acts only while no test is bound, i.e. after the data-source constructor alone. The
        /// gauge's quantity replaces the second channel, X follows it unless X plots Time, and Y
        /// always follows. For example, X on Time, Y on Load and gauge Torque leaves X on Time and
        /// moves Y to Torque.
        /// </summary>
        internal void OnGaugeChanged(StandardUnits.EQuantity quantityType)
        {
            if (this.TestViewModel == null)
            {
                _dataChannels[1] = QuantityHelper.GetAppQuantityInfo(quantityType);

                if (this.PrimaryXAxis.DataChannel != StandardUnits.EQuantity.Time)
                {
                    this.PrimaryXAxis.DataChannel = quantityType;
                }

                if (this.PrimaryYAxis.DataChannel != quantityType)
                {
                    this.PrimaryYAxis.DataChannel = quantityType;
                }

                RaisePropertiesChanged("DataChannels");
            }
        }

        /// <summary>
        /// Picks the first channel whose base unit is compatible with the new unit and sets its
        /// symbol on every axis plotting that quantity, which can be both axes. DataChannels is
        /// raised even when no channel matches.
        /// </summary>
        private void UpdateUnit(Unit unit)
        {
            var dc = _dataChannels.FirstOrDefault(p => p.BaseUnit.IsCompatibleTo(unit));

            if (dc != null)
            {
                if (this.PrimaryXAxis.DataChannel == dc.QuantityType)
                {
                    this.PrimaryXAxis.UnitString = unit.Symbol;
                }

                if (this.PrimaryYAxis.DataChannel == dc.QuantityType)
                {
                    this.PrimaryYAxis.UnitString = unit.Symbol;
                }
            }

            RaisePropertiesChanged("DataChannels");
        }
    }
}
