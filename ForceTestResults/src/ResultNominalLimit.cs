/*
 * Limit made of a bindable value and a percentage. It loads from a data row, converts its value to
 * a new unit, and compares value, percentage, IsEnabled and ShowOnGraph.
 */
using AltaRo.Common;
using System.Data;
using TypedUnits;

namespace ForceTestResults
{
    public class ResultNominalLimit : ResultLimitBase
    {
        public BindableAmount Value { get; set; }
        public double Percentage { get; set; }
        public ResultNominalLimit() : this(new BindableAmount(Amount.Zero(Unit.None)), 0.0)
        {
        }

        public ResultNominalLimit(BindableAmount value, double percentage)
        {
            Value = value;
            Percentage = percentage;
        }

        public override void Load(DataRow dRow)
        {
            float limitValue = 0;
            // TryParse sets 0 on failure, so missing or bad cells load as 0. The percentage is
            // parsed as float and then widened to double.
            float.TryParse(dRow["LimitValue"].ToString(), out limitValue);
            float percValue = 0;
            float.TryParse(dRow["LimitPercentageValue"].ToString(), out percValue);
            string unit = dRow["LimitValueUnit"].ToString();
            this.Value.Value = limitValue;
            this.Value.Unit = new Amount(0, unit).Unit;
            this.Percentage = percValue;
        }

        public override object Clone()
        {
            // The default constructor's Value is replaced with a copy, so the clone never shares a
            // BindableAmount with the source.
            return new ResultNominalLimit() { Value = new BindableAmount(Value.Value, Value.Unit), Percentage = this.Percentage, IsEnabled = this.IsEnabled, ShowOnGraph = this.ShowOnGraph };
        }

        public override bool AreEqual(IResultLimit limit)
        {
            // Unlike RangeLimit, ShowOnGraph takes part in equality here.
            return limit is ResultNominalLimit nominalLimit && (nominalLimit.Value.Amount == this.Value.Amount && nominalLimit.Percentage == this.Percentage && nominalLimit.IsEnabled == IsEnabled && nominalLimit.ShowOnGraph == ShowOnGraph);
        }

        public override void ChangeTo(Unit unit)
        {
            // Always converts, with no unit-type check as RangeLimit does, and replaces Value with
            // a new object. Anyone holding the old Value object sees no further updates.
            this.Value = new BindableAmount(this.Value.Amount.ConvertedTo(unit));

            RaisePropertiesChanged("Value");
        }

        public override void CopyFrom(IResultLimit obj)
        {
            // The flags are copied from any limit type, but the value and percentage only from
            // another ResultNominalLimit.
            this.IsEnabled = obj.IsEnabled;
            this.ShowOnGraph = obj.ShowOnGraph;

            if (obj is ResultNominalLimit limit)
            {
                this.Value.CopyFrom(limit.Value);
                this.Percentage = limit.Percentage;
            }
        }
    }
}
