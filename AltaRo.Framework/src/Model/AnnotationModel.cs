/*
 * Base model for a chart annotation: a name and text, two points (X1,Y1) and (X2,Y2), display
 * flags and colors, and links to the quantity on each axis. Each subclass fixes its Type and the
 * coordinates it allows, and decides how a drag moves it. Coordinates round-trip through a
 * comma-separated invariant string that Load reads, and Save hands the model with its Type to the
 * data source. Setting a non-null XQuantityInfo or YQuantityInfo moves the unit and decimal event
 * subscriptions to the new instance. It then calls the OnUnitChanged hook for both axes, which the
 * range subclasses use to keep their limit units in line.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;
using NLog;
using System;
using System.Data;
using System.Windows;
using System.Windows.Media;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    public abstract class AnnotationModel : ExtendedViewModelBase, IAnnotationModel, ICopyable<IAnnotationModel>
    {
        #region Fields
        protected Logger Logger = LogManager.GetCurrentClassLogger();
        private string _name;
        private string _text;
        private double _x1;
        private double _y1;
        private double _x2;
        private double _y2;
        private bool _isEditable;
        private bool _isVisible;
        private Color _foreground;
        private Color _background;
        private QuantityInfo _xQuantityInfo;
        private QuantityInfo _yQuantityInfo;
        private bool _limitToMeasurement;
        #endregion Fields

        #region Properties

        public abstract EAnnotation Type { get; }

        public abstract EPointCoordinate AllowedCoordinates { get; }

        /// <summary>
        /// Starts at 0 in the constructor; Load sets it from the ID column and CopyFrom from the
        /// source, and only this assembly can set it otherwise.
        /// </summary>
        public int UniqueId
        {
			get; internal set;
		}

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, nameof(Name));
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                SetProperty(ref _text, value, nameof(Text));
            }
        }

        public virtual double X1
        {
            get { return _x1; }
            set { SetProperty(ref _x1, value, nameof(X1)); }
        }

        public virtual double Y1
        {
            get { return _y1; }
            set { SetProperty(ref _y1, value, nameof(Y1)); }
        }

        public virtual double X2
        {
            get { return _x2; }
            set { SetProperty(ref _x2, value, nameof(X2)); }
        }

        public virtual double Y2
        {
            get { return _y2; }
            set { SetProperty(ref _y2, value, nameof(Y2)); }
        }

        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                SetProperty(ref _isEditable, value, nameof(IsEditable));
            }
        }

        /// <summary>
        /// Reads true only when the stored flag is set and CanDisplayOnGraph agrees, so a range
        /// whose limit does not match its axis quantity reads hidden even after IsVisible = true;
        /// the setter stores only the flag.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible && CanDisplayOnGraph();
            }
            set
            {
                SetProperty(ref _isVisible, value, nameof(IsVisible));
            }
        }

        public bool ShowValues { get; set; }

        public bool IsUserDefined
        { get; set; }

        public Color Foreground
        {
            get { return _foreground; }
            set
            {
                SetProperty(ref _foreground, value);
            }
        }

        public Color Background
        {
            get { return _background; }
            set
            {
                SetProperty(ref _background, value);
            }
        }

        public QuantityInfo XQuantityInfo
        {
            get { return _xQuantityInfo; }
            set
            {
                // Unsubscribing from the old instance first means reassigning the same instance
                // leaves one subscription, not two, and an instance taken off this axis no longer
                // calls back.
                Unfollow(_xQuantityInfo);
                _xQuantityInfo = value;
                OnQuantityInfoChanged(EAxis.PrimaryX, value);
            }
        }

        public QuantityInfo YQuantityInfo
        {
            get { return _yQuantityInfo; }
            set
            {
                Unfollow(_yQuantityInfo);
                _yQuantityInfo = value;
                OnQuantityInfoChanged(EAxis.PrimaryY, value);
            }
        }

        public bool LimitToMeasurement
        {
            get { return _limitToMeasurement; }
            set { SetProperty(ref _limitToMeasurement, value, nameof(LimitToMeasurement)); }
        }

        public TestRecord[] TestRecords { get; set; }

        public int TestID { get; set; }

        public long CreatedAt { get; set; }

        public object Tag { get; set; }

        #endregion Properties


        #region Constructors

        /// <summary>
        /// Chains to the full constructor with a null name, empty text and all coordinates 0.
        /// </summary>
        protected AnnotationModel() : this(null)
        {
        }

        protected AnnotationModel(string name) : this(name, string.Empty, 0, 0, 0, 0)
        {
        }

        protected AnnotationModel(string name, double x1, double y1, double x2, double y2) :
            this(name, string.Empty, x1, y1, x2, y2)
        {
        }

        /// <summary>
        /// A single point: X2 and Y2 repeat X1 and Y1, so (5, 7) gives (5,7)-(5,7).
        /// </summary>
        protected AnnotationModel(string name, string text, double x1, double y1) : this(name, text, x1, y1, x1, y1)
        {
        }

        /// <summary>
        /// Coordinates go straight into fields, so overridden coordinate setters in subclasses
        /// don't run during construction; CreatedAt holds the UTC tick count at creation until Load
        /// or CopyFrom replace it.
        /// </summary>
        protected AnnotationModel(string name, string text, double x1 = 0, double y1 = 0, double x2 = 0, double y2 = 0)
        {
            UniqueId = 0;
            _name = name;
            _text = text;
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
            _isVisible = true;
            // Both colors start gray, the same fallback Load uses when a stored color can't be
            // parsed.
            Background = Foreground = Colors.Gray;
            CreatedAt = DateTime.UtcNow.Ticks;
        }


        #endregion Constructors

        #region Methods

        public virtual void Save(ForceTestDataSource datasource)
        {
            datasource.SaveAnnotation(this, Type);
        }

        /// <summary>
        /// Expects the columns ID, DisplayName, Editable, Created, Coordinates, ShowValues,
        /// IsUserDefined, LimitToMeasurement, Color and TextColor; DisplayName goes to Text and
        /// Name is not read. Flag columns are parsed as integers and any value above 0 counts as
        /// true, so "1" gives true and "0" false.
        /// </summary>
        public virtual void Load(DataRow dataRow)
        {
            UniqueId = Convert.ToInt32(dataRow["ID"]);
            Text = dataRow["DisplayName"].ToString();
            IsEditable = Convert.ToInt32(dataRow["Editable"].ToString()) > 0;
            CreatedAt = Convert.ToInt64(dataRow["Created"]);
            // Goes through the virtual coordinate setters, so range subclasses also update their
            // limit values here.
            StringToCoordinates(dataRow["Coordinates"].ToString());
            ShowValues = Convert.ToInt32(dataRow["ShowValues"].ToString()) > 0;
            IsUserDefined = Convert.ToInt32(dataRow["IsUserDefined"].ToString()) > 0;
            LimitToMeasurement = Convert.ToInt32(dataRow["LimitToMeasurement"].ToString()) > 0;
            try
            {
                // Both colors are parsed in one try block, so if only TextColor fails, the already
                // parsed Background is also reset to gray.
                Background = (Color)ColorConverter.ConvertFromString(dataRow["Color"].ToString());
                Foreground = (Color)ColorConverter.ConvertFromString(dataRow["TextColor"].ToString());
            }
            catch (Exception ex)
            {
                Background = Foreground = Colors.Gray;
                Logger.Debug(ex, "Error occured while decoding Background color for annoatations");
            }

        }

        /// <summary>
        /// For X1=1.5, Y1=2, X2=3, Y2=4 this gives "1.5,2,3,4", the format StringToCoordinates
        /// reads back.
        /// </summary>
        public virtual string CoordinatesToString()
        {
            // Invariant, so a culture with comma decimals still gives four comma-separated parts.
            return FormattableString.Invariant($"{X1},{Y1},{X2},{Y2}");
        }

        /// <summary>
        /// Needs at least four comma-separated numbers in invariant format; fewer parts raise
        /// IndexOutOfRangeException and extra parts are ignored. Values go through the property
        /// setters, so change notifications fire.
        /// </summary>
        public virtual void StringToCoordinates(string coordinatesString)
        {
            var coordinates = coordinatesString.Split(',');
            X1 = Convert.ToDouble(coordinates[0], System.Globalization.CultureInfo.InvariantCulture);
            Y1 = Convert.ToDouble(coordinates[1], System.Globalization.CultureInfo.InvariantCulture);
            X2 = Convert.ToDouble(coordinates[2], System.Globalization.CultureInfo.InvariantCulture);
            Y2 = Convert.ToDouble(coordinates[3], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Default for annotations with no axis condition; the range models override it, and
        /// IsVisible combines it with the stored flag.
        /// </summary>
        public virtual bool CanDisplayOnGraph()
        {
            return true;
        }

        /// <summary>
        /// Receives all four coordinates of the dragged shape; each subclass takes only the ones it
        /// allows, and the range models treat NaN as not moved.
        /// </summary>
        public abstract void Dragged(double x1, double y1, double x2, double y2);

        /// <summary>
        /// Called when QuantityInfo is set for the annotationModel
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="qInfo"></param>
        private void OnQuantityInfoChanged(EAxis axis, QuantityInfo qInfo)
        {
            // A non-null quantity on either axis refreshes both axes and is followed for its unit
            // and decimal changes; null skips the refresh.
            if (qInfo != null)
            {
                qInfo.UnitChanged += QInfo_UnitChanged;
                qInfo.DecimalPointChanged += QInfo_DecimalPointChanged;
                OnUnitChanged(EAxis.PrimaryX);
                OnUnitChanged(EAxis.PrimaryY);
            }
        }

        private void Unfollow(QuantityInfo qInfo)
        {
            if (qInfo != null)
            {
                qInfo.UnitChanged -= QInfo_UnitChanged;
                qInfo.DecimalPointChanged -= QInfo_DecimalPointChanged;
            }
        }

        /// <summary>
        /// The sender is matched by reference against the current infos; if the same instance sits
        /// on both axes only the X branch runs, and an instance on neither axis is ignored.
        /// </summary>
        private void QInfo_DecimalPointChanged(object sender, DecimalPointChangedEventArgs e)
        {
            if (sender == _xQuantityInfo)
            {
                OnDecimalsChanged(EAxis.PrimaryX);
            }
            else if (sender == _yQuantityInfo)
            {
                OnDecimalsChanged(EAxis.PrimaryY);
            }
        }

        private void QInfo_UnitChanged(object sender, UnitChangedEventArgs e)
        {
            if (sender == _xQuantityInfo)
            {
                OnUnitChanged(EAxis.PrimaryX);
            }
            else if (sender == _yQuantityInfo)
            {
                OnUnitChanged(EAxis.PrimaryY);
            }
        }

        /// <summary>
        /// Called for both axes whenever a non-null quantity info is set, and for one axis when its
        /// info reports a unit change.
        /// </summary>
        protected virtual void OnUnitChanged(EAxis eAxis)
        {
        }

        protected virtual void OnDecimalsChanged(EAxis eAxis)
        {

        }

        public abstract IAnnotationModel Copy();

        /// <summary>
        /// Writes fields directly, so no change notifications fire, subclass setters don't run, and
        /// this model does not subscribe to the copied quantity infos. TestRecords and both
        /// quantity infos are the same instances as in the source.
        /// </summary>
        public virtual void CopyFrom(IAnnotationModel obj)
        {
            UniqueId = obj.UniqueId;

            _name = obj.Name;
            _name = obj.Name;
            _text = obj.Text;
            _x1 = obj.X1;
            _y1 = obj.Y1;
            _x2 = obj.X2;
            _y2 = obj.Y2;
            // Reads the source's IsVisible getter, so a source hidden by CanDisplayOnGraph copies
            // as not visible even when its own flag is set.
            _isVisible = obj.IsVisible;
            _isEditable = obj.IsEditable;
            _foreground = obj.Foreground;
            _background = obj.Background;
            IsUserDefined = obj.IsUserDefined;
            CreatedAt = obj.CreatedAt;
            TestRecords = obj.TestRecords;
            _xQuantityInfo = obj.XQuantityInfo;
            _yQuantityInfo = obj.YQuantityInfo;
            _limitToMeasurement = obj.LimitToMeasurement;
        }
        #endregion Methods
    }
}
