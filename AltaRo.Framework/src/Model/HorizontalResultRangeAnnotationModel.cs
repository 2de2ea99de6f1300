/*
 * A horizontal band whose Y1 and Y2 edges are kept in step with the Start and End of a RangeLimit.
 * Setting either edge writes the value into the limit, and a unit change on the Y axis hands the
 * axis base unit to the limit. The band can be displayed only while a Y quantity is set and the
 * limit is compatible with its type.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    public class HorizontalResultRangeAnnotationModel : RangeAnnotationModel
    {
        public override EAnnotation Type => EAnnotation.HorizontalRangeLine;

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.Y1 | EPointCoordinate.Y2;

        public override double Y1
        {
            get { return base.Y1; }
            // The limit is written after the base value is stored; CopyFrom and the base
            // constructor write the field directly and skip this step.
            set
            {
                base.Y1 = value;
                OnCoordinateChanged(Y1, RangeLimit.Start);
            }
        }

        public override double Y2
        {
            get { return base.Y2; }
            set
            {
                base.Y2 = value;
                OnCoordinateChanged(Y2, RangeLimit.End);
            }
        }

        /// <summary>
        /// Coordinates are 0 from the base constructor, so the new limit runs from 0 to 0, in
        /// Unit.None while no Y quantity is set; assigning one later passes its base unit to
        /// UpdateRangeUnit.
        /// </summary>
        public HorizontalResultRangeAnnotationModel(string name) : base(name, string.Empty)
        {
            var unit = YQuantityInfo != null ? YQuantityInfo.BaseUnit : TypedUnits.Unit.None;

            RangeLimit = new RangeLimit(new BindableAmount(Y1, unit), new BindableAmount(Y2, unit))
            {
                IsEnabled = true,
                ShowOnGraph = true
            };
        }

        /// <summary>
        /// Keeps the given limit object; Y1 and Y2 still start at 0 and are not read from it.
        /// </summary>
        public HorizontalResultRangeAnnotationModel(string name, RangeLimit rangeLimit) : base(name, string.Empty)
        {
            RangeLimit = rangeLimit;
        }

        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            if (IsEditable)
            {
                // NaN marks an edge that was not dragged, so Dragged(NaN, 10, NaN, NaN) sets only
                // Y1 to 10.
                if (!double.IsNaN(y1))
                    Y1 = y1;
                if (!double.IsNaN(y2))
                    Y2 = y2;
            }
        }

        protected override void OnUnitChanged(EAxis eAxis)
        {
            // Reacts to the Y axis only; since setting either quantity info calls this for both
            // axes, assigning XQuantityInfo also reapplies the Y unit.
            if (eAxis == EAxis.PrimaryY && YQuantityInfo != null)
            {
                UpdateRangeUnit(YQuantityInfo?.BaseUnit);
            }
        }

        public override IAnnotationModel Copy()
        {
            // The name-only constructor builds a fresh limit, which CopyFrom then fills from this
            // model's limit.
            var newObject = new HorizontalResultRangeAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }

        public override bool CanDisplayOnGraph()
        {
            // Feeds IsVisible, so the band reads hidden without a Y quantity or with a limit for
            // another quantity type.
            return YQuantityInfo != null && RangeLimit.IsCompatibleWith(YQuantityInfo.QuantityType);
        }
    }
}
