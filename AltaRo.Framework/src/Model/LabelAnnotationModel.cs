/*
 * A text label placed at the point (X1, Y1); a drag moves that point, and only while IsEditable is
 * set.
 */
using AltaRo.Framework.Enums;
using System.Windows;
using System.Windows.Media;
using ForceTestResults;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Represents label that can be set on charts
    /// </summary>
    public sealed class LabelAnnotationModel : AnnotationModel
    {
        /// <summary>
        /// Used by Copy, where CopyFrom then overwrites the white foreground set here with the
        /// source's color.
        /// </summary>
        public LabelAnnotationModel(string name) : base(name)
        {
            Foreground = Colors.White;
        }

        public LabelAnnotationModel(string name, string text) : base(name, text, 0, 0, 0, 0)
        {
            IsEditable = false;
        }

        /// <summary>
        /// The four-argument base constructor also copies the location into X2 and Y2.
        /// </summary>
        public LabelAnnotationModel(string name, string text, Point location) : base(name, text, location.X, location.Y)
        {
            IsEditable = false;
        }

        public override EAnnotation Type
        {
            get { return EAnnotation.Text; }
        }

        public override EPointCoordinate AllowedCoordinates => EPointCoordinate.X1 | EPointCoordinate.Y1;

        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            if (IsEditable)
            {
                X1 = x1;
                Y1 = y1;
            }
        }

        public override IAnnotationModel Copy()
        {
            var newObject = new LabelAnnotationModel(Name);
            newObject.CopyFrom(this);
            return newObject;
        }
    }
}
