/*
 * Describes how one reading is displayed: its unit, its decimal count with a matching numeric
 * format string, its significant digits, an enabled flag and the number format of the UI culture.
 * The constructor takes the unit from the data source descriptor. It then looks up the application
 * quantity info for that unit's type. If one is found, its base unit and decimal count win, and
 * its change events keep both in step afterwards. UpdateGauge swaps to another quantity info and
 * unhooks the old one first. The number format is refreshed on every language change, and Save and
 * Load persist only the enabled flag.
 */
using AltaRo.Common;
using AltaRo.Framework.Properties;
using NLog;
using StandardUnits;
using RALMEFEN.Test.Common;
using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using TypedUnits;

namespace AltaRo.Framework.Model
{
	public class ReadingFormat : ExtendedViewModelBase, IReadingFormat, IAppSerialize
	{
        private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Never set to null through Unit, because that setter ignores null values.
		/// </summary>
		private Unit _unit;

		private int _decimalCount;

		private int _significantDigits;

		private bool _isEnabled;

		private QuantityInfo _quantityInfo;

		private bool _isReadingSource;
		
		public bool IsReadingSource
		{
			get
			{
				return _isReadingSource;
			}
			set
			{
				SetProperty(ref _isReadingSource, value, "IsReadingSource");
			}
		}

		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				RaisePropertiesChanged("IsEnabled");
			}
		}

		public int SignificantDigits
		{
			get
			{
				return _significantDigits;
			}
			set
			{
				_significantDigits = value;
				RaisePropertiesChanged("SignificantDigits");
			}
		}

		/// <summary>
		/// The setter is private, so the count only changes from the quantity info, in the
		/// constructor, UpdateGauge or the decimal-point handler.
		/// </summary>
		public int NumberOfDecimals
		{
			get
			{
				return _decimalCount;
			}
			private set
			{
				_decimalCount = value;
				// Keeps Format in step with the count as a fixed-point format string, for example
				// 3 gives "F3".
				Format = string.Format("F{0}", value);
				RaisePropertiesChanged("NumberOfDecimals");
			}
		}    
		

		public string Format { get; private set; }

		public NumberFormatInfo NumberFormat { get; set; }

		public Unit Unit
		{
			get
			{
				return _unit;
			}
			private set
			{
				// A null unit keeps the previous one, but the change notification is still raised.
				if (value != null)
				{
					_unit = value;
				}
                
				RaisePropertiesChanged("Unit");
			}
		}

		public int PolarityMultiplicationFactor
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// Unhooks the previous quantity info before hooking the new one, so that only the current
		/// one drives Unit and NumberOfDecimals. A null argument only resets Unit to Unit.None and
		/// leaves the current quantity info and its handlers in place.
		/// </summary>
		internal void UpdateGauge(QuantityInfo qInfo)
		{
			if (qInfo != null)
			{
				if (_quantityInfo != null)
				{
					_quantityInfo.UnitChanged -= new EventHandler<UnitChangedEventArgs>(QuantityInfo_UnitChanged);
					_quantityInfo.DecimalPointChanged -= new EventHandler<DecimalPointChangedEventArgs>(QuantityInfo_DecimalPointChanged);
				}
				qInfo.UnitChanged += new EventHandler<UnitChangedEventArgs>(QuantityInfo_UnitChanged);
				qInfo.DecimalPointChanged += new EventHandler<DecimalPointChangedEventArgs>(QuantityInfo_DecimalPointChanged);
				_quantityInfo = qInfo;
				Unit = _quantityInfo.BaseUnit;
				NumberOfDecimals = _quantityInfo.NoOfDecimals;
				return;
			}
			Unit = Unit.None;
		}

		private void QuantityInfo_DecimalPointChanged(object sender, DecimalPointChangedEventArgs e)
		{
			// Reads the new count from the stored quantity info, not from the event arguments.
			NumberOfDecimals = _quantityInfo.NoOfDecimals;
		}

		private void QuantityInfo_UnitChanged(object sender, UnitChangedEventArgs e)
		{
			Unit = _quantityInfo.BaseUnit;
		}

		/// <summary>
		/// Does nothing when the unit type is null or maps to EQuantity.None. Otherwise it replaces
		/// the stored quantity info with the application-wide one and listens to its changes.
		/// </summary>
		private void UpdateQuantityInfo(TypedUnits.UnitType unitType)
		{
			if (unitType != null)
			{
				var eQuantity = UnitTypeMapper.FromUnitType(unitType);
				if (eQuantity != EQuantity.None)
				{
					_quantityInfo = QuantityHelper.GetAppQuantityInfo(eQuantity);
					// listen to unit and decimal points changes
					_quantityInfo.UnitChanged += new EventHandler<UnitChangedEventArgs>(QuantityInfo_UnitChanged);
					_quantityInfo.DecimalPointChanged += new EventHandler<DecimalPointChangedEventArgs>(QuantityInfo_DecimalPointChanged);
				}
			}
		}

		/// <summary>
		/// ds and ds.Unit must be non-null. Unit is set from the descriptor first and is only a
		/// fallback for when no quantity info matches its unit type.
		/// </summary>
		public ReadingFormat(DataSourceDescriptor ds, bool isEnabled, int significantFactor)
		{
			_isEnabled = isEnabled;
			Unit = ds.Unit;
			SignificantDigits = significantFactor;
			// get quantity info
			UpdateQuantityInfo(ds.Unit.UnitType);
			if (_quantityInfo != null)
			{
				// set unit
				_unit = _quantityInfo.BaseUnit;
				// set decimal points
				NumberOfDecimals = _quantityInfo.NoOfDecimals;
			}
			//Setting Number format for the active culture
			UpdateNumberFormat();
			//Listening for Language change events
			LanguageManagerBase.Instance.LanguageChangedEvent += OnLanguageChanged;
		}

		void UpdateNumberFormat()
		{
			// Prefers the process-wide default UI culture when one is set and otherwise uses the
			// calling thread's UI culture.
			if (CultureInfo.DefaultThreadCurrentUICulture != null)
			{
				NumberFormat = CultureInfo.DefaultThreadCurrentUICulture.NumberFormat;
			}
			else
			{
				NumberFormat = Thread.CurrentThread.CurrentUICulture.NumberFormat;
			}
		}

		void OnLanguageChanged(object sender, LanguageChangedEventArgs e)
		{
			UpdateNumberFormat();
		}

		public void Save(ApplicationSettingsBase appSettings)
		{
			// Settings of any other type are ignored.
			var settings = appSettings as Settings;
			if (settings != null)
			{
				settings.LiveDisplayVisible = _isEnabled;
			}
		}

		public void Load(ApplicationSettingsBase appSettings)
		{
			var settings = appSettings as Settings;
			if (settings != null)
			{
				// set IsEnabled
				IsEnabled = settings.LiveDisplayVisible;
				// A null unit passes a null type, which UpdateQuantityInfo ignores.
				UpdateQuantityInfo(_unit?.UnitType);
			}
		}
	}
}
