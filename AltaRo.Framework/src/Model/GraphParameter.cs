/*
 * Groups the settings for one plotted graph: X and Y offsets, a live-view flag, the two primary
 * axes, and a line colour kept in a GeneralSettings object. It listens to both axes, turning a
 * UnitString change into UnitChanged with the axis identified, and answering AutoRangeEnabled by
 * queuing a zoom-to-extents along that axis on the viewport. Clone and CopyFrom transfer values
 * axis by axis, while Load and Save delegate to each axis with a flag saying whether it is the X
 * axis.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using SciChart.Charting.Visuals;
using SciChart.Charting.ViewportManagers;
using SciChart.Core.Framework;
using StandardUnits;
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml.Serialization;
using NLog;
using SciChart.Charting.Visuals.Axes;
using DevExpress.Mvvm;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Capture X, Y offset and flags if displayed in Live View.
    /// </summary>
    [Serializable]
    [XmlRoot("GraphParameter")]
    public class GraphParameter : ExtendedViewModelBase, ICloneable
    {
        #region Private members

        double _xOffset; // X Offset to be applied over X-Axis.

        double _yOffset; // Y Offset to be applied over Y-Axis.

        bool _displayOnLive;

        GraphAxis _primaryXAxis;

        GraphAxis _primaryYAxis;

        /// <summary>
        /// Clone passes the same instance, so LineColor and IsCustomColor are shared between a
        /// parameter and its clones.
        /// </summary>
        [NonSerialized]
        GeneralSettings _generalSettings;
        #endregion

        /// <summary>
        /// Raised only when UnitString changes on either primary axis.
        /// </summary>
        public event EventHandler<GraphUnitChangedEventArgs> UnitChanged;


        #region Public Property

        public double YOffset
        {
            get { return _yOffset; }

            set
            {
                _yOffset = value;
                RaisePropertiesChanged("YOffset");
            }
        }


        public double XOffset
        {
            get { return _xOffset; }

            set
            {
                _xOffset = value;
                RaisePropertiesChanged("XOffset");
            }
        }


        public bool DisplayOnLive
        {
            get { return _displayOnLive; }
            set
            {
                _displayOnLive = value;
                RaisePropertiesChanged("DisplayOnLive");
            }
        }

        [XmlElement(ElementName = "PrimaryXAxis", Type = typeof(GraphAxis))]
        public GraphAxis PrimaryXAxis
        {
            get { return _primaryXAxis; }
            set
            {
                // Replacing the axis moves the PropertyChanged subscription from the old axis to
                // the new one, so UnitChanged follows the current axis.
                if (_primaryXAxis != null)
                {
                    _primaryXAxis.PropertyChanged -= PrimaryXAxis_PropertyChanged;
                }
                _primaryXAxis = value;
                if (_primaryXAxis != null)
                {
                    _primaryXAxis.PropertyChanged += PrimaryXAxis_PropertyChanged;
                }
                RaisePropertiesChanged("PrimaryXAxis");
            }
        }

        [XmlElement(ElementName = "PrimaryYAxis", Type = typeof(GraphAxis))]
        public GraphAxis PrimaryYAxis
        {
            get { return _primaryYAxis; }
            set
            {
                // Same subscription handover as PrimaryXAxis.
                if (_primaryYAxis != null)
                {
                    _primaryYAxis.PropertyChanged -= PrimaryYAxis_PropertyChanged;
                }
                _primaryYAxis = value;
                if (_primaryYAxis != null)
                {
                    _primaryYAxis.PropertyChanged += PrimaryYAxis_PropertyChanged;
                }
                RaisePropertiesChanged("PrimaryYAxis");
            }
        }

        public Color LineColor
        {
            get
            {
                // Stored as RGB in the settings object and converted on every read and write.
                return ColorProvider.FromRGB(_generalSettings.LineColor);
            }
            set
            {
                _generalSettings.LineColor = ColorProvider.ToRGB(value);
                RaisePropertiesChanged("LineColor");
            }
        }

        public bool IsCustomColor
        {
            get
            {
                return _generalSettings.IsCustomColor;
            }
            set
            {
                _generalSettings.IsCustomColor = value;
                RaisePropertiesChanged("IsCustomColor");
            }
        }

        /// <summary>
        /// Supplied by the caller and shared with clones, while SecondaryViewport is a new
        /// DefaultViewportManager for each instance.
        /// </summary>
        [XmlIgnore]
        public IViewportManager Viewport { get; private set; }

        [XmlIgnore]
        public IViewportManager SecondaryViewport { get; private set; }


        #endregion

        /// <summary>
        /// Resets the offsets and both axes; DisplayOnLive keeps its value.
        /// </summary>
        private void SetDefault()
        {
            _xOffset = 0;
            _yOffset = 0;
            _primaryXAxis.SetDefault();
            _primaryYAxis.SetDefault();
        }

        #region Constructor and creation

        /// <summary>
        /// Used by Clone; the axes start with no unit and take their values from CopyFrom.
        /// </summary>
        private GraphParameter(IViewportManager viewPortManager, GeneralSettings settings)
            : this(Unit.None, Unit.None, viewPortManager, settings)
        {
        }

        public GraphParameter(Unit xUnit, Unit yUnit, IViewportManager viewPortManager, GeneralSettings settings)
        {
            Viewport = viewPortManager;
            SecondaryViewport = new DefaultViewportManager();
            _generalSettings = settings;
            // DataChannel is assigned after UnitString, and its setter replaces the unit with the
            // quantity's default base unit, so each axis ends with that default unit.
            _primaryXAxis = new GraphAxis() { UnitString = xUnit.Symbol, DataChannel = UnitTypeMapper.FromUnitType(xUnit.UnitType) };
            _primaryYAxis = new GraphAxis() { UnitString = yUnit.Symbol, DataChannel = UnitTypeMapper.FromUnitType(yUnit.UnitType) };
            // Subscribed after the initializers, so the unit changes made while building the axes
            // raise no UnitChanged.
            _primaryXAxis.PropertyChanged += PrimaryXAxis_PropertyChanged;
            _primaryYAxis.PropertyChanged += PrimaryYAxis_PropertyChanged;
            // Viewport is read when the event fires, so a zoom always targets the current viewport
            // manager.
            _primaryXAxis.AutoRangeEnabled += (s, e) =>
            {
                ZoomExtent(Viewport, true);
            };
            _primaryYAxis.AutoRangeEnabled += (s, e) =>
            {
                ZoomExtent(Viewport, false);
            };
        }

        /// <summary>
        /// Queued through the viewport manager's BeginInvoke at Normal priority instead of running
        /// inline. The cast requires the viewport manager to also implement ISciChartController.
        /// </summary>
        private void ZoomExtent(IViewportManager viewportManager, bool xAxis)
        {
            viewportManager.BeginInvoke(() =>
            {
                if (xAxis)
                {
                    ((ISciChartController)viewportManager).ZoomExtentsX();
                }
                else
                {
                    ((ISciChartController)viewportManager).ZoomExtentsY();
                }
            }, DispatchPriority.Normal);
        }

        #endregion

        #region DB Load/Save functions
        [NonSerialized]
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The offsets and live flag are set in the initializer, so CopyFrom finds them equal and
        /// only copies the axes. The clone shares Viewport and GeneralSettings with this instance.
        /// </summary>
        public object Clone()
        {
            GraphParameter graphParams = new GraphParameter(Viewport, _generalSettings) { _xOffset = this._xOffset, _yOffset = this._yOffset, _displayOnLive = this._displayOnLive };
            graphParams.CopyFrom(this);
            return graphParams;
        }

        /// <summary>
        /// Compares fields and uses setters only for differing values. Axes are copied in place, so
        /// the subscriptions on them stay attached. When bSave is true, the parameterless Save is
        /// called afterwards.
        /// </summary>
        public void CopyFrom(GraphParameter gParams, bool bSave = false)
        {
            if (_xOffset != gParams._xOffset)
            {
                XOffset = gParams.XOffset;
            }
            if (_yOffset != gParams._yOffset)
            {
                YOffset = gParams.YOffset;
            }
            if (_displayOnLive != gParams._displayOnLive)
            {
                DisplayOnLive = gParams.DisplayOnLive;
            }

            _primaryXAxis.CopyFrom(gParams.PrimaryXAxis);
            _primaryYAxis.CopyFrom(gParams.PrimaryYAxis);
            if (bSave)
            {
                this.Save();
            }
        }

        internal void Save()
        {
        }
        internal void Save(ForceTestDataSource forceTestDataSource, int testID)
        {
            // The flag tells each axis whether to save itself as the X or the Y axis record.
            PrimaryXAxis.Save(forceTestDataSource, testID, true);
            PrimaryYAxis.Save(forceTestDataSource, testID, false);
        }

        #endregion
        private void PrimaryYAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.UnitChanged != null)
            {
                if (e.PropertyName == "UnitString")
                {
                    // Reports the axis's Unit, which maps the "None" string to the default unit.
                    this.UnitChanged.Invoke(this, new GraphUnitChangedEventArgs(_primaryYAxis, _primaryYAxis.Unit, EAxis.PrimaryY));
                }
            }
        }

        private void PrimaryXAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (this.UnitChanged != null)
            {
                if (e.PropertyName == "UnitString")
                {
                    this.UnitChanged.Invoke(this, new GraphUnitChangedEventArgs(_primaryXAxis, _primaryXAxis.Unit, EAxis.PrimaryX));
                }
            }
        }

        internal void Load(ForceTestDataSource forceTestDataSource, int testID)
        {
            // Each axis replays its stored settings through setters, so unit changes made during
            // loading raise UnitChanged.
            PrimaryXAxis.Load(forceTestDataSource, testID, true);
            PrimaryYAxis.Load(forceTestDataSource, testID, false);
        }
    }
}
