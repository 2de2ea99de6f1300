using DevExpress.Mvvm;
using NLog;
using RALMEFEN.Test.Creation;
using StandardUnits;
using System;
using System.Globalization;
using TypedUnits;

namespace AltaRo.Common
{
    /// <summary>
    /// A wrapper around SaveUnits's Amount class. Enables properties to be bound to UI with INotifyPropertyChanged notifications.
    /// Amount instance is hidden and all property setters/getters maps to underlying Amount instance.
    /// Underlying data can be accessed using the Amount property
    /// </summary>
	[Serializable]
    public class BindableAmount : ExtendedViewModelBase, ICloneable, IEquatable<BindableAmount>, ICopyable<BindableAmount>
    {
        #region Member variables

        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion
        #region Events
        public event EventHandler<Unit> UnitChanged;

        #endregion
        #region Public Properties

        /// <summary>
        /// Always goes through OnAmountChanged so MtmParameter and bindings stay in sync with the
        /// wrapped Amount.
        /// </summary>
        private Amount _amount;
        public Amount Amount
        {
            get { return _amount; }

            private set
            {
                _amount = value;
                OnAmountChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// Gets or sets the value of this Amount expressed in terms of its associated unit.
        /// </summary>
        public double Value
        {
            get { return _amount.Value; }

            // Amount is treated as immutable, so a new instance is built rather than mutating the
            // unit or value in place.
            set
            {
                _amount = new Amount(value, _amount.Unit);
                OnAmountChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Gets or sets the type and base of measurement units associated with this Amount.
        /// </summary>
        public Unit Unit
        {
            get { return _amount.Unit; }
            set
            {
                _amount = new Amount(_amount.Value, value);
                OnAmountChanged(nameof(Unit));

                // Changing the unit may switch to another physical quantity, which needs a
                // different QuantityInfo subscription.
                UpdateQuantityInfo();
            }
        }

        public QuantityInfo QuantityInfo { get; private set; }

        public ISelectable SelectableObject { get; set; }

        public MtmParameter MtmParameter { get; set; }
        #endregion

        #region Private functions

        private void UpdateQuantityInfo()
        {
            try
            {
                // Same unit type as the current QuantityInfo means the same quantity, so the
                // existing subscription is kept.
                if (QuantityInfo != null && Unit.UnitType == QuantityInfo.BaseUnit.UnitType)
                    return;

                if (QuantityInfo != null)
                {
                    // Unsubscribe before replacing, so an old QuantityInfo no longer converts this
                    // amount when its default unit changes.
                    QuantityInfo.UnitChanged -= OnUnitChanged;
                }

                var oldBaseUnit = QuantityInfo?.BaseUnit;
                QuantityInfo = QuantityHelper.GetAppQuantityInfo(UnitTypeMapper.FromUnitType(Unit.UnitType));

                // A quantity with no default unit is not subscribed, and the amount keeps its own
                // unit.
                if (QuantityInfo != null && QuantityInfo.BaseUnit != Unit.None)
                {
                    QuantityInfo.UnitChanged += OnUnitChanged;
                    // Converts at once to the app default unit, so a new wrapper shows values in
                    // the configured unit, for example grams becoming kilograms if kilograms is
                    // the default.
                    OnUnitChanged(QuantityInfo, new UnitChangedEventArgs(oldBaseUnit, QuantityInfo.BaseUnit));
                }

                RaisePropertiesChanged(nameof(QuantityInfo));
            }
            catch (Exception e)
            {
                _logger.Error($"Couldn't retrieve QuantityInfo for Unit.{Unit} ---- {e.Message}", e);
            }
        }

        /// <summary>
        /// Runs when the app default unit for this quantity changes; a unit equal to the current
        /// one raises nothing.
        /// </summary>
        private void OnUnitChanged(object sender, UnitChangedEventArgs e)
        {
            if (!_amount.Unit.Equals(e.Unit))
            {
                _amount = _amount.ConvertedTo(e.Unit);
                OnAmountChanged(nameof(Unit), nameof(Value));
                OnUnitChanged(e.Unit);
            }
        }
        #endregion

        /// <summary>
        /// Called when the amount changes; pushes it to the MtmParameter and raises the given property notifications
        /// </summary>
        /// <param name="raiseProperties"></param>
        protected virtual void OnAmountChanged(params string[] raiseProperties)
        {
            // Writes back to the parameter on every change, so the parameter holds the converted
            // value as well.
            if (MtmParameter != null) MtmParameter.Value = _amount;
            RaisePropertiesChanged(raiseProperties);
        }

        #region Constructor
        /// <summary>
        /// Creates a new instance of the BindableAmount.
        /// </summary>
        /// <param name="parameter">The parameter whose Amount needs a bindable wrapper</param>
        public BindableAmount(MtmParameter parameter, ISelectable selectableObject) : this(parameter.Value as Amount, selectableObject)
        {
            MtmParameter = parameter;
        }

        /// <summary>
        /// Creates a new instance of the BindableAmount.
        /// </summary>
        /// <param name="amount">The Amount for which bindable wrapper needs to be created</param>
        public BindableAmount(Amount amount, ISelectable selectableObject)
        {
            // Amount is set before UpdateQuantityInfo because that method reads Unit from it.
            Amount = amount;
            SelectableObject = selectableObject;

            UpdateQuantityInfo();
        }

        /// <summary>
        /// Creates a new instance of the BindableAmount.
        /// </summary>
        /// <param name="amount">The Amount for which bindable wrapper needs to be created</param>
        public BindableAmount(Amount amount) : this(amount, null) { }

        public BindableAmount(double value, string unit) : this(new Amount(value, unit), null) { }

        public BindableAmount(double value, Unit unit) : this(new Amount(value, unit), null) { }

        public BindableAmount(double value, string unit, ISelectable selectableObject) : this(new Amount(value, unit), selectableObject) { }

        public BindableAmount(double value, Unit unit, ISelectable selectableObject) : this(new Amount(value, unit), selectableObject) { }
        #endregion
        #region IEquatable<BindableAmount>
        public bool Equals(BindableAmount other)
        {
            if (other == null) return false;
            // Compares through the Amount equality operator, not by reference of the wrappers.
            return this.Amount == other.Amount;
        }
        #endregion

        #region ICloneable, ICopyable, IDeepCopyable
        public object Clone()
        {
            // Shares SelectableObject and MtmParameter with the original, so the copy also writes
            // into the same parameter.
            return new BindableAmount(_amount.Value, _amount.Unit, SelectableObject) { MtmParameter = this.MtmParameter };
        }
        public BindableAmount Copy()
        {
            return Clone() as BindableAmount;
        }

        public void CopyFrom(BindableAmount obj)
        {
            // Assigns a fresh Amount only when different, to avoid needless change notifications
            // and parameter writes.
            if (this.Amount != obj.Amount)
            {
                this.Amount = new Amount(obj.Value, obj.Unit);
                UpdateQuantityInfo();
            }
        }
        #endregion

        public override string ToString()
        {
            // Uses the quantity precision when known, otherwise two decimals, for example 12.3456
            // with 3 decimals becomes "12.346 N".
            var format = QuantityInfo != null ? $"N{QuantityInfo.NoOfDecimals}" : "N2";
            if (Amount != null)
				return $"{this.Value.ToString(format, CultureInfo.InvariantCulture)} {Unit}";
            else
                return string.Empty;
        }

        protected virtual void OnUnitChanged(Unit unit)
        {
            UnitChanged?.Invoke(this, unit);
        }
    }
}
