using System.Linq;
using AltaRo.Framework.Model;
using ForceTestResults;

namespace AltaRo.Framework.ViewModel.Annotation
{
    /// <summary>
    /// Chart marker of a calculated result, drawn in the form its result configuration chooses
    /// and placed on the first record's curve at the reading the result refers to.
    /// </summary>
    public class TestPointResultAnnotationViewModel : ResultAnnotationViewModel, IDataPointAnnotationProxyViewModel
    {
        public TestPointResultAnnotationViewModel(
            TestRecord[] records,
            CalculatedResult result,
            string name,
            string text,
            double x1,
            double y1,
            double x2,
            double y2,
            bool canEdit,
            bool userDefined)
            : base(records, GetAnnotationType(result), name, text, x1, y1, x2, y2, canEdit, userDefined)
        {
            Result = result;

            // A result without a reference point (TimeValue -1) keeps the given coordinates.
            var readings = records?.FirstOrDefault()?.Readings;
            var reading = result.TimeValue < 0 ? null : readings?.FirstOrDefault(p => p.Time >= result.TimeValue);
            if (reading != null)
            {
                X1 = X2 = readings.XValueMapper(reading);
                Y1 = Y2 = readings.YValueMapper(reading);
            }
        }

        public CalculatedResult Result { get; }

        /// <summary>
        /// A plain marker is shown as a label, the one point form that builds its own model.
        /// </summary>
        private static EAnnotation GetAnnotationType(CalculatedResult result)
        {
            var type = result.ColumnConfig?.AnnotationType ?? EAnnotation.Marker;
            return type == EAnnotation.Marker ? EAnnotation.Text : type;
        }
    }
}
