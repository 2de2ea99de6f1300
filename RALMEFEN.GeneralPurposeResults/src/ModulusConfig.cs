/*
 * Holds the settings for a modulus calculation: the method to use, two chord limits and a secant
 * limit as unit-carrying amounts, a greatest-slope threshold with an on/off switch, and the load
 * and extension channels. Each chord limit and the secant limit is also tied to a source channel.
 * Each amount can be set whole, or through separate magnitude and unit properties that rebuild the
 * stored Amount, and every setter raises property-change notices for bound views. Choosing a new
 * source for a chord or the secant resets that limit's unit to the base unit of the source's
 * quantity. The modulus and slope results read these settings from their property slot 0, and
 * equality compares every setting.
 */
using System;
using System.Linq;
using StandardUnits;
using TypedUnits;
using RALMEFEN.ResultManager;
using NLog;
using RALMEFEN.Test.Common;
using System.Collections.ObjectModel;


namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable()]
    public class ModulusConfig : ResultCustomProperty
    {
        #region Private Variables

        /// <summary>
        /// Greatest slope is the method until Type is changed.
        /// </summary>
        private EModulusType _type = EModulusType.GreatestSlope;

        /// <summary>
        /// Chord limits default to 5 N and 30 N; each keeps its own unit, which a change of its
        /// source replaces without converting the number.
        /// </summary>
        private Amount _chord1 = new Amount(5, ForceUnits.Newton);
        private Amount _chord2 = new Amount(30, ForceUnits.Newton);
        /// <summary>
        /// The secant limit is a length, 30 mm, which fits the extension channel that the
        /// constructor picks as its source.
        /// </summary>
        private Amount _secant = new Amount(30, LengthUnits.MilliMeter);

        /// <summary>
        /// The threshold is 7 N; whether it applies is held separately in
        /// _useGreatestSlopeThreshold, which starts false.
        /// </summary>
        private Amount _greatestSlopeThreshold = new Amount(7, ForceUnits.Newton);

        /// <summary>
        /// Channels that the chord and secant limits refer to; null when the constructor finds no
        /// channel of the wanted quantity.
        /// </summary>
        private DataSourceDataPoint _chord1Source;
        private DataSourceDataPoint _chord2Source;
        private DataSourceDataPoint _secantSource;
        private bool _useGreatestSlopeThreshold = false;

        /// <summary>
        /// Load and extension channels; NonProportionalExtension reads these from the slope
        /// result's configuration.
        /// </summary>
        private DataSourceDataPoint _loadDataSource;
        private DataSourceDataPoint _extensionDataSource;

        #endregion

        #region Constructor

        /// <summary>
        /// Picks the first force channel for load and for both chords, and the first extension
        /// channel for extension and for the secant. The [0] indexers throw if either channel list
        /// is empty, while FirstOrDefault leaves a chord or secant source null when no channel of
        /// that quantity exists.
        /// </summary>
        public ModulusConfig()
            : base()
        {
            _loadDataSource = LoadDataSourceItems[0];
            _extensionDataSource = ExtnDataSourceItems[0];

            var defaultDataPoint = this.DataPointItems.FirstOrDefault(X => X.QuantityType == EQuantity.Force);

            _chord1Source = defaultDataPoint;
            _chord2Source = defaultDataPoint;

            var secantDataPoint = this.DataPointItems.FirstOrDefault(X => X.QuantityType == EQuantity.Extension);

            _secantSource = secantDataPoint;
        }

        #endregion

        #region Public Properties

        #region Readonly
        
        /// <summary>
        /// Each read calls DataPointsOfType with force or extension; the constructor takes element
        /// 0 of each list.
        /// </summary>
        public ObservableCollection<DataSourceDataPoint> LoadDataSourceItems { get { return this.DataPointsOfType(EQuantity.Force); } }

        public ObservableCollection<DataSourceDataPoint> ExtnDataSourceItems { get { return this.DataPointsOfType(EQuantity.Extension); } }

        #endregion

        #region General Properties

        public EModulusType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        #endregion

        #region Chord1
        
        /// <summary>
        /// Replacing the whole amount also raises notices for the magnitude and unit views, because
        /// both are derived from _chord1.
        /// </summary>
        public Amount Chord1
        {
            get { return _chord1; }
            set 
            {
                _chord1 = value;
                OnPropertyChanged("Chord1Magnitude");
                OnPropertyChanged("Chord1Unit");
                OnPropertyChanged("Chord1");
            }
        }

        /// <summary>
        /// Keeps the current unit and swaps the number, so 5 N set to 10 gives 10 N; only this
        /// property's notice is raised.
        /// </summary>
        public double Chord1Magnitude
        {
            get { return _chord1.Value; }
            set 
            {
                _chord1 = new Amount(value, this.Chord1Unit);
                OnPropertyChanged("Chord1Magnitude");
            }
        }

        /// <summary>
        /// Keeps the number and swaps the unit with no conversion: 5 N set to kilonewton becomes 5
        /// kN, not 0.005 kN.
        /// </summary>
        public Unit Chord1Unit
        {
            get { return _chord1.Unit; }
            set 
            {
                _chord1 = new Amount(_chord1.Value, value);
                OnPropertyChanged("Chord1Unit");
            }
        }

        /// <summary>
        /// value must not be null, because its quantity is read. Switching the source resets the
        /// unit through Chord1Unit to the base unit of that quantity, so 5 N with an extension
        /// source becomes 5 in the base length unit.
        /// </summary>
        public DataSourceDataPoint Chord1Source
        {
            get { return _chord1Source; }
            set 
            { 
                _chord1Source = value;
                this.Chord1Unit = BaseUnits.GetBaseUnit(value.QuantityType);
                OnPropertyChanged("Chord1Source");
                OnPropertyChanged("Chord1");
            }
        }

        #endregion

        #region Chord2

        /// <summary>
        /// Same pattern as Chord1, for the upper chord limit.
        /// </summary>
        public Amount Chord2
        {
            get { return _chord2; }
            set 
            {
                _chord2 = value;
                OnPropertyChanged("Chord2Magnitude");
                OnPropertyChanged("Chord2Unit");
                OnPropertyChanged("Chord2");
            }
        }

        /// <summary>
        /// Swaps the number and keeps the unit, as Chord1Magnitude does.
        /// </summary>
        public double Chord2Magnitude
        {
            get { return _chord2.Value; }
            set 
            {
                _chord2 = new Amount(value, this.Chord2Unit);
                OnPropertyChanged("Chord2Magnitude");
            }
        }

        /// <summary>
        /// Swaps the unit and keeps the number, with no conversion.
        /// </summary>
        public Unit Chord2Unit
        {
            get { return _chord2.Unit; }
            set 
            {
                _chord2 = new Amount(_chord2.Value, value);
                OnPropertyChanged("Chord2Unit");
            }
        }

        /// <summary>
        /// As for Chord1Source, the number stays and the unit becomes the base unit of the new
        /// source's quantity; a null value throws.
        /// </summary>
        public DataSourceDataPoint Chord2Source
        {
            get { return _chord2Source; }
            set
            {
                _chord2Source = value;
                this.Chord2Unit = BaseUnits.GetBaseUnit(value.QuantityType);
                OnPropertyChanged("Chord2Source");
                OnPropertyChanged("Chord2");
            }
        }

        #endregion

        #region Secant

        /// <summary>
        /// Same pattern as the chord amounts, for the secant limit.
        /// </summary>
        public Amount Secant
        {
            get { return _secant; }
            set 
            {
                _secant = value;
                OnPropertyChanged("SecantMagnitude");
                OnPropertyChanged("SecantUnit");
                OnPropertyChanged("Secant");
            }
        }

        public double SecantMagnitude
        {
            get { return _secant.Value; }
            set 
            {
                _secant = new Amount(value, this.SecantUnit);
                OnPropertyChanged("SecantMagnitude");
            }
        }

        public Unit SecantUnit
        {
            get { return _secant.Unit; }
            set 
            {
                _secant = new Amount(_secant.Value, value);
                OnPropertyChanged("SecantUnit");
            }
        }

        /// <summary>
        /// As for the chord sources, the number is kept and only the unit changes to the base unit
        /// of the new source's quantity; a null value throws.
        /// </summary>
        public DataSourceDataPoint SecantSource
        {
            get { return _secantSource; }
            set 
            { 
                _secantSource = value;
                this.SecantUnit = BaseUnits.GetBaseUnit(value.QuantityType);
                OnPropertyChanged("SecantSource");
                OnPropertyChanged("Secant");
            }
        }

        #endregion

        #region Greatest Slope Threshold

        public bool UseGreatestSlopeThreshold
        {
            get { return _useGreatestSlopeThreshold; }
            set
            {
                _useGreatestSlopeThreshold = value;
                OnPropertyChanged("UseGreatestSlopeThreshold");
            }
        }

        /// <summary>
        /// Raises notices for the magnitude and unit views; the two properties below rebuild the
        /// amount in the same way as the chord pairs do.
        /// </summary>
        public Amount GreatestSlopeThreshold
        {
            get { return _greatestSlopeThreshold; }
            set
            {
                _greatestSlopeThreshold = value;
                OnPropertyChanged("ThresholdMagnitude");
                OnPropertyChanged("ThresholdUnit");
            }
        }

        public double ThresholdMagnitude
        {
            get { return _greatestSlopeThreshold.Value; }
            set
            {
                _greatestSlopeThreshold = new Amount(value, ThresholdUnit);
                OnPropertyChanged("ThresholdMagnitude");
            }
        }

        public Unit ThresholdUnit
        {
            get { return _greatestSlopeThreshold.Unit; }
            set
            {
                _greatestSlopeThreshold = new Amount(_greatestSlopeThreshold.Value, value);
                OnPropertyChanged("ThresholdUnit");
            }
        }

        #endregion

        #region Data Sources

        public DataSourceDataPoint LoadDataSource
        {
            get { return _loadDataSource; }
            set 
            {
                _loadDataSource = value;
                OnPropertyChanged("LoadDataSource");
            }
        }

        public DataSourceDataPoint ExtensionDataSource
        {
            get { return _extensionDataSource; }
            set 
            {
                _extensionDataSource = value;
                OnPropertyChanged("ExtensionDataSource");
            }
        }

        #endregion
        #endregion

        #region Static Methods

        /// <summary>
        /// Returns a new array of five event names on each read; both modulus results pass it to
        /// their base constructor.
        /// </summary>
        public static string[] EventNames
        {
            get { return new string[] { "Chord Point 1", "Chord Point 2", "Greatest Slope Point 1", "Greatest Slope Point 2", "Secant Point" }; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Two configurations are equal when every setting matches, compared field by field with
        /// ==; any object that is not a ModulusConfig is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            ModulusConfig p = obj as ModulusConfig;
            // The cast to object makes this a plain reference null check.
            if ((object)p == null) return false;

            return ((_type == p._type) &&
                    (_chord1 == p._chord1) &&
                    (_chord1Source == p._chord1Source) &&
                    (_chord2 == p._chord2) &&
                    (_chord2Source == p._chord2Source) &&
                    (_secant == p._secant) &&
                    (_secantSource == p._secantSource) &&
                    (_useGreatestSlopeThreshold == p._useGreatestSlopeThreshold) &&
                    (_greatestSlopeThreshold == p._greatestSlopeThreshold) &&
                    (_loadDataSource == p._loadDataSource) &&
                    (_extensionDataSource == p._extensionDataSource));
        }

        /// <summary>
        /// The typed overload routes to the object override, so both give the same answer.
        /// </summary>
        public bool Equals(ModulusConfig p)
        {
            if ((object)p == null)
                return false;
            return this.Equals((object)p);
        }

        /// <summary>
        /// Sums the integer values of the method and of the two channels' data-source types, e.g. 1
        /// + 2 + 3 = 6; it throws if either channel, or its DataSource, is null.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_type + (int)_loadDataSource.DataSource.Type + (int)_extensionDataSource.DataSource.Type;
        }

        #endregion
    }
}
