/*
 * Holds a raw result value as an object and exposes it for display. Setting ResultValue passes the
 * value through FormattedResultValue, a virtual hook for subclasses, the ResultValueChanged event
 * and property-change notifications, and it moves a UnitChanged subscription from an old
 * BindableAmount to the new one. In this base class, the formatted value and its string are just
 * the raw value, and IsPassed is always true; subclasses override these to round, convert units
 * and check limits. Comparison is driven by ResultValueType, which is set separately from the
 * value and is never inferred from it.
 */
#nullable disable
using AltaRo.Common;
using RALMEFEN.WPF.Common;
using System;
using System.Globalization;

namespace ForceTestResults
{
    /// <summary>
    /// Base result for display: raw value, formatting hooks, pass flag and typed comparison.
    /// </summary>
    public class DefaultResult : ViewModelBase, IDisplayResult, IComparable
    {
        /// <summary>
        /// Raised after the subclass hook has run. It carries ResultValue, which already holds the
        /// new value when it is raised.
        /// </summary>
        public event EventHandler<ResultValueChangedEventArgs> ResultValueChanged;

        public virtual EResultType ResultType { get; set; }

        public virtual ResultConfigBase ColumnConfig { get; set; }
        /// <summary>
        /// This is not derived from ResultValue, so whoever assigns a value must also set the
        /// matching type. It defaults to TypeCode.Empty, which makes every comparison return 0.
        /// </summary>
        public virtual TypeCode ResultValueType { get; set; }

        private object _resultValue;
        public object ResultValue
        {
            get { return _resultValue; }
            set
            {
                // Order matters: the formatted value and subclass hook see the new value before
                // listeners are told, and the unit handler moves from the old amount to the new
                // one.
                var oldValue = _resultValue;
                _resultValue = value;
                // In this base class the setter throws the value away and only raises a
                // notification, while the getter returns ResultValue. The assignment matters only
                // to subclasses that store a formatted copy.
                FormattedResultValue = value;
                OnResultValueChanged(oldValue, value);
                OnPropertyChanged(nameof(ResultValue));
            }
        }

        /// <summary>
        /// Unsubscribes before it subscribes. If the same BindableAmount is assigned twice, it
        /// therefore keeps exactly one UnitChanged handler.
        /// </summary>
        private void OnResultValueChanged(object oldValue, object newValue)
        {
            OnResultValueChanged(newValue);
            ResultValueChanged?.Invoke(this, new ResultValueChangedEventArgs(ResultValue));
            if (oldValue is BindableAmount oldValueAmount)
            {
                oldValueAmount.UnitChanged -= OnUnitChanged;
            }
            if (newValue is BindableAmount newValueAmount)
            {
                newValueAmount.UnitChanged += OnUnitChanged;
            }
        }

        /// <summary>
        /// A BindableAmount changing unit changes every shown form, so all three are raised.
        /// </summary>
        private void OnUnitChanged(object sender, TypedUnits.Unit e)
        {
            OnPropertyChanged(nameof(ResultValue));
            OnPropertyChanged(nameof(FormattedResultValue));
            OnPropertyChanged(nameof(FormattedResultValueString));
        }

        /// <summary>
        /// Runs with the new value before ResultValueChanged is raised and before any unit
        /// subscription changes. The base version does nothing.
        /// </summary>
        protected virtual void OnResultValueChanged(object newResultValue)
        {
        }

        public override string ToString()
        {
            // Builds a fresh culture from the current one's name; the format provider is applied
            // to a string, so it has no effect on the text.
            var culture = new CultureInfo(CultureInfo.CurrentCulture.ToString());
            IFormatProvider format = culture.NumberFormat;
            // Returns null when there is no formatted value, not an empty string.
            return FormattedResultValue?.ToString().ToString(format);
        }

        /// <summary>
        /// The base getter returns the raw value and the base setter ignores its argument. An
        /// override must supply both to store a formatted copy.
        /// </summary>
        public virtual object FormattedResultValue
        {
            get { return ResultValue; }
            protected set
            {
                OnPropertyChanged(nameof(FormattedResultValue));
            }
        }
        public virtual string FormattedResultValueString
        {
            // Null when ResultValue is null.
            get { return ResultValue?.ToString(); }
        }

        /// <summary>
        /// The base class always passes and its setter is a no-op, so a subclass must override both
        /// accessors to report a failure.
        /// </summary>
        public virtual bool IsPassed { get { return true; } protected set { } }

        /// <summary>
        /// Anything that is not a DefaultResult, null included, sorts below this result because the
        /// method returns 1. A DefaultResult goes to the IDisplayResult overload.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            if (obj is DefaultResult result)
            {
                return CompareTo(result);
            }
            return 1;
        }

        /// <summary>
        /// Compares by this object's type code and converts the other value to it; a value that
        /// cannot convert throws. Object, DBNull and Empty compare equal.
        /// </summary>
        public virtual int CompareTo(IDisplayResult rhs)
        {
            var value = 0;
            // Example: with ResultValueType Single, this value 1.5f and an rhs value of the double
            // 2.0, the rhs converts to 2f and 1.5f.CompareTo(2f) gives -1.
            switch (ResultValueType)
            {
                case TypeCode.Boolean:
                    value = Convert.ToBoolean(ResultValue).CompareTo(Convert.ToBoolean(rhs.ResultValue));
                    break;
                case TypeCode.Byte:
                    value = Convert.ToByte(ResultValue).CompareTo(Convert.ToByte(rhs.ResultValue));
                    break;
                case TypeCode.Char:
                    value = Convert.ToChar(ResultValue).CompareTo(Convert.ToChar(rhs.ResultValue));
                    break;
                case TypeCode.DateTime:
                    value = Convert.ToDateTime(ResultValue).CompareTo(Convert.ToDateTime(rhs.ResultValue));
                    break;
                case TypeCode.Decimal:
                    value = Convert.ToDecimal(ResultValue).CompareTo(Convert.ToDecimal(rhs.ResultValue));
                    break;
                case TypeCode.Double:
                    value = Convert.ToDouble(ResultValue).CompareTo(Convert.ToDouble(rhs.ResultValue));
                    break;
                case TypeCode.Int16:
                    value = Convert.ToInt16(ResultValue).CompareTo(Convert.ToInt16(rhs.ResultValue));
                    break;
                case TypeCode.Int32:
                    value = Convert.ToInt32(ResultValue).CompareTo(Convert.ToInt32(rhs.ResultValue));
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(ResultValue).CompareTo(Convert.ToInt64(rhs.ResultValue));
                    break;
                case TypeCode.SByte:
                    value = Convert.ToSByte(ResultValue).CompareTo(Convert.ToSByte(rhs.ResultValue));
                    break;
                case TypeCode.Single:
                    value = Convert.ToSingle(ResultValue).CompareTo(Convert.ToSingle(rhs.ResultValue));
                    break;
                case TypeCode.String:
                    value = Convert.ToString(ResultValue).CompareTo(Convert.ToString(rhs.ResultValue));
                    break;
                case TypeCode.UInt16:
                    value = Convert.ToUInt16(ResultValue).CompareTo(Convert.ToUInt16(rhs.ResultValue));
                    break;
                case TypeCode.UInt32:
                    value = Convert.ToUInt32(ResultValue).CompareTo(Convert.ToUInt32(rhs.ResultValue));
                    break;
                case TypeCode.UInt64:
                    value = Convert.ToUInt64(ResultValue).CompareTo(Convert.ToUInt64(rhs.ResultValue));
                    break;
                case TypeCode.Object:
                    break;
                case TypeCode.DBNull:
                    break;
            }
            return value;
        }
    }
}
