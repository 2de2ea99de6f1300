/*
 * Holds the settings of one result column: the unit of the computed values, the unit and precision
 * shown, an optional limit, the calculation range, and whether the column appears on a graph.
 * Setting Unit looks up the matching application QuantityInfo and subscribes to it, so later unit
 * and decimal changes there update DisplayUnit and this column's precision. Edits are reported
 * through OnColumnModified as ResultPropertyChanged entries. AreEqual builds that list, and
 * CopyFrom copies with events held back, then raises the list as one batch. Load fills the object
 * from a database row, and ResultValuePrecision pairs a format with a count.
 */
using AltaRo.Common;
using Newtonsoft.Json;
using NLog;
using StandardUnits;
using RALMEFEN.WPF.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TypedUnits.Extensions;

namespace ForceTestResults
{
    public class ResultValueConfig : ResultConfigBase
    {
        #region Duplicate Code

        /// <summary>
        /// Filled from the ColumnConfigID column in Load and placed in GetCombinedUniqueName;
        /// excluded from JSON.
        /// </summary>
        private int _resultColumnConfigID;
        [JsonIgnore]
        public int ResultColumnConfigID
        {
            get { return _resultColumnConfigID; }
            set { SetProperty(ref _resultColumnConfigID, value); }
        }

        #endregion Duplicate Code

        #region Private Properties

        /// <summary>
        /// Symbol of the unit the computed value carries; HasUnit and the quantity lookup in
        /// OnBaseUnitChanged read it.
        /// </summary>
        private string _baseUnit;
        /// <summary>
        /// Symbol shown to the user; UpdateLimit and UpdateLimitToDefault build new limits in this
        /// unit.
        /// </summary>
        private string _displayUnit;
        private EResultLimit _limitType;
        private ResultRangeLimit _calculationRange;
        private ResultValuePrecision _precision;
        private int _blockStart;
        private int _blockEnd;
        private string _calculationID;
        bool _showOnGraph;

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Private Properties

        #region Properties

        [JsonIgnore]
        public bool HasUnit
        {
            get { return !string.IsNullOrEmpty(_baseUnit); }
        }

        [JsonIgnore]
        public EQuantity QuantityType
        {
            // Stays NONE until RegisterAppQuantityChange has stored a QuantityInfo.
            get { return QuantityInfo?.QuantityType ?? EQuantity.NONE; }
        }

        private string _blockRangeText;

        public string Unit
        {
            get { return _baseUnit; }
            set
            {
                SetProperty(ref _baseUnit, value);
                // Runs even when the value is unchanged; registering again with the same
                // QuantityInfo does not add duplicate handlers.
                OnBaseUnitChanged();
            }
        }

        public string DisplayUnit
        {
            get { return _displayUnit; }
            set
            {
                // The old symbol is captured before SetProperty replaces the field, so a Unit
                // change is reported only when the symbol really differs.
                string oldVal = _displayUnit;
                SetProperty(ref _displayUnit, value);
                if (oldVal != _displayUnit)
                    OnColumnModified(new ResultPropertyChanged(ResultPropertyChanged.EResultProperty.Unit, oldVal, _displayUnit));
            }
        }

        //Limit property - introduced for JSON ignore
        private IResultLimit _limit = new NullResultLimit();

        /// <summary>
        /// This property will be ignored when serializing and deserialzing with json.
        /// </summary>
        [JsonIgnore]
        public IResultLimit Limit
        {
            get { return _limit; }
            set { SetProperty(ref _limit, value); }
        }

        public ResultValuePrecision Precision
        {
            get { return _precision; }
            set { SetProperty(ref _precision, value); }
        }

        [JsonIgnore]
        public int BlockStart
        {
            get { return _blockStart; }
            // The setter bypasses SetProperty, so no change notification is raised; BlockEnd and
            // CalculationID behave the same way.
            set { _blockStart = value; }
        }

        [JsonIgnore]
        public int BlockEnd
        {
            get { return _blockEnd; }
            set { _blockEnd = value; }
        }

        [JsonIgnore]
        public string CalculationID
        {
            get { return _calculationID; }
            set { _calculationID = value; }
        }

        public bool ShowOnGraph
        {
            get { return _showOnGraph; }
            set { SetProperty(ref _showOnGraph, value); }
        }

