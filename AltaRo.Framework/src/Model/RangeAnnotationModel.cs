/*
 * Shared base for range bands: it holds the RangeLimit that subclasses tie to their coordinates,
 * moves its unit to the axis unit when the two are compatible, and copies it along with the rest
 * of the model.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using ForceTestResults;
using System;
using System.Windows.Media;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Represents Range limits that can be set on charts
    /// </summary>
    public abstract class RangeAnnotationModel : LineAnnotationModelBase
    {
        public RangeLimit RangeLimit { get; protected set; }

        /// <summary>
        /// Leaves RangeLimit unset and the coordinates NaN; the horizontal and vertical range
        /// models use the other constructor.
        /// </summary>
        protected RangeAnnotationModel(string name) : base(name)
        {

        }

        /// <summary>
        /// Bands start editable, with coordinates 0 and both colors set to the same fixed ARGB
        /// value.
        /// </summary>
        protected RangeAnnotationModel(string name, string text) : base(name, text, 0, 0, 0, 0)
        {
            IsEditable = true;
            Background = Foreground = Color.FromArgb(0xFF, 0xb5, 0xe6, 0x1d);
        }

        /// <summary>
        /// A null unit becomes Unit.None. Units change only when the start unit is compatible, and
        /// each end is written only when it differs; CanShowOnGraph then records that
        /// compatibility, so an incompatible unit leaves both units as they were and marks the
        /// limit as not showable.
        /// </summary>
        protected void UpdateRangeUnit(Unit unit)
        {
            if(unit == null)
            {
                unit = Unit.None;
            }

            if (RangeLimit.Start.Unit.IsCompatibleTo(unit))
            {
                if (RangeLimit.Start.Unit != unit)
                {
                    RangeLimit.Start.Unit = unit;
                }

                if (RangeLimit.End.Unit != unit)
                {
                    RangeLimit.End.Unit = unit;
                }
            }

            RangeLimit.CanShowOnGraph = RangeLimit.Start.Unit.IsCompatibleTo(unit);
        }

        /// <summary>
        /// Writes only when the value differs, so setting a coordinate to its current value leaves
        /// the limit untouched.
        /// </summary>
        protected void OnCoordinateChanged(double value, BindableAmount limitValue)
        {
            if (limitValue.Value != value)
            {
                limitValue.Value = value;
            }
        }

        public override void CopyFrom(IAnnotationModel annotation)
        {
            // The limit is copied into this model's own RangeLimit first; base.CopyFrom then sets
            // the coordinate fields directly, so the overridden setters don't write them into the
            // limit again.
            RangeLimit.CopyFrom(((RangeAnnotationModel)annotation).RangeLimit);
            base.CopyFrom(annotation);
        }
    }
}
