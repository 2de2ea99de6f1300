/*
 * A horizontal line annotation placed by Y1 alone: AllowedCoordinates names only Y1, and a drag
 * moves only Y1 and only while IsEditable is set.
 */
using AltaRo.Framework.Enums;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    public sealed class HorizontalLineAnnotationModel : LineAnnotationModelBase
    {
        /// <summary>
        /// Coordinates start as NaN through the base name-only constructor; Copy uses this one
        /// before CopyFrom overwrites them.
        /// </summary>
        public HorizontalLineAnnotationModel(string name) : base(name)
        {
        }

        /// <summary>
        /// Only Y1 is set; X1, X2 and Y2 stay NaN.
        /// </summary>
        public HorizontalLineAnnotationModel(string name, double y1) : base(name)
        {
            Y1 = y1;
        }

        /// <summary>
        /// Passes y1 for both ends, so the segment from x1 to x2 stays level.
        /// </summary>
        public HorizontalLineAnnotationModel(string name, double x1, double y1, double x2) : base(name, string.Empty, x1, y1, x2, y1)
        {
        }

        public override EAnnotation Type
        {
            get { return EAnnotation.HLine; }
        }

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.Y1;

        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            if (IsEditable)
                Y1 = y1;
        }

        public override IAnnotationModel Copy()
        {
            var newObject = new HorizontalLineAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }
    }
}