        public EResultLimit LimitType
        {
            get { return _limitType; }
            set
            {
                SetProperty(ref _limitType, value);
                // Any set, including the one in Load, replaces Limit with default values for the
                // new type in the display unit, so a specific limit must be assigned after
                // LimitType.
                UpdateLimitToDefault(_limitType);
            }
        }

        [JsonIgnore]
        public string BlockRangeText
        {
            get { return _blockRangeText; }
            set { SetProperty(ref _blockRangeText, value); }
        }

        /// <summary>
        /// Note that the ResultRangeLimit naming is misleading. In majority of
        /// places, this is supposed to be range of time, because this is used to
        /// represent the calculation range.
        /// </summary>
        public ResultRangeLimit CalculationRange
        {
            get { return _calculationRange; }
            set { SetProperty(ref _calculationRange, value); }
        }

        /// <summary>
        /// This property stores a reference to the AppQuantity that is applicable
        /// for this result column. The purpose is for the <see cref="ResultValueConfig"/>
        /// to only store the display unit and the properties of the <see cref="QuantityInfo"/>
        /// get displayed via a <see cref="RALMEFEN.WPF.Common.ValueUnitPrecisionTextBox"/>.
        /// </summary>
        [JsonIgnore]
        public QuantityInfo QuantityInfo { get; private set; }

        #endregion Properties

        #region Internal Methods

        /// <summary>
        /// Returns true when the two are equal. Internally retValue means "differs": it starts from
        /// the base comparison and is set by any of the five checks here, and each check also adds
        /// an old/new entry. The args array receives only the entries built here.
        /// </summary>
        protected override bool AreEqual(ResultConfigBase resultColumn, out ResultPropertyChanged[] args)
        {
            bool retValue = !base.AreEqual(resultColumn, out args);
            List<ResultPropertyChanged> argsList = new List<ResultPropertyChanged>();

            // For any other type, only the base comparison decides.
            var resultValueConfig = resultColumn as ResultValueConfig;
            if (resultValueConfig != null)
            {
                if (_displayUnit != resultValueConfig._displayUnit)
                {
                    argsList.Add(
                        new ResultPropertyChanged(
                            ResultPropertyChanged.EResultProperty.Unit,
                            _displayUnit,
                            resultValueConfig._displayUnit));
                    retValue = true;
                }

                if (!Limit.AreEqual(resultValueConfig.Limit))
                {
                    argsList.Add(
                        new ResultPropertyChanged(
                            ResultPropertyChanged.EResultProperty.Limit,
                            Limit, resultValueConfig.Limit));
                    retValue = true;
                }

                if (!CalculationRange.AreEqual(resultValueConfig.CalculationRange))
                {
                    argsList.Add(
                        new ResultPropertyChanged(
                            ResultPropertyChanged.EResultProperty.TimeRange,
                            CalculationRange, resultValueConfig.CalculationRange));
                    retValue = true;
                }

                // Precision counts as equal only when both the format and the count match.
                if (!_precision.AreEqual(resultValueConfig._precision))
                {
                    argsList.Add(
                        new ResultPropertyChanged(
                            ResultPropertyChanged.EResultProperty.Precision,
                            Precision, resultValueConfig.Precision));
                    retValue = true;
                }

                if (_showOnGraph != resultValueConfig._showOnGraph)
                {
                    argsList.Add(
                        new ResultPropertyChanged(
                            ResultPropertyChanged.EResultProperty.ShowOnGraph,
                            _showOnGraph, resultValueConfig._showOnGraph));
                    retValue = true;
                }
            }

            args = argsList.ToArray();
            // Inverted back, so true means no difference was found.
            return !retValue;
        }

        #endregion Internal Methods

        /// <summary>
        /// Parameterless form, used by Clone; it leaves CalculationID and Unit null.
        /// </summary>
        public ResultValueConfig()
            : this(null, null, null) { }

        public ResultValueConfig(string calcID, string uniqueName, string unitSymbol)
            : base(uniqueName, uniqueName, isVisible: true)
        {
            int noOfDecimals = 2;
            int defaultPrecision = (int)EPrecisionFormat.NoOfDecimals;

            // The default is two decimals in NoOfDecimals format, kept unless the unit maps to an
            // application quantity.
            _precision = new ResultValuePrecision((EPrecisionFormat)defaultPrecision, noOfDecimals);
            // The range starts as zero to zero seconds.
            _calculationRange = new ResultRangeLimit(
                                new BindableAmount(TypedUnits.Amount.Zero(StandardUnits.TimeUnits.Second)),
                                new BindableAmount(TypedUnits.Amount.Zero(StandardUnits.TimeUnits.Second)));

            // Subscribed to this one range instance; CopyFrom updates the range in place, so the
            // subscription stays attached.
            CalculationRange.LimitChanged += LimitChanged;

            CalculationID = calcID;
            // Set last because its setter writes _precision, which must already exist.
            Unit = unitSymbol;
        }

