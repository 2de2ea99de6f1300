/*
 * Models one chart axis as a bindable view model: visibility, line style, range, tick interval,
 * unit and quantity, plus a title and a major and minor grid whose change notifications it
 * forwards as "Title", "MajorGrid" and "MinorGrid". All range changes pass through UpdateRange,
 * which either clears the range and switches SciChart to automatic ranging, raising
 * AutoRangeEnabled, or builds a fixed range. Unit and quantity are kept in step: setting
 * DataChannel applies that quantity's default base unit, and setting UnitString derives
 * DataChannel again from the unit's type, and both refresh the minimum zoom span. CopyFrom, Load
 * and Save move settings between axes and a ForceTestDataSource.
 */
using AltaRo.Common;
using DevExpress.Mvvm;
using System;
using System.Data;
using System.Windows.Media;
using System.Xml.Serialization;
using NLog;
using SciChart.Data.Model;
using SciChart.Charting.Visuals.Axes;
using StandardUnits;
using TypedUnits;


namespace AltaRo.Framework.Model
{
	[Serializable, XmlType("Axis")]
	public class GraphAxis : ExtendedViewModelBase
	{
		public GraphAxis()
		{
			SetDefault();
		}

		/// <summary>
		/// Restores defaults and recreates the title with the current channel. Auto range is on, so
		/// the range is null and Min and Max read 0. Each grid handler is removed before it is
		/// added, so calling this again still leaves one subscription per grid. UpdateUnit runs
		/// after the title exists, so the UnitString setter also updates the title and DataChannel.
		/// </summary>
		internal void SetDefault()
		{
			_isAutoRange = true;
			_isManualZoom = false;
			_isVisible = true;
			_interval = double.NaN;
			_isAutoInterval = true;
			_lineWidth = 1;
			_range = _isAutoRange ? null : new DoubleRange();
			// EQuantity.None.ToString() yields "None", the value the Unit property treats as no
			// unit.
			_unitString = EQuantity.None.ToString();
			_lineColor = Colors.Black;
			_title = new GraphAxisTitle(_dataChannel);
			_title.PropertyChanged += Title_PropertyChanged;
			_majorGrid.SetDefault();
			_minorGrid.SetDefault();
			// Minor grid lines are fainter than the grid default: alpha 32 instead of 68 out of
			// 255.
			_minorGrid.LineColor = Color.FromArgb(32, 119, 119, 119);

			_majorGrid.PropertyChanged -= MajorGrid_PropertyChanged;
			_majorGrid.PropertyChanged += MajorGrid_PropertyChanged;
			_minorGrid.PropertyChanged -= MinorGrid_PropertyChanged;
			_minorGrid.PropertyChanged += MinorGrid_PropertyChanged;
			UpdateUnit();
			RaisePropertiesChanged("AutoRangeMode", "LineWidth", "Interval", "IsVisible", "IsAutoRange", "IsManualZoom", "Min", "Max", "VisibleRange", "IsAutoInterval", "LineColor", "Title", "DataChannel");
		}

		private void MinorGrid_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RaisePropertiesChanged("MinorGrid");
		}

