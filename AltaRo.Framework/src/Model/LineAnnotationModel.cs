/*
 * A free line segment with both ends movable; AllowedCoordinates lists all four coordinates, and a
 * drag takes all four values as given.
 */
using AltaRo.Framework.Enums;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    public class LineAnnotationModel : LineAnnotationModelBase
    {
        /// <summary>
        /// Unlike the base name-only constructor, which gives NaN, this starts all coordinates at
        /// 0; Copy uses it before CopyFrom overwrites them.
        /// </summary>
        public LineAnnotationModel(string name) : this(name, string.Empty, 0, 0, 0, 0)
        {

        }

        public LineAnnotationModel(string name, double x1, double y1, double x2, double y2) : this(name, string.Empty, x1, y1, x2, y2)
        {

        }

        public LineAnnotationModel(string name, string text, double x1, double y1, double x2, double y2):
            base(name, text, x1, y1, x2, y2)
        {

        }

        public override EAnnotation Type
        {
            get { return EAnnotation.Line; }
        }

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.X1 | EPointCoordinate.X2 | EPointCoordinate.Y1 | EPointCoordinate.Y2;

        /// <summary>
        /// No IsEditable check is made here, and NaN values are stored as given.
        /// </summary>
        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
        }

        public override IAnnotationModel Copy()
        {
            var newObject = new LineAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }
    }
}