        private void OnBaseUnitChanged()
        {
            // The quantity is found by building an amount of one in the symbol's unit and mapping
            // its unit type. An unrecognised symbol gives NONE and leaves the display unit and
            // precision as they were.
            var quantityType = StandardUnits.UnitTypeMapper.FromUnitType(TypedUnits.Amount.DefualtOne(Unit).Unit.UnitType);

            if (quantityType == EQuantity.NONE)
                return;

            var appQuantity = QuantityHelper.GetAppQuantityInfo(quantityType);

            if (appQuantity == null)
                return;

            DisplayUnit = appQuantity.BaseUnit.Symbol;
            // Written directly, without notification; the later ChangePrecision call in
            // RegisterAppQuantityChange therefore reports a Precision change only if the format
            // differs.
            _precision.Value = appQuantity.NoOfDecimals;

            RegisterAppQuantityChange(appQuantity);
        }

        private void RegisterAppQuantityChange(QuantityInfo qInfo)
        {
            // When switching to another QuantityInfo, the old one's handlers are removed so it
            // stops driving this column.
            if (QuantityInfo != null && QuantityInfo != qInfo)
            {
                QuantityInfo.UnitChanged -= QInfo_UnitChanged;
                QuantityInfo.DecimalPointChanged -= QInfo_DecimalPointChanged;
            }

            QuantityInfo = qInfo;

            // Removing before adding keeps exactly one handler per event when the same
            // QuantityInfo is registered again, as in Clone or repeated Unit sets.
            qInfo.UnitChanged -= QInfo_UnitChanged;
            qInfo.DecimalPointChanged -= QInfo_DecimalPointChanged;

            qInfo.UnitChanged += QInfo_UnitChanged;
            qInfo.DecimalPointChanged += QInfo_DecimalPointChanged;

            DisplayUnit = qInfo.BaseUnit.Symbol;
            ChangePrecision(EPrecisionFormat.NoOfDecimals, qInfo.NoOfDecimals);
        }

        private void QInfo_DecimalPointChanged(object sender, DecimalPointChangedEventArgs e)
        {
            try
            {
                ChangePrecision(EPrecisionFormat.NoOfDecimals, e.DecimalPointCount);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The exception is written to the console and rethrown to whoever raised the
                // event.
                throw;
            }
        }

        private void QInfo_UnitChanged(object sender, UnitChangedEventArgs e)
        {
            var unt = e.Unit;

            // Null units and the current symbol are ignored; the old-to-new change is reported
            // before DisplayUnit is updated.
            if (unt != null && unt.Symbol != DisplayUnit)
            {
                OnColumnModified(new ResultPropertyChanged(ResultPropertyChanged.EResultProperty.Unit, DisplayUnit, unt.Symbol));
                DisplayUnit = unt.Symbol;
            }
        }

        private void LimitChanged(object sender, EventArgs e)
        {
            // Reported only while the range is enabled; old and new arguments are the same
            // instance because the range is edited in place.
            if (_calculationRange.IsEnabled)
            {
                OnColumnModified(new ResultPropertyChanged(
                ResultPropertyChanged.EResultProperty.TimeRange,
                CalculationRange, CalculationRange));
            }
        }

