/*
 * Holds the settings for a spring-rate result and computes it as the slope of load over extension
 * between two points on the trace. Type chooses the channel that locates the two points
 * (extension, load or a height data point). It also chooses whether the bounds are absolute
 * amounts or percentages of a design load or extension. Calculate finds the times where that
 * channel crosses the lower and upper bounds, reads load and extension at both times and divides
 * the differences. The Magnitude and Unit properties split each Amount for UI binding and raise
 * change notifications. Validate clamps values to 0–100 while a percent type is active.
 */
using System;
using StandardUnits;
using RALMEFEN.Test.Common;
using RALMEFEN.ResultManager;
using System.Xml.Serialization;
using TypedUnits;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable()]
    public class SpringRateConfig : ResultManager.ResultCustomProperty
    {
        // Internal data.
        private SpringRateType _type;
        /// <summary>
        /// The defaults are a design load of 10 N, load bounds of 0–10 N, extension bounds of 0–10
        /// mm and percent bounds of 20–80.
        /// </summary>
        private Amount _designLoad = new Amount(10, ForceUnits.Newton);
        private Amount _designExtension = new Amount(0, LengthUnits.MilliMeter);
        private Amount _lowerLoad = new Amount(0, ForceUnits.Newton);
        private Amount _upperLoad = new Amount(10, ForceUnits.Newton);
        private Amount _lowerExtn = new Amount(0, LengthUnits.MilliMeter);
        private Amount _upperExtn = new Amount(10, LengthUnits.MilliMeter);
        private Amount _lowerPercent = new Amount(20.0);
        private Amount _upperPercent = new Amount(80.0);
        private DataSourceDataPoint _loadDataSource;    
        private DataSourceDataPoint _extensionDataSource;

        /// <summary>
        /// At least one load and one length data point must exist, because taking index 0 of an
        /// empty collection throws.
        /// </summary>
        public SpringRateConfig()
        {
            _loadDataSource = LoadDataSourceItems[0];
            _extensionDataSource = ExtnDataSourceItems[0];
        }
        // UI binding properties.
        public ObservableCollection<DataSourceDataPoint> LoadDataSourceItems { get { return DataPointsOfType(EQuantity.Load); } }
        public ObservableCollection<DataSourceDataPoint> ExtnDataSourceItems { get { return DataPointsOfType(EQuantity.Length); } }
        public DataSourceDataPoint LoadDataSource { get { return _loadDataSource; } set { _loadDataSource = value; OnPropertyChanged(nameof(this.LoadDataSource)); } }
        public DataSourceDataPoint ExtensionDataSource { get { return _extensionDataSource; } set { _extensionDataSource = value; OnPropertyChanged(nameof(this.ExtensionDataSource)); } }
        /// <summary>
        /// Lower, Upper and the Is...Type flags all derive from _type, so every one of them is
        /// re-notified when Type changes.
        /// </summary>
        public SpringRateType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged(nameof(this.Type));
                OnPropertyChanged(nameof(this.IsExtensionType));
                OnPropertyChanged(nameof(this.IsLoadType));
                OnPropertyChanged(nameof(this.IsPercentType));
                OnPropertyChanged(nameof(this.Lower));
                OnPropertyChanged("LowerMagnitude");
                OnPropertyChanged("LowerUnit");
                OnPropertyChanged(nameof(this.Upper));
                OnPropertyChanged("UpperMagnitude");
                OnPropertyChanged("UpperUnit");
            }
        }
        public Amount DesignLoad { set { _designLoad = value; OnPropertyChanged(nameof(this.DesignLoad)); OnPropertyChanged(nameof(this.DesignLoadMagnitude)); OnPropertyChanged(nameof(this.DesignLoadUnit)); } get { return _designLoad; } }
        public double DesignLoadMagnitude { set { _designLoad = new Amount(value, DesignLoadUnit); OnPropertyChanged(nameof(this.DesignLoadMagnitude)); } get { return _designLoad.Value; } }
        /// <summary>
        /// A unit change keeps the number and does not convert it: 10 N set to kN becomes 10 kN.
        /// Going through DesignLoad raises all three notifications.
        /// </summary>
        public Unit DesignLoadUnit { set { DesignLoad = new Amount(DesignLoadMagnitude, value); OnPropertyChanged(nameof(this.DesignLoadUnit)); } get { return _designLoad.Unit; } }
        public Amount DesignExtension { set { _designExtension = value; OnPropertyChanged(nameof(this.DesignExtension)); OnPropertyChanged(nameof(this.DesignExtensionMagnitude)); OnPropertyChanged(nameof(this.DesignExtensionUnit)); } get { return _designExtension; } }
        public double DesignExtensionMagnitude { set { _designExtension = new Amount(value, DesignExtensionUnit); OnPropertyChanged(nameof(DesignExtensionMagnitude)); } get { return _designExtension.Value; } }
        public Unit DesignExtensionUnit { set { _designExtension = new Amount(DesignExtensionMagnitude, value); OnPropertyChanged(nameof(DesignExtensionUnit)); } get { return _designExtension.Unit; } }
        /// <summary>
        /// Only the Amount setters run Validate; the Magnitude setters below store the number as
        /// given.
        /// </summary>
        public Amount LowerPercent { set { Validate(ref value); _lowerPercent = value; OnPropertyChanged(nameof(LowerPercent)); OnPropertyChanged(nameof(LowerPercentMagnitude)); } get { return _lowerPercent; } }
        public double LowerPercentMagnitude { set { _lowerPercent = new Amount(value); OnPropertyChanged(nameof(LowerPercentMagnitude)); } get { return _lowerPercent.Value; } }
        public Amount LowerLoad { set { Validate(ref value); _lowerLoad = value; OnPropertyChanged(nameof(LowerLoad)); OnPropertyChanged(nameof(LowerLoadMagnitude)); OnPropertyChanged(nameof(LowerLoadUnit)); } get { return _lowerLoad; } }
        public double LowerLoadMagnitude { set { _lowerLoad = new Amount(value, LowerLoadUnit); OnPropertyChanged(nameof(LowerLoadMagnitude)); } get { return _lowerLoad.Value; } }
        public Unit LowerLoadUnit { set { _lowerLoad = new Amount(LowerLoadMagnitude, value); OnPropertyChanged(nameof(LowerLoadUnit)); } get { return _lowerLoad.Unit; } }
        public Amount LowerExtn { set { Validate(ref value); _lowerExtn = value; OnPropertyChanged(nameof(LowerExtn)); OnPropertyChanged(nameof(LowerExtnMagnitude)); OnPropertyChanged(nameof(LowerExtnUnit)); } get { return _lowerExtn; } }
        public double LowerExtnMagnitude { set { _lowerExtn = new Amount(value, LowerExtnUnit); OnPropertyChanged(nameof(LowerExtnMagnitude)); } get { return _lowerExtn.Value; } }
        public Unit LowerExtnUnit { set { _lowerExtn = new Amount(LowerExtnMagnitude, value); OnPropertyChanged(nameof(LowerExtnUnit)); } get { return _lowerExtn.Unit; } }
        public Amount UpperPercent { set { Validate(ref value); _upperPercent = value; OnPropertyChanged(nameof(UpperPercent)); OnPropertyChanged(nameof(UpperPercentMagnitude)); } get { return _upperPercent; } }
        public double UpperPercentMagnitude { set { _upperPercent = new Amount(value); OnPropertyChanged(nameof(UpperPercentMagnitude)); } get { return _upperPercent.Value; } }
        public Amount UpperLoad { set { Validate(ref value); _upperLoad = value; OnPropertyChanged(nameof(UpperLoad)); OnPropertyChanged(nameof(UpperLoadMagnitude)); OnPropertyChanged(nameof(UpperLoadUnit)); } get { return _upperLoad; } }
        public double UpperLoadMagnitude { set { _upperLoad = new Amount(value, UpperLoadUnit); OnPropertyChanged(nameof(UpperLoadMagnitude)); } get {return _upperLoad.Value; } }
        public Unit UpperLoadUnit { set { _upperLoad = new Amount(UpperLoadMagnitude, value); OnPropertyChanged(nameof(UpperLoadUnit)); } get { return _upperLoad.Unit; } }
        public Amount UpperExtn { set { Validate(ref value); _upperExtn = value; OnPropertyChanged(nameof(UpperExtn)); OnPropertyChanged(nameof(UpperExtnMagnitude)); OnPropertyChanged(nameof(UpperExtnUnit)); } get { return _upperExtn; } }
        public double UpperExtnMagnitude { set { _upperExtn = new Amount(value, UpperExtnUnit); OnPropertyChanged(nameof(UpperExtnMagnitude)); } get { return _upperExtn.Value; } }
        public Unit UpperExtnUnit { set { _upperExtn = new Amount(UpperExtnMagnitude, value); OnPropertyChanged(nameof(UpperExtnUnit)); } get { return _upperExtn.Unit; } }

        /// <summary>
        /// Height shares the extension bounds. For the percent types this returns the raw
        /// percentage, which Calculate then scales by the design value. Any other type gives null.
        /// </summary>
        private Amount Lower { get { switch (_type)
            {
                case SpringRateType.Extension:
                case SpringRateType.Height:
                    return _lowerExtn;
                case SpringRateType.Load:
                    return _lowerLoad;
                case SpringRateType.PercentDesignLoad:
                case SpringRateType.PercentDesignExtension:
                    return _lowerPercent;
                default:
                    return null;
            } } }
        private Amount Upper { get { switch (_type)
            {
                case SpringRateType.Extension:
                case SpringRateType.Height:
                    return _upperExtn;
                case SpringRateType.Load:
                    return _upperLoad;
                case SpringRateType.PercentDesignLoad:
                case SpringRateType.PercentDesignExtension:
                    return _upperPercent;
                default:
                    return null;
            } } }

        /// <summary>
        /// True when at least one length data point is not an actual data source. The Height type
        /// relies on such a point.
        /// </summary>
        public bool IsHeightSupported
        {
            get
            {
                return DataPointItems.FirstOrDefault(X => X.QuantityType == EQuantity.Length && X.IsActualDataSource == false) != null;
            }
        }
        public bool IsExtensionType { get { return _type == SpringRateType.Extension || _type == SpringRateType.Height; } }
        public bool IsLoadType { get { return _type == SpringRateType.Load; } }
        public bool IsPercentType { get { return _type == SpringRateType.PercentDesignExtension || _type == SpringRateType.PercentDesignLoad; } }
        public static string[] EventNames { get { return new string[] { "Point 1", "Point 2" }; } }
        /// <summary>
        /// Returns the spring rate in the base spring-rate unit, or null when either bound is not
        /// crossed within the limits. Events are filled only on success.
        /// </summary>
        public static Amount Calculate(IResultData source, SpringRateConfig cfg, out List<ResultEvent> events, Amount limitStart, Amount limitEnd)
        {
            events = new List<ResultEvent>();

            //
            // Get the reference data point we need based on the type of calculation.
            //
            DataSourceDataPoint inDataPoint = null;

            // The percent types locate points on the same channel as their plain counterparts;
            // only the bound values differ.
            switch (cfg.Type)
            {
                case SpringRateType.Extension:
                case SpringRateType.PercentDesignExtension:
                    inDataPoint = cfg.ExtensionDataSource;
                    break;
                case SpringRateType.Load:
                case SpringRateType.PercentDesignLoad:
                    inDataPoint = cfg.LoadDataSource;
                    break;
                //
                // Uses the additional height data point.
                //
                case SpringRateType.Height:
                    inDataPoint = ResultDataPointHelper.HeightDataPoint;
                    break;
            }

            //
            // Get starting values.
            //
            Amount lower = cfg.Lower;
            Amount upper = cfg.Upper;

            // For example, a DesignLoad of 10 N with LowerPercent 20 and UpperPercent 80 gives
            // bounds of 2 N and 8 N on the load channel.
            if (cfg.Type == SpringRateType.PercentDesignExtension)
            {
                lower = cfg.DesignExtension * cfg.LowerPercent.Value / 100.0;
                upper = cfg.DesignExtension * cfg.UpperPercent.Value / 100.0;
            }
            else if (cfg.Type == SpringRateType.PercentDesignLoad)
            {
                lower = cfg.DesignLoad * cfg.LowerPercent.Value / 100.0;
                upper = cfg.DesignLoad * cfg.UpperPercent.Value / 100.0;
            }

            //
            // Begin iteration.
            //
            Amount lowerLimit = null;
            Amount upperLimit = null;

            // Each bound is searched separately over the whole limit range, so the two times can
            // come out in either order.
            lowerLimit = source.SelectIntercept(lower, inDataPoint, limitStart, limitEnd,false);

            if (lowerLimit == null)
            {
                return null;
            }

            upperLimit = source.SelectIntercept(upper, inDataPoint, limitStart, limitEnd, false);

            if (upperLimit == null)
            {
                return null;
            }

            //
            // Check order of points.
            // Lower/higher load.or
            //  Lower/higher extension
            //
            if (lowerLimit > upperLimit)
            {
                // The swap puts the two times in time order, so Point 1 is always the earlier
                // event.
                Amount temp = lowerLimit;
                lowerLimit = upperLimit;
                upperLimit = temp;
            }

            //
            // We now have 2 potentially valid Times.
            // Re-fetch lower and upper data points in case we are working with heights.
            // We now have the lower/upper times/offsets.
            //
            ResultDataPoint dataLower = lowerLimit == null ? null : source.SelectDataPoint(lowerLimit);
            // Load and extension are re-read at both times whatever channel located them, so a
            // Height search still yields load over extension.
            Dictionary<DataSourceDataPoint, Amount> dataUpper = source.SelectDataPoint(upperLimit);
            Amount loadLower = new Amount((dataLower == null) ? 0.0 : dataLower[cfg.LoadDataSource].Value, ResultDataPoint.GetUnitOf(cfg.LoadDataSource));
            Amount extnLower = new Amount((dataLower == null) ? 0.0 : dataLower[cfg.ExtensionDataSource].Value, ResultDataPoint.GetUnitOf(cfg.ExtensionDataSource));
            Amount loadUpper = new Amount(dataUpper[cfg.LoadDataSource].Value, ResultDataPoint.GetUnitOf(cfg.LoadDataSource));
            Amount extnUpper = new Amount(dataUpper[cfg.ExtensionDataSource].Value, ResultDataPoint.GetUnitOf(cfg.ExtensionDataSource));
            // For example, load going from 2 N to 8 N while extension goes from 1 mm to 4 mm gives
            // 6 N / 3 mm = 2 N/mm before conversion.
            Amount retVal = ((loadUpper - loadLower) / (extnUpper - extnLower)).ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.SpringRate));

            events.Add(new ResultEvent(lowerLimit, EventNames[0]));
            events.Add(new ResultEvent(upperLimit, EventNames[1]));
            return retVal;
        }

        /// <summary>
        /// Clamps to unitless 0 and 100 only while Type is a percent type. For other types the
        /// value passes through unchanged, so percentages set earlier are not re-checked when Type
        /// changes.
        /// </summary>
        private void Validate(ref Amount value)
        {
            if (Type == SpringRateType.PercentDesignExtension || Type == SpringRateType.PercentDesignLoad)
            {
                Amount min = new Amount(0.0, Unit.None);
                Amount max = new Amount(100.0, Unit.None);

                if (value < min)
                {
                    value = min;
                }
                else if (value > max)
                {
                    value = max;
                }
            }
        }         

        /// <summary>
        /// Only the bounds active for the current Type are compared through Lower and Upper. Two
        /// Load configs that differ only in their extension or percent bounds count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            SpringRateConfig p = (SpringRateConfig)obj;
            return (this.Type == p.Type && this.DesignLoad == p.DesignLoad && this.DesignExtension == p.DesignExtension && this.Lower == p.Lower && this.Upper == p.Upper && this.LoadDataSource == p.LoadDataSource && this.ExtensionDataSource == p.ExtensionDataSource);
        }
        public bool Equals(SpringRateConfig p)
        {
            if ((object)p == null)
            {
                return false;
            }
            return Equals((object)p);
        }
        /// <summary>
        /// Sums the truncated magnitudes and enum values, so configs that differ only in fractions
        /// or units can share a hash; Equals still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Type + (int)((double?)DesignLoad).Value + (int)((double?)DesignExtension).Value + (int)((double?)Lower).Value + (int)((double?)Upper).Value + (int)LoadDataSource.DataSource.Type + (int)ExtensionDataSource.DataSource.Type;
        }
    } // End class SpringRateConfig.
} // End namespace RALMEFEN.GeneralPurposeResults.
