/*
 * Holds one computed test result and keeps its displayed value and pass state in step with its
 * column configuration. Assigning ColumnConfig or calling ChangeUnit leads into ChangePrecision,
 * which converts the raw ResultValue into the display unit and rounds it into
 * FormattedResultValue. ChangePrecision then calls ChangeLimit, which sets IsPassed from that
 * rounded value. Load fills the raw fields from a data row without running this chain.
 * SyncResultProperties ties this result to another one, so that unit, precision and limit changes
 * on the other result's column are replayed here.
 */
#nullable disable
using AltaRo.Common;
using System;
using System.Data;
using System.Linq;
using TypedUnits;

namespace ForceTestResults
{
    public class CalculatedResult : DefaultResult, IResultFormattable
    {
        #region Property

        private int _testID;

        public int TestID
        {
            get { return _testID; }
            set { _testID = value; }
        }

        private int _calculatedResultID;

        public int CalculatedResultID
        {
            get { return _calculatedResultID; }
            set { _calculatedResultID = value; }
        }

        private int _resultColumnConfigID;

        public int ResultColumnConfigID
        {
            get { return _resultColumnConfigID; }
            set { _resultColumnConfigID = value; }
        }

        /// <summary>
        /// Holds the rounded display-unit value that limit checks compare against; Load stores a
        /// float here, while ChangePrecision stores a double.
        /// </summary>
        private object _formattedResultValue;

        private float _timeValue;

        public float TimeValue
        {
            get { return _timeValue; }
            set { _timeValue = value; }
        }

        private ResultConfigBase _columnConfig;

        public override ResultConfigBase ColumnConfig
        {
            get { return _columnConfig; }
            // Copies the column ID and, when the base unit differs from the display unit,
            // reformats the value at once; other config types are only stored.
            set
            {
                _columnConfig = value;
                if (_columnConfig is ResultValueConfig config)
                {
                    ResultColumnConfigID = config.ResultColumnConfigID;
                    if (config.Unit != config.DisplayUnit)
                    {
                        ChangeUnit(config.Unit, config.DisplayUnit);
                    }
                }
            }
        }

        public override object FormattedResultValue
        {
            get { return _formattedResultValue; }
            protected set { SetProperty(ref _formattedResultValue, value); OnPropertyChanged(nameof(FormattedResultValueString)); }
        }

        private bool _isPassed = true;
        public override bool IsPassed
        {
            get { return _isPassed; }
            protected set { SetProperty(ref _isPassed, value); }
        }
        
        public override string FormattedResultValueString
        {
            get
            {
                // Only a non-NaN double is formatted, so the float that Load stores gives null
                // until ChangePrecision replaces it. With NoOfDecimals and Value 2 the format is
                // F2, so 3.14159 gives 3.14; for significant figures the format stays empty and
                // the general format applies.
                if (FormattedResultValue is double value && !double.IsNaN(value))
                {
                    string format = string.Empty;
                    if (((ResultValueConfig)ColumnConfig).Precision.Format == EPrecisionFormat.NoOfDecimals)
                    {
                        format = $"F{((ResultValueConfig)ColumnConfig).Precision.Value}";
                    }
                    return value.ToString(format);
                }
                return null;
            }
        }
        #endregion


        #region Constructor
        public CalculatedResult()
        {
        }
        #endregion


        #region Method

        /// <summary>
        /// A failed parse leaves zero in that field, and parsing uses the current culture. The
        /// formatted value is written to the field directly, bypassing the setter's change
        /// notifications.
        /// </summary>
        internal void Load(DataRow dRow)
        {
            int.TryParse(dRow[nameof(CalculatedResultID)].ToString(), out var calcId);
            _calculatedResultID = calcId;
            float.TryParse(dRow["ResultValue"].ToString(), out var value);
            ResultValue = value; ResultValueType = TypeCode.Single;
            _formattedResultValue = value;
            float.TryParse(dRow["Time"].ToString(), out var time);
            _timeValue = time;
        }

        protected override void OnResultValueChanged(object newResultValue)
        {
            UpdateFormattedValue();
        }