        /// <summary>
        /// The order of reads matters. DisplayUnit from the row can be replaced when Unit is set
        /// and again when the display unit's quantity is registered, so when the quantity is known
        /// the shown unit ends up as that quantity's base unit.
        /// </summary>
        public void Load(System.Data.DataRow columnConfigRow)
        {
            int resultID = 0;
            // An unparsable ID leaves 0.
            int.TryParse(columnConfigRow["ColumnConfigID"].ToString(), out resultID);

            ResultColumnConfigID = resultID;

            // Only the text "1" counts as true; ShowOnGraph below is read the same way.
            IsVisible = columnConfigRow["IsVisible"].ToString() == "1";

            GivenName = columnConfigRow["DisplayName"].ToString();
            UniqueName = columnConfigRow["UniqueName"].ToString();
            DisplayUnit = columnConfigRow["DisplayUnit"].ToString();
            ShowOnGraph = columnConfigRow["ShowOnGraph"].ToString() == "1";

            Unit = columnConfigRow["Unit"].ToString();

            int value = 2;
            int.TryParse(columnConfigRow["PrecisionValue"].ToString(), out value);
            Precision.Value = value;

            EPrecisionFormat format;
            // A failed parse leaves the enum's default value.
            Enum.TryParse<EPrecisionFormat>(columnConfigRow["PrecisionFormat"].ToString(), out format);
            Precision.Format = format;

            EResultLimit limit;
            Enum.TryParse<EResultLimit>(columnConfigRow["LimitType"].ToString(), out limit);
            IResultLimit resultLimit = new NullResultLimit();
            // Nominal and Range get their own limit types, and every other value keeps the
            // NullResultLimit; each limit then reads its own columns from the row.
            switch (limit)
            {
                case EResultLimit.Nominal:
                    resultLimit = new ResultNominalLimit();
                    break;

                case EResultLimit.Range:
                    resultLimit = new RangeLimit();
                    break;

                case EResultLimit.None:
                    break;

                default:
                    break;
            }
            resultLimit.Load(columnConfigRow);

            // LimitType is set first because its setter resets Limit; the loaded limit then
            // replaces that default.
            LimitType = limit;
            Limit = resultLimit;

            CalculationRange.Load(columnConfigRow);

            // The quantity is taken from the display unit here, not from the base unit.
            var quantity = StandardUnits.UnitTypeMapper.FromUnitType(TypedUnits.Amount.DefualtOne(DisplayUnit).Unit.UnitType);

            if (quantity != EQuantity.NONE)
            {
                var quantityInfo = QuantityHelper.GetAppQuantityInfo(quantity);
                if (quantityInfo != null)
                    RegisterAppQuantityChange(quantityInfo);
            }
        }

        /// <summary>
        /// Writes _limit directly, so only one Limit notification is raised. For Nominal, value1
        /// becomes an amount in the display unit and value2 is passed unchanged; for Range, both
        /// become amounts in the display unit.
        /// </summary>
        private void UpdateLimit(EResultLimit eResultLimit, double value1, double value2)
        {
            switch (eResultLimit)
            {
                case EResultLimit.None:
                    _limit = new NullResultLimit();
                    break;

                case EResultLimit.Nominal:
                    _limit = new ResultNominalLimit(new BindableAmount(value1, _displayUnit), value2);
                    break;

                case EResultLimit.Range:
                    _limit = new RangeLimit(
                        new BindableAmount(value1, _displayUnit),
                        new BindableAmount(value2, _displayUnit));
                    break;

                default:
                    break;
            }

            RaisePropertyChanged(nameof(Limit));
        }

        private void UpdateLimitToDefault(EResultLimit eResultLimit)
        {
            switch (eResultLimit)
            {
                case EResultLimit.None:
                    _limit = new NullResultLimit();
                    break;

                case EResultLimit.Nominal:
                    // The default nominal limit is one display unit with 0 as the second argument;
                    // the default range runs from one to one display unit.
                    _limit = new ResultNominalLimit(new BindableAmount(TypedUnits.Amount.DefualtOne(_displayUnit)), 0);
                    break;

                case EResultLimit.Range:
                    _limit = new RangeLimit(
                        new BindableAmount(TypedUnits.Amount.DefualtOne(_displayUnit)),
                        new BindableAmount(TypedUnits.Amount.DefualtOne(_displayUnit)));
                    break;

                default:
                    break;
            }

            RaisePropertyChanged(nameof(Limit));
        }

        /// <summary>
        /// Base fields are copied through DeepClone, then this class's fields are written directly
        /// so their setters do not re-run the unit lookup. The clone registers with the same
        /// QuantityInfo, and the limit, precision and range are cloned.
        /// </summary>
        public override object Clone()
        {
            var newObj = new ResultValueConfig();
            DeepClone(newObj);

            newObj._baseUnit = _baseUnit;
            if (QuantityInfo != null)
                newObj.RegisterAppQuantityChange(QuantityInfo);

            newObj._displayUnit = _displayUnit;
            newObj._limitType = _limitType;
            // Requires the limit to implement ICloneable; otherwise the as-cast yields null and
            // the Clone call throws.
            newObj._limit = (_limit as ICloneable).Clone() as IResultLimit;
            newObj._precision = _precision.Clone() as ResultValuePrecision;
            newObj._showOnGraph = _showOnGraph;
            newObj._calculationRange = _calculationRange.Clone() as ResultRangeLimit;

            return newObj;
        }

