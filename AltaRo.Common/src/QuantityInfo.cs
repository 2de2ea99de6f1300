/*
 * Describes how one kind of quantity is shown: its unit, number of decimals and minimum value.
 * Changing the unit raises property notifications and UnitChanged, and re-expresses the minimum
 * value in the new unit. Changing decimals raises DecimalPointChanged. The localized name
 * refreshes when the language manager reports a change. RangeObservableCollection batches
 * collection-change events for bulk adds and removals.
 */
using StandardUnits;
using System;
using TypedUnits;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace AltaRo.Common
{
    #region UnitChangedEventArgs
    public class UnitChangedEventArgs : EventArgs
    {
        public UnitChangedEventArgs(Unit oldUnit, Unit unit)
        {
            OldUnit = oldUnit;
            Unit = unit;
        }

        public Unit OldUnit { get; private set; }

        public Unit Unit { get; private set; }
    }

    #endregion
    #region DecimalPointChangedEventArgs
    public class DecimalPointChangedEventArgs : EventArgs
    {
        public DecimalPointChangedEventArgs(int decimalPointCount)
        {
            DecimalPointCount = decimalPointCount;
        }

        public int DecimalPointCount { get; private set; }
    }

    #endregion
    [Serializable]
    public class QuantityInfo : ExtendedViewModelBase, ICloneable
    {
        [NonSerialized]
        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The field: target puts NonSerialized on the compiler-generated delegate field, so
        /// subscribers are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<UnitChangedEventArgs> UnitChanged;
        [field: NonSerialized]
        public event EventHandler<DecimalPointChangedEventArgs> DecimalPointChanged;
        private string _unitSymbol;
        private Unit _unit;
        private int _decimalPoints;

        public string GivenName
        {
            get
            {
                // The key is "LOCMain_" followed by the enum value's name; without a language
                // manager the key itself is shown.
                return LanguageManagerBase.GetLocalizedString("LOCMain_" + QuantityType);
            }
        }

        public string UnitFormattedSourceName
        {
            get
            {
                return QuantityHelper.QuantityToLocalizedName(QuantityType) + " {" + UnitSymbol + "}";
            }
        }

        public EQuantity QuantityType { get; private set; }

        [XmlIgnore]
        public Unit BaseUnit
        {
            get { return _unit; }
            // A null unit throws at Symbol. The symbol is updated before the notifications so
            // bindings read a consistent pair, and UnitChanged fires last.
            set
            {
                var oldUnit = _unit;
                _unit = value;
                _unitSymbol = _unit.Symbol;
                RaisePropertiesChanged("BaseUnit", "UnitSymbol", "UnitFormattedSourceName");
                OnUnitChanged(oldUnit);
            }
        }


        public int NoOfDecimals
        {
            get { return _decimalPoints; }
            // Notifies and raises DecimalPointChanged even when the value is unchanged.
            set { _decimalPoints = value; RaisePropertiesChanged("NoOfDecimals"); OnDecimalPointChanged(); }
        }


        public string UnitSymbol
        {
            get { return _unitSymbol; }
            private set
            {
                _unitSymbol = value;
                // Keeps _unit in step with the symbol, but unlike BaseUnit it neither raises
                // UnitChanged nor converts MinimumValue.
                _unit = UnitManager.GetUnitBySymbol(_unitSymbol);
                RaisePropertiesChanged("UnitSymbol");
                RaisePropertiesChanged("BaseUnit");
            }
        }

        public Amount MinimumValue { get; private set; }
        #region Events

        private void Instance_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            RaisePropertiesChanged("GivenName");
        }
        private void OnUnitChanged(Unit oldUnit)
        {
            try
            {
                UnitChanged?.Invoke(this, new UnitChangedEventArgs(oldUnit, BaseUnit));
                // During construction MinimumValue is still null when BaseUnit is first set, so
                // conversion is skipped and the constructor converts it itself. If a UnitChanged
                // handler throws, this conversion is skipped too.
                if (MinimumValue != null)
                {
                    MinimumValue = MinimumValue.ConvertedTo(BaseUnit);
                    RaisePropertiesChanged("MinimumValue");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error encountered while raising UnitChanged event");
            }
        }

        private void OnDecimalPointChanged()
        {
            try
            {
                DecimalPointChanged?.Invoke(this, new DecimalPointChangedEventArgs(NoOfDecimals));
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error encountered while raising DecimalPointChanged event");
            }
        }
        #endregion
        /// <summary>
        /// Uses the application's default unit for the quantity and 2 decimals.
        /// </summary>
        public QuantityInfo(EQuantity quntity)
            : this(quntity, QuantityHelper.GetAppDefaultBaseUnit(quntity), 2)
        {

        }
        public QuantityInfo(EQuantity quantityType, Unit baseUnit, int noOfDecimalPoints = 2)
            : this(quantityType, baseUnit, noOfDecimalPoints, QuantityHelper.GetMinimumValue(quantityType))
        {
        }

        public QuantityInfo(EQuantity quantityType, Unit baseUnit, int noOfDecimalPoints, Amount minimumValue)
        {
            QuantityType = quantityType;
            BaseUnit = baseUnit;
            this._unitSymbol = baseUnit.Symbol;
            _decimalPoints = noOfDecimalPoints;
            // A null minimum becomes zero with no unit; otherwise it is re-expressed in the base
            // unit.
            MinimumValue = minimumValue == null ? Amount.Zero(Unit.None) : minimumValue.ConvertedTo(BaseUnit);
            // Removing before adding keeps one subscription per instance.
            // LanguageManagerBase.Instance must already exist or this throws.
            LanguageManagerBase.Instance.LanguageChangedEvent -= Instance_LanguageChangedEvent;
            LanguageManagerBase.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
        }

        public object Clone()
        {
            // Built through the one-argument constructor and then given the source's unit, so
            // MinimumValue is the quantity's default converted into that unit. Event subscribers
            // are not copied.
            QuantityInfo client = new QuantityInfo(QuantityType)
            {
                BaseUnit = this.BaseUnit,
                NoOfDecimals = this.NoOfDecimals,
                _unitSymbol = this.UnitSymbol,
            };
            return client;

        }

    }

    /// <summary>
    /// An Observablecollection  that allows Range adding and removal
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RangeObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        private bool _suppressNotification;

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Events raised while suppressed are dropped, not queued.
            if (!_suppressNotification)
                base.OnCollectionChanged(e);
        }

        public RangeObservableCollection() : base() { }
        public RangeObservableCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Items already in the collection are skipped, and the event lists only the items added.
        /// </summary>
        public void AddRange(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // Count and indexer PropertyChanged notifications still fire per item, since they do
            // not go through OnCollectionChanged; only CollectionChanged is batched.
            _suppressNotification = true;

            var added = new List<T>();
            foreach (T item in list)
            {
                // Uses default equality, so duplicates inside the input are also skipped. For
                // example, with {A} present and input {A,B,B}, only B is added and the event lists
                // [B]. The event fires even if nothing was added.
                if (!this.Contains(item))
                {
                    Add(item);
                    added.Add(item);
                }
            }
            _suppressNotification = false;

            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, added));
        }

        public void RemoveAll(IEnumerable<T> list)
        {
            if (list == null)
                throw new ArgumentNullException("list");


            _suppressNotification = true;

            // After a removal, i-- makes the loop look up the same input item again until it is
            // gone. For example, {A,A,B} minus {A} removes both A entries and leaves {B}.
            for (int i = 0; i < list.Count(); i++)
            {
                int index = IndexOf(list.ElementAt(i));
                if (index != -1)
                {
                    this.RemoveAt(index);
                    i--;
                }

            }

            _suppressNotification = false;

            // Reset tells listeners to reload the whole collection instead of tracking individual
            // removals.
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Events raised while this is on are lost; a caller that turns it on must turn it off and
        /// raise its own notification.
        /// </summary>
        public void SuppressNotification(bool supress)
        {
            _suppressNotification = supress;
        }
    }

}
