/*
 * A limit defined by a Start and an End amount that can be bound to. Each amount's PropertyChanged
 * is forwarded as a property-change notification and as the LimitChanged event. Values are loaded
 * from a data row, converted or relabelled by ChangeTo, and compared by amounts and IsEnabled.
 * ToString prints the lower bound first.
 */
using AltaRo.Common;
using StandardUnits;
using System.Data;
using TypedUnits;

namespace ForceTestResults
{
    public class RangeLimit : ResultLimitBase
    {
        public BindableAmount Start { get; set; }
        public BindableAmount End { get; set; }

        public event EventHandler? LimitChanged;

        /// <summary>
        /// Both bounds default to zero with Unit.None, so the quantity type is whatever
        /// UnitTypeMapper gives for that unit until Load or ChangeTo sets real units.
        /// </summary>
        public RangeLimit() : this((new BindableAmount(Amount.Zero(Unit.None))), (new BindableAmount(Amount.Zero(Unit.None))))
        {

        }

        public RangeLimit(BindableAmount start, BindableAmount end)
        {
            Start = start;
            End = end;
            RegisterLimitChange();
        }

        void RegisterLimitChange()
        {
            // Edits inside either amount reach listeners of this limit through OnLimitChanged.
            // This must run again whenever Start or End is replaced by a new object, as ChangeTo
            // does.
            this.Start.PropertyChanged += (s, e) => { OnLimitChanged("Start"); };
            this.End.PropertyChanged += (s, e) => { OnLimitChanged("End"); };
        }

        void UnregisterLimitChange()
        {
            if (this.Start != null)
                this.Start.PropertyChanged -= (s, e) => { OnLimitChanged("Start"); };
            if (this.End != null)
                this.End.PropertyChanged -= (s, e) => { OnLimitChanged("End"); };
        }

        private void OnLimitChanged(string limitProperty)
        {
            RaisePropertiesChanged(limitProperty);
            LimitChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// ShowOnGraph is not part of this comparison. CopyFrom checks it separately.
        /// </summary>
        private bool AreEqualLimits(RangeLimit limit)
        {
            return limit.Start.Amount == this.Start.Amount
                && limit.End.Amount == this.End.Amount
                && limit.IsEnabled == this.IsEnabled;
        }

        public EQuantity GetQuantityType()
        {

            if (this.Start == null)
                return EQuantity.None;

            return UnitTypeMapper.FromUnitType(Start.Unit.UnitType);
        }

        public override void Load(DataRow dRow)
        {
            float startValue = 0;
            // On a parse failure TryParse sets the value to 0, so a missing or bad cell loads as
            // 0.
            float.TryParse(dRow["LimitStartValue"].ToString(), out startValue);
            string startUnit = dRow["LimitStartUnit"].ToString();

            float endValue = 0;
            float.TryParse(dRow["LimitEndValue"].ToString(), out endValue);
            string endUnit = dRow["LimitEndUnit"].ToString();

            this.Start.Value = startValue;
            // The unit text is turned into a unit by building a throwaway zero Amount with it.
            this.Start.Unit = new Amount(0, startUnit).Unit;
            this.End.Value = endValue;
            this.End.Unit = new Amount(0, endUnit).Unit;
        }

        public override object Clone()
        {
            return new RangeLimit(new BindableAmount(Start.Value, Start.Unit),
                                  new BindableAmount(End.Value, End.Unit)) {
                                      IsEnabled = this.IsEnabled,
                                      ShowOnGraph = this.ShowOnGraph};
        }

        public override bool AreEqual(IResultLimit limit)
        {
            return limit is RangeLimit limit1 && AreEqualLimits(limit1);
        }

        /// <summary>
        /// For the same unit type, the amounts are converted so the physical value is kept. For a
        /// different unit type, the numbers stay as they are and only the unit changes, and
        /// LimitChanged fires. Either way, both bounds become new objects, so handlers are
        /// re-registered and Start and End change notifications are raised.
        /// </summary>
        public override void ChangeTo(Unit unit)
        {
            this.UnregisterLimitChange();
            if (this.Start.Unit.UnitType == unit.UnitType)
            {
                this.Start = new BindableAmount(this.Start.Amount.ConvertedTo(unit));
                this.End = new BindableAmount(this.End.Amount.ConvertedTo(unit));
            }
            else
            {
                this.Start = new BindableAmount(this.Start.Value, unit); 
                this.End = new BindableAmount(this.End.Value, unit);
                OnLimitChanged("Start");
            }

            RegisterLimitChange();
            RaisePropertiesChanged("Start");
            RaisePropertiesChanged("End");
        }

        public override void CopyFrom(IResultLimit limit)
        {
            // Copies only when something differs, including ShowOnGraph. Bounds are copied into
            // the existing Start and End objects, so their registered handlers stay attached.
            if (limit is RangeLimit rangeLimit && (!AreEqualLimits(rangeLimit) || rangeLimit.ShowOnGraph != this.ShowOnGraph))
            {
                this.Start.CopyFrom(rangeLimit.Start);
                this.End.CopyFrom(rangeLimit.End);
                this.IsEnabled = rangeLimit.IsEnabled;
                this.ShowOnGraph = rangeLimit.ShowOnGraph;
            }
        }

        /// <summary>
        /// The null-conditional chain makes two missing units compare equal, so a limit with
        /// neither bound set counts as compatible.
        /// </summary>
        public bool IsCompatible() => this.Start?.Unit?.UnitType == this.End?.Unit?.UnitType;
        public bool IsCompatibleWith(Unit unit) => this.Start?.Unit.UnitType == unit?.UnitType;
        public bool IsCompatibleWith(EQuantity type) => UnitTypeMapper.FromUnitType(this.Start?.Unit.UnitType) == type;

        public override string ToString()
        {
            // Orders the bounds so the smaller one prints first. For example, Start 5 and End 2
            // print as [2.00…] - [5.00…] in N2 format.
            var start = this.Start.Amount < this.End.Amount ? this.Start.Amount : this.End.Amount;
            var end = this.Start.Amount > this.End.Amount ? this.Start.Amount : this.End.Amount;
            return $"[{start?.Value:N2}{start?.Unit}] - [{end?.Value:N2}{end?.Unit}]";
        }
    }
}