        /// <summary>
        /// Events are held back while copying. The change list comes from AreEqual before any field
        /// is overwritten, so it still holds the old values. Nothing is copied when the source is
        /// not a ResultValueConfig or is already equal. Exceptions are logged at debug level and
        /// swallowed, and finally re-enables events.
        /// </summary>
        public override void CopyFrom(ResultConfigBase resultColumn)
        {
            try
            {
                CanRaiseEvent = false;
                var resultColumnTemp = resultColumn as ResultValueConfig;

                ResultPropertyChanged[] changedValues;

                if (resultColumnTemp != null && !AreEqual(resultColumn, out changedValues))
                {
                    base.CopyFrom(resultColumnTemp);
                    _displayUnit = resultColumnTemp._displayUnit;
                    _limitType = resultColumnTemp._limitType;
                    _limit = (resultColumnTemp._limit as ICloneable).Clone() as IResultLimit;
                    // Precision and range are copied in place, so existing references and the
                    // range's LimitChanged subscription remain.
                    _precision.CopyFrom(resultColumnTemp._precision);
                    _showOnGraph = resultColumnTemp._showOnGraph;
                    _calculationRange.CopyFrom(resultColumnTemp._calculationRange);

                    // Re-enabled before the batch is raised, so the collected changes actually go
                    // out.
                    CanRaiseEvent = true;
                    OnColumnModified(changedValues);
                    RaisePropertiesChanged(nameof(LimitType), nameof(Precision),
                        nameof(ShowOnGraph), nameof(Limit), nameof(CalculationRange));
                }
            }
            catch (Exception exc)
            {
                _logger.Debug(exc, "Error occured while copying the result");
            }
            finally
            {
                CanRaiseEvent = true;
            }
        }

        public override string GetCombinedUniqueName(int testID)
        {
            int resultColumnInfo = ResultColumnConfigID;
            // For example, testID -5, ResultColumnConfigID 12 and UniqueName "Peak Load-1" give
            // "512PeakLoad1".
            return $"{Math.Abs(testID)}{resultColumnInfo}{UniqueName.Replace(" ", string.Empty).Replace("-", string.Empty)}";
        }

        /// <summary>
        /// Both parts are written first, then one Precision change is reported if either differed;
        /// the old and new arguments are the same object.
        /// </summary>
        public void ChangePrecision(EPrecisionFormat format, int value)
        {
            int oldValue = _precision.Value;
            EPrecisionFormat oldFormat = _precision.Format;

            _precision.Format = format;
            _precision.Value = value;

            if (oldFormat != format || oldValue != value)
            {
                OnColumnModified(new ResultPropertyChanged(
                    ResultPropertyChanged.EResultProperty.Precision,
                    _precision, _precision));
            }
        }

        public override string ToString()
        {
            // Returns the display unit symbol, which may be null.
            return _displayUnit;
        }
    }

    /// <summary>
    /// A format and count pair; Clone and CopyFrom write the fields directly, without change
    /// notification, so callers raise any needed notifications themselves.
    /// </summary>
    public class ResultValuePrecision : ViewModelBase, ICloneable, ICopyable<ResultValuePrecision>
    {
        private EPrecisionFormat _format;
        private int _value;

        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public EPrecisionFormat Format
        {
            get { return _format; }
            set { SetProperty(ref _format, value); }
        }

        /// <summary>
        /// Used only by Clone, which fills the fields through an initializer.
        /// </summary>
        private ResultValuePrecision() { }

        public ResultValuePrecision(EPrecisionFormat format, int value)
        {
            _format = format;
            _value = value;
        }

        public object Clone()
        {
            return new ResultValuePrecision()
            {
                _format = Format,
                _value = Value
            };
        }

        public bool AreEqual(ResultValuePrecision precision)
        {
            return precision.Format == Format && precision.Value == Value;
        }

        public ResultValuePrecision Copy()
        {
            return Clone() as ResultValuePrecision;
        }

        public void CopyFrom(ResultValuePrecision obj)
        {
            _format = obj._format;
            _value = obj._value;
        }
    }
}