        private void UpdateFormattedValue()
        {
            // Passing DisplayUnit as both units keeps the shown unit and only reruns
            // ChangePrecision on the current ResultValue; ChangeLimit then recomputes IsPassed.
            this.ChangeUnit(((ResultValueConfig)ColumnConfig).DisplayUnit, ((ResultValueConfig)ColumnConfig).DisplayUnit);
            ChangeLimit(((ResultValueConfig)ColumnConfig).Limit, ((ResultValueConfig)ColumnConfig).Limit);
        }

        private CalculatedResult _syncResult;
        private ResultPropertyChanged.EResultProperty[] _syncResultProperties;
        /// <summary>
        /// Only properties named in SyncResultProperties are checked. A Unit change reapplies the
        /// synced column's precision, which reconverts the value; Precision and Limit changes pass
        /// on the event's old and new values.
        /// </summary>
        private void OnSyncResult_ColumnModified(object sender, ResultPropertyEventArgs e)
        {
            foreach (var resultProperty in _syncResultProperties)
            {
                var propChange = e.PropertyChange.FirstOrDefault(p => p.ResultProperty == resultProperty);
                if (propChange != null)
                {
                    switch (resultProperty)
                    {
                        case ResultPropertyChanged.EResultProperty.Unit:
                            ChangePrecision(null, ((ResultValueConfig)_syncResult.ColumnConfig).Precision);
                            break;

                        case ResultPropertyChanged.EResultProperty.Precision:
                            ChangePrecision(propChange.OldValue as ResultValuePrecision, propChange.NewValue as ResultValuePrecision);
                            break;

                        case ResultPropertyChanged.EResultProperty.Limit:
                            ChangeLimit(propChange.OldValue as IResultLimit, propChange.NewValue as IResultLimit);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive: with min 95 and max 105, the values 95 and 105 both pass.
        /// </summary>
        private bool LimitCheck(double min, double max, double value)
        {
            return value >= min && value <= max;
        }

        public bool IsValid()
        {
            return !(TimeValue < 0) || (float.IsNaN(Convert.ToSingle(ResultValue)) == false);
        }

        /// <summary>
        /// Only the display unit changes, and fromUnit is not read. A null target leaves everything
        /// as it is.
        /// </summary>
        public void ChangeUnit(string fromUnit, string toUnit)
        {
            if (toUnit != null)
            {
                ((ResultValueConfig)ColumnConfig).DisplayUnit = toUnit;
                ChangePrecision(null, ((ResultValueConfig)this.ColumnConfig).Precision);
            }
        }

        /// <summary>
        /// Converts from the base Unit to DisplayUnit unless a synced result has the same base
        /// Unit. In that case the synced column's units are used when Unit is synced, and otherwise
        /// the value stays in the base unit. Formats other than the two handled here keep the
        /// previous formatted value.
        /// </summary>
        public void ChangePrecision(ResultValuePrecision fromPrecision, ResultValuePrecision toPrecision)
        {
            if (toPrecision != null)
            {
                double value = Convert.ToDouble(ResultValue);
                var config = (ResultValueConfig)ColumnConfig;
                if (_syncResult == null || ((ResultValueConfig)_syncResult.ColumnConfig).Unit != config.Unit)
                {
                    value = ChangeUnit(config.Unit, config.DisplayUnit, Convert.ToDouble(ResultValue));
                }
                else if (_syncResultProperties.Contains(ResultPropertyChanged.EResultProperty.Unit))
                {
                    value = ChangeUnit(((ResultValueConfig)_syncResult.ColumnConfig).Unit, ((ResultValueConfig)_syncResult.ColumnConfig).DisplayUnit, Convert.ToDouble(ResultValue));
                }
                switch (toPrecision.Format)
                {
                    case EPrecisionFormat.NoOfDecimals:
                        FormattedResultValue = Math.Round(value, toPrecision.Value);
                        break;
                    case EPrecisionFormat.SignificantFigures:
                        FormattedResultValue = SetSiginficantFigures(value, toPrecision.Value);
                        break;
                }
                config.Precision = toPrecision;
                ChangeLimit(null, config.Limit);
            }
        }

        public void ChangeLimit(IResultLimit fromLimit, IResultLimit toLimit)
        {
            if (toLimit != null)
            {
                // The kind of check comes from the column's LimitType, not from the type of
                // toLimit; other LimitType values leave IsPassed unchanged.
                var limitType = ((ResultValueConfig)_columnConfig).LimitType;
                switch (limitType)
                {
                    case EResultLimit.None:
                        IsPassed = true;
                        break;
                    case EResultLimit.Nominal:
                        var nominalLimit = toLimit as ResultNominalLimit;
                        // Value 100 with Percentage 0.05 gives 95 and 105, each rounded to the
                        // quantity's decimals, or to 2 decimals when the quantity has none.
                        double min = Math.Round(nominalLimit.Value.Value - (nominalLimit.Value.Value * nominalLimit.Percentage), nominalLimit.Value.QuantityInfo?.NoOfDecimals ?? 2);
                        double max = Math.Round(nominalLimit.Value.Value + (nominalLimit.Value.Value * nominalLimit.Percentage), nominalLimit.Value.QuantityInfo?.NoOfDecimals ?? 2);
                        // A negative nominal value, such as -100, gives min -95 and max -105, so
                        // the two are swapped.
                        if (min > max) (min, max) = (max, min);
                        // The stored value may be a boxed double or a float from Load.
                        IsPassed = LimitCheck(min, max, Convert.ToDouble(_formattedResultValue));
                        break;
                    case EResultLimit.Range:
                        var rangeLimit = toLimit as RangeLimit;
                        // Range bounds are not swapped, so when Start is above End no value
                        // passes.
                        double start = Math.Round(rangeLimit.Start.Value, rangeLimit.Start.QuantityInfo?.NoOfDecimals ?? 2);
                        double end = Math.Round(rangeLimit.End.Value, rangeLimit.End.QuantityInfo?.NoOfDecimals ?? 2);
                        IsPassed = LimitCheck(start, end, Convert.ToDouble(_formattedResultValue));
                        break;
                }
            }
        }

        /// <summary>
        /// Scales the magnitude into the range 0.1 to below 1, rounds there and scales back. For
        /// example, 12345 with 3 digits gives scale 100000, 0.12345 rounds to 0.123, and the result
        /// is 12300. Zero returns early because Log10 of zero is negative infinity.
        /// </summary>
        public double SetSiginficantFigures(double d, int digits)
        {
            if (d == 0)
            {
                return 0;
            }
            double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(d))) + 1);
            return scale * Math.Round(d / scale, digits);
        }

        /// <summary>
        /// A null result changes nothing. Removing the handler before adding it means repeat calls
        /// do not register it twice on the other result's column. With no properties no handler is
        /// added, but the result and the list are still stored. The other result's ColumnConfig
        /// must already be set.
        /// </summary>
        public void SyncResultProperties(CalculatedResult result, params ResultPropertyChanged.EResultProperty[] resultProperties)
        {
            if (result != null)
            {
                if (resultProperties != null && resultProperties.Any())
                {
                    result._columnConfig.ColumnModified -= OnSyncResult_ColumnModified;
                    result._columnConfig.ColumnModified += OnSyncResult_ColumnModified;
                }
                _syncResultProperties = resultProperties;
                _syncResult = result;
            }
        }

        /// <summary>
        /// Returns the raw value in the base Unit rather than the display unit, or null for NaN or
        /// a config that is not a ResultValueConfig.
        /// </summary>
        public Amount ToBaseAmount()
        {
            if (!double.IsNaN(Convert.ToDouble(ResultValue)))
            {
                if (ColumnConfig is ResultValueConfig config)
                {
                    return new Amount(Convert.ToDouble(ResultValue), config.Unit);
                }
            }
            return null;
        }

        public override string ToString()
        {
            if (double.IsNaN(Convert.ToDouble(ResultValue)))
            {
                return string.Empty;
            }
            return base.ToString();
        }

        public static double ChangeUnit(string baseUnit, string toUnit, double value)
        {
            return new Amount(value, baseUnit).ConvertedTo(toUnit).Value;
        }
        #endregion
    }
}
