/*
 * A vertical band whose X1 and X2 edges are kept in step with the Start and End of a RangeLimit.
 * Setting either edge writes the value into the limit, and a unit change on the X axis hands the
 * axis base unit to the limit. The band can be displayed only while an X quantity is set and the
 * limit is compatible with its type.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    public class VerticalResultRangeAnnotationModel : RangeAnnotationModel
    {
        public override EAnnotation Type => EAnnotation.VerticalRangeLine;

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.X1 | EPointCoordinate.X2;

        public override double X1
        {
            get { return base.X1; }
            // The limit is written after the base value is stored; CopyFrom and the base
            // constructor write the field directly and skip this step.
            set
            {
                base.X1 = value;
                OnCoordinateChanged(X1, RangeLimit.Start);
            }
        }

        public override double X2
        {
            get { return base.X2; }
            set
            {
                base.X2 = value;
                OnCoordinateChanged(X2, RangeLimit.End);
            }
        }
        /// <summary>
        /// Coordinates are 0 from the base constructor, so the new limit runs from 0 to 0, in
        /// Unit.None while no X quantity is set; assigning one later passes its base unit to
        /// UpdateRangeUnit.
        /// </summary>
        public VerticalResultRangeAnnotationModel(string name) : base(name, string.Empty)
        {
            var unit = XQuantityInfo != null ? XQuantityInfo.BaseUnit : TypedUnits.Unit.None;

            RangeLimit = new RangeLimit(new BindableAmount(X1, unit), new BindableAmount(X2, unit))
            {
                IsEnabled = true,
                ShowOnGraph = true
            };
        }

        /// <summary>
        /// Keeps the given limit object; X1 and X2 still start at 0 and are not read from it.
        /// </summary>
        public VerticalResultRangeAnnotationModel(string name, RangeLimit rangeLimit) : base(name, string.Empty)
        {
            RangeLimit = rangeLimit;
        }

        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            if (IsEditable)
            {
                // NaN marks an edge that was not dragged, so Dragged(NaN, NaN, 20, NaN) sets only
                // X2 to 20.
                if (!double.IsNaN(x1))
                    X1 = x1;
                if (!double.IsNaN(x2))
                    X2 = x2;
            }
        }

        protected override void OnUnitChanged(EAxis eAxis)
        {
            // Reacts to the X axis only; since setting either quantity info calls this for both
            // axes, assigning YQuantityInfo also reapplies the X unit.
            if (eAxis == EAxis.PrimaryX && XQuantityInfo != null)
            {
                UpdateRangeUnit(XQuantityInfo?.BaseUnit);
            }
        }

        public override IAnnotationModel Copy()
        {
            // The name-only constructor builds a fresh limit, which CopyFrom then fills from this
            // model's limit.
            var newObject = new VerticalResultRangeAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }

        public override bool CanDisplayOnGraph()
        {
            // Feeds IsVisible, so the band reads hidden without an X quantity or with a limit for
            // another quantity type.
            return XQuantityInfo != null && RangeLimit.IsCompatibleWith(XQuantityInfo.QuantityType);
        }
    }
}
