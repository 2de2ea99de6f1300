/*
 * Adds a line thickness, defaulting to 1, to the annotation model and carries it through copying
 * and loading.
 */
using System;
using System.Data;

namespace AltaRo.Framework.Model
{
    public abstract class LineAnnotationModelBase : AnnotationModel, ILineAnnotationModel
    {
        protected double _thickness;

        public double Thickness
        {
            get { return _thickness; }
            set { SetProperty(ref _thickness, value, nameof(Thickness)); }
        }

        public LineAnnotationModelBase(string name, string text, double x1, double y1, double x2, double y2) :
            base(name, text, x1, y1, x2, y2)
        {
            _thickness = 1;
        }

        /// <summary>
        /// All four coordinates start as NaN and stay so until a subclass or caller sets them.
        /// </summary>
        protected LineAnnotationModelBase(string name) : this(name, string.Empty, double.NaN, double.NaN, double.NaN, double.NaN)
        {
        }

        public override void CopyFrom(IAnnotationModel obj)
        {
            base.CopyFrom(obj);
            // Casts the source, so copying from an annotation that isn't line-based throws
            // InvalidCastException; the field is set directly, without a change notice.
            _thickness = ((LineAnnotationModelBase)obj).Thickness;
        }

        public override void Load(DataRow dataRow)
        {
            base.Load(dataRow);
            // Reads the extra Thickness column after the shared columns.
            Thickness = Convert.ToDouble(dataRow["Thickness"]);
        }
    }
}