		private void MajorGrid_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RaisePropertiesChanged("MajorGrid");
		}

		/// <summary>
		/// Only changes to the title text and its two include flags are forwarded; other title
		/// notifications are dropped.
		/// </summary>
		private void Title_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Title" || e.PropertyName == "IncludeDataSource" || e.PropertyName == "IncludeUnit")
			{
				RaisePropertiesChanged("Title");
			}
		}

		/// <summary>
		/// Raised by UpdateRange whenever auto range is applied; GraphParameter answers it by
		/// zooming the chart to its data extents along this axis.
		/// </summary>
		[NonSerialized]
		public EventHandler AutoRangeEnabled;

		/// <summary>
		/// [NonSerialized] affects only runtime binary serialization of these fields.
		/// </summary>
		[NonSerialized]
		private Color _lineColor;

		[NonSerialized]
		private bool _isManualZoom;

		/// <summary>
		/// Null while auto range is on, in which case Min and Max read 0.
		/// </summary>
		[NonSerialized]
		IRange _range;

		bool _isAutoRange;

		bool _isVisible;

		double _interval;

		bool _isAutoInterval;

		int _lineWidth;

		string _unitString;
		GraphGrid _majorGrid = new GraphGrid();

		GraphGrid _minorGrid = new GraphGrid();

		GraphAxisTitle _title;

		EQuantity _dataChannel;

		SciChart.Charting.Visuals.Axes.AutoRange _autoRangeMode;

		public SciChart.Charting.Visuals.Axes.AutoRange AutoRangeMode
		{
			get { return _autoRangeMode; }
			set
			{
				_autoRangeMode = value;
				RaisePropertiesChanged("AutoRangeMode");
			}
		}



		public int LineWidth
		{
			get { return _lineWidth; }
			set
			{
				_lineWidth = value;
				RaisePropertiesChanged("LineWidth");

			}
		}


		public double Interval
		{
			get { return _interval; }
			set
			{
				_interval = value;
				RaisePropertiesChanged("Interval");
			}
		}


		public bool IsVisible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				RaisePropertiesChanged("IsVisible");

			}
		}

		/// <summary>
		/// Applies the current bounds again. Turning auto range on clears the range and raises
		/// AutoRangeEnabled. Turning it off builds a fixed range from the existing range's bounds,
		/// which are null if no range exists.
		/// </summary>
		public bool IsAutoRange
		{
			get { return _isAutoRange; }
			set
			{
				_isAutoRange = value;
				RaisePropertiesChanged("IsAutoRange");
				UpdateRange(_range?.Min, _range?.Max);
			}
		}

		/// <summary>
		/// Unlike the other setters, this one raises no change notification.
		/// </summary>
		public bool IsManualZoom
		{
			get
			{
				return _isManualZoom;
			}
			set
			{
				_isManualZoom = value;
			}
		}

		/// <summary>
		/// Setting Min keeps the current Max. With auto range off, Min = 2 on a 0..10 range gives
		/// 2..10. With auto range on, the value is discarded and the range stays null.
		/// </summary>
		public double Min
		{
			get
			{
				if (_range != null)
				{
					return Convert.ToDouble(_range.Min);
				}
				return 0.0;
			}
			set
			{
				UpdateRange(value, _range?.Max);
				RaisePropertiesChanged("Min");
			}
		}

		public double Max
		{
			get
			{
				if (_range != null)
				{
					return Convert.ToDouble(_range.Max);
				}
				return 0.0;

			}
			set
			{
				UpdateRange(_range?.Min, value);
				RaisePropertiesChanged("Max");
			}
		}

		/// <summary>
		/// Min and Max are computed from this range, so their notifications are raised as well.
		/// </summary>
		public IRange VisibleRange
		{
			get
			{
				return _range;

			}
			set
			{
				_range = value;
				RaisePropertiesChanged("VisibleRange");
				RaisePropertiesChanged("Min");
				RaisePropertiesChanged("Max");
			}
		}

		public bool IsAutoInterval
		{
			get { return _isAutoInterval; }
			set
			{
				_isAutoInterval = value;
				// Any assignment applies the range again. With auto range on, this clears the
				// range and raises AutoRangeEnabled; otherwise it replaces the range with 0..10.
				UpdateRange(0, 10);
				RaisePropertiesChanged("IsAutoInterval");

			}
		}

		public string UnitString
		{
			get
			{
				return _unitString;
			}
			set
			{
				_unitString = value;
				// Only when a title exists is the unit pushed to it and DataChannel derived from
				// the unit's type, so a unit of another quantity also changes the channel.
				if (_title != null)
				{
					_title.UnitString = value;
					UpdateDataChannel();
					RaisePropertiesChanged("Title");
				}
				RaisePropertiesChanged("UnitString");
			}
		}


		public Color LineColor
		{
			get { return _lineColor; }
			set
			{
				_lineColor = value;
				RaisePropertiesChanged("LineColor");

			}
		}

		[XmlElement("MajorGrid", typeof(GraphGrid))]
		public GraphGrid MajorGrid
		{
			get { return _majorGrid; }
			set
			{
				_majorGrid = value;
				RaisePropertiesChanged("MajorGrid");
			}
		}

		[XmlElement("MinorGrid", typeof(GraphGrid))]
		public GraphGrid MinorGrid
		{
			get { return _minorGrid; }
			set
			{
				_minorGrid = value;
				RaisePropertiesChanged("MinorGrid");
			}
		}


		[XmlElement("AxisTitle", typeof(GraphAxisTitle))]
		public GraphAxisTitle Title
		{
			get { return _title; }
			set
			{
				_title = value;
				RaisePropertiesChanged("Title");
			}
		}


		/// <summary>
		/// Setting the channel replaces UnitString with the channel's default base unit, which in
		/// turn derives the channel from that unit again.
		/// </summary>
		public EQuantity DataChannel
		{
			get
			{ return _dataChannel; }
			set
			{
				_dataChannel = value;
				UpdateUnit();
				_title.DataChannel = value;
				_title.UnitString = UnitString;
				RaisePropertiesChanged("DataChannel");
				RaisePropertiesChanged("Title");
			}
		}
		/// <summary>
		/// Smallest zoom span, in the axis unit; only UpdateMinZoomConstraint sets it.
		/// </summary>
		public double MinZoomConstraint { get; private set; }

		[XmlIgnore]
		public QuantityInfo QuantityInfo
		{
			get
			{
				return QuantityHelper.GetAppQuantityInfo(_dataChannel);
			}
		}

		[XmlIgnore]
		public Unit Unit
		{
			get
			{
				// The "None" string stored by SetDefault is passed as null to get the default
				// unit.
				return Amount.DefualtOne((_unitString == "None") ? null : _unitString).Unit;
			}
		}

		#region Private functions

		/// <summary>
		/// Parses the unit string into an Amount, maps its unit type to a quantity, and updates the
		/// title's channel and the minimum zoom span to match.
		/// </summary>
		private void UpdateDataChannel()
		{
			var amount = Amount.Zero(_unitString);
			_dataChannel = UnitTypeMapper.FromUnitType(amount.Unit.UnitType);
			_title.DataChannel = _dataChannel;
			UpdateMinZoomConstraint();
			RaisePropertiesChanged("DataChannel");
			RaisePropertiesChanged("QuantityInfo");
		}

		/// <summary>
		/// Converts a fixed smallest span into the axis unit: 10 ms for time, 1 gram-force, 1 N·mm,
		/// and 0.1 mm for length. For example, on a time axis in seconds, 10 ms gives 0.01. Other
		/// quantities or an empty unit keep the previous value. A failed conversion is logged and
		/// swallowed, and then no MinZoomConstraint notification is raised.
		/// </summary>
		private void UpdateMinZoomConstraint()
		{
			try
			{
				if (!string.IsNullOrEmpty(UnitString))
				{
					if (_dataChannel == EQuantity.Time)
					{
						Amount timeAmount = new Amount(10.0, TimeUnits.MilliSecond);
						MinZoomConstraint = timeAmount.ConvertedTo(UnitString).Value;
					}
					else if (_dataChannel == EQuantity.Force)
					{
						Amount force = new Amount(1.0, ForceUnits.GramForce);
						MinZoomConstraint = force.ConvertedTo(UnitString).Value;
					}
					else if (_dataChannel == EQuantity.Torque)
					{
						Amount torque = new Amount(1.0, TorqueUnits.NewtonMillimeter);
						MinZoomConstraint = torque.ConvertedTo(UnitString).Value;
					}
					else if (_dataChannel == EQuantity.Length)
					{
						Amount length = new Amount(0.1, LengthUnits.MilliMeter);
						MinZoomConstraint = length.ConvertedTo(UnitString).Value;
					}
				}
				RaisePropertiesChanged("MinZoomConstraint");
			}
			catch (Exception ex)
			{
				_logger.Error(@"Error while setting MinZoom Constraint " + ex.Message, ex);
			}

		}

		/// <summary>
		/// With auto range on, min and max are ignored. Otherwise a DoubleRange is created if none
		/// exists, so RangeFactory has a range to build the new one from, and SciChart is told
		/// never to auto-range.
		/// </summary>
		private void UpdateRange(IComparable min, IComparable max)
		{
			if (_isAutoRange)
			{
				VisibleRange = null;
				AutoRangeMode = SciChart.Charting.Visuals.Axes.AutoRange.Always;
				AutoRangeEnabled?.Invoke(this, EventArgs.Empty);
				return;
			}
			if (_range == null)
			{
				_range = new DoubleRange();
			}
			VisibleRange = RangeFactory.NewWithMinMax(_range, min, max);
			AutoRangeMode = SciChart.Charting.Visuals.Axes.AutoRange.Never;
		}

		private void UpdateUnit()
		{
			//Setting the unit based on this channel type
			UnitString = QuantityHelper.GetAppDefaultBaseUnit(_dataChannel).ToString();
			// The UnitString setter only recomputes the constraint when a title exists, so the
			// call is repeated here.
			UpdateMinZoomConstraint();
			RaisePropertiesChanged("QuantityInfo");
		}

		#endregion

		#region DB Load/Save functions

		/// <summary>
		/// Each value goes through its setter only when it differs, so unchanged values raise no
		/// notifications. The range is cloned first because the IsAutoRange setter that follows
		/// rebuilds or clears it from _range.
		/// </summary>
		internal void CopyFrom(GraphAxis graphAxis)
		{
			if (this._range != graphAxis._range)
			{
				// A source range that is not ICloneable copies as null.
				_range = ((graphAxis._range as ICloneable)?.Clone() as IRange);
			}
			if (_isAutoRange != graphAxis._isAutoRange)
			{
				IsAutoRange = graphAxis._isAutoRange;
			}

			if (_isManualZoom != graphAxis._isManualZoom)
			{
				IsManualZoom = graphAxis._isManualZoom;
			}
			if (_isVisible != graphAxis._isVisible)
			{
				IsVisible = graphAxis._isVisible;
			}
			if (_interval != graphAxis._interval)
			{
				Interval = graphAxis._interval;
			}
			if (_isAutoInterval != graphAxis._isAutoInterval)
			{
				// Assigned to the field directly because the IsAutoInterval setter resets a manual
				// range to 0..10, which would override the range copied above.
				_isAutoInterval = graphAxis._isAutoInterval;
				RaisePropertiesChanged("IsAutoInterval");
			}
			if (_lineWidth != graphAxis._lineWidth)
			{
				LineWidth = graphAxis._lineWidth;
			}
			if (_lineColor != graphAxis._lineColor)
			{
				LineColor = graphAxis._lineColor;
			}
			if (_unitString != graphAxis._unitString)
			{
				UnitString = graphAxis._unitString;
			}
			_title.CopyFrom(graphAxis._title);
			// Assigned to the field after UnitString, so the source channel replaces the one
			// derived from the unit without resetting the unit to the channel default.
			_dataChannel = graphAxis.DataChannel;
			_minorGrid.CopyFrom(graphAxis._minorGrid);
			_majorGrid.CopyFrom(graphAxis._majorGrid);
			RaisePropertiesChanged("Title");
		}

		internal void Save(ForceTestDataSource forceTestDataSource, int testID, bool IsXAxis)
		{
			forceTestDataSource.SaveAxisSettings(this, testID, IsXAxis);
		}
		#endregion

		/// <summary>
		/// Reads the X or Y axis table for the test. Every row overwrites the axis, so the last row
		/// wins and an empty table changes nothing. Flags are stored as "1", and numbers that fail
		/// to parse become 0. The stored range is applied last, after the IsAutoRange and
		/// IsAutoInterval setters have reset it.
		/// </summary>
		internal void Load(ForceTestDataSource forceTestDataSource, int testID, bool IsXAxis)
		{
			DataTable dt = null;
			if (IsXAxis)
			{
				dt = forceTestDataSource.LoadXAxis(testID);
			}
			else
			{
				dt = forceTestDataSource.LoadYAxis(testID);
			}
			if (dt.Rows.Count > 0)
			{
				foreach (DataRow dr in dt.Rows)
				{
					string color = dr["Color"].ToString();
					LineColor = (Color)ColorConverter.ConvertFromString(color);

					double rangemax;
					double.TryParse(dr["RangeMax"].ToString(), out rangemax);
					double rangemin;
					double.TryParse(dr["RangeMin"].ToString(), out rangemin);

					IsAutoRange = dr["IsAutoRange"].ToString() == "1";
					IsVisible = dr["IsVisible"].ToString() == "1";

					double interval = 0;
					double.TryParse(dr["Interval"].ToString(), out interval);
					Interval = interval;

					IsAutoInterval = dr["IsAutoInterval"].ToString() == "1";

					int lineWidth = 0;
					int.TryParse(dr["LineWidth"].ToString(), out lineWidth);
					LineWidth = lineWidth;

					// The channel is applied before the unit, so the stored unit replaces the
					// channel's default unit set by DataChannel.
					StandardUnits.EQuantity channel = StandardUnits.EQuantity.None;
					Enum.TryParse<StandardUnits.EQuantity>(dr["DataChannel"].ToString(), out channel);
					DataChannel = channel;
					UnitString = dr["Unit"].ToString();

					Title.Title = dr["Title"].ToString();
					Title.IncludeUnit = dr["TitleIncludeUnit"].ToString() == "1";
					Title.IncludeDataSource = dr["TitleIncludeDataSource"].ToString() == "1";


					MajorGrid.IsVisible = dr["MajorGridVisible"].ToString() == "1";

					double.TryParse(dr["MajorGridInterval"].ToString(), out interval);
					MajorGrid.Interval = interval;

					int.TryParse(dr["MajorGridLineWidth"].ToString(), out lineWidth);
					MajorGrid.LineWidth = lineWidth;

					color = dr["MajorGridLineColor"].ToString();
					MajorGrid.LineColor = (Color)ColorConverter.ConvertFromString(color);

					MinorGrid.IsVisible = dr["MinorGridVisible"].ToString() == "1";

					double.TryParse(dr["MinorGridInterval"].ToString(), out interval);
					MinorGrid.Interval = interval;

					int.TryParse(dr["MinorGridLineWidth"].ToString(), out lineWidth);
					MinorGrid.LineWidth = lineWidth;

					color = dr["MinorGridLineColor"].ToString();
					MinorGrid.LineColor = (Color)ColorConverter.ConvertFromString(color);
					// With auto range on, this clears the range instead of applying the stored
					// bounds.
					UpdateRange(rangemin, rangemax);
				}
			}
		}

		/// <summary>
		/// Static and shared by all axes; used to log failed unit conversions.
		/// </summary>
		[NonSerialized]
		private static Logger _logger = LogManager.GetCurrentClassLogger();

	}
}
