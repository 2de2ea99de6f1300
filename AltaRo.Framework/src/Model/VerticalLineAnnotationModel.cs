/*
 * A vertical line annotation placed by X1 alone: AllowedCoordinates names only X1, and a drag
 * moves only X1 and only while IsEditable is set.
 */
using AltaRo.Framework.Enums;
using ForceTestResults;
using System;

namespace AltaRo.Framework.Model
{
    public sealed class VerticalLineAnnotationModel : LineAnnotationModelBase
    {
        /// <summary>
        /// Coordinates start as NaN through the base name-only constructor; Copy uses this one
        /// before CopyFrom overwrites them.
        /// </summary>
        public VerticalLineAnnotationModel(string name) : base(name)
        {

        }

        /// <summary>
        /// Only X1 is set; Y1, X2 and Y2 stay NaN.
        /// </summary>
        public VerticalLineAnnotationModel(string name, double x1) : base(name)
        {
            X1 = x1;
        }

        /// <summary>
        /// Passes x1 for both ends, so the segment from y1 to y2 stays upright.
        /// </summary>
        public VerticalLineAnnotationModel(string name, double x1, double y1, double y2) : base(name, string.Empty, x1, y1, x1, y2)
        {
        }

        public override EAnnotation Type
        {
            get { return EAnnotation.VLine; }
        }

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.X1;

        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            if (IsEditable)
                X1 = x1;
        }

        public override IAnnotationModel Copy()
        {
            var newObject = new VerticalLineAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }

    }
}
