using System;
using AltaRo.Framework.Model;
using AltaRo.Framework.Views;
using SciChart.Charting.Model.ChartSeries;

namespace AltaRo.Framework.ViewModel.Annotation
{
    /// <summary>
    /// Chart text of a label marker (<see cref="TextResultAnnotation"/>); it keeps the marker's
    /// model, which the view reads to snap the text onto the measured curve.
    /// </summary>
    public class TextResultAnnotationViewModel : TextAnnotationViewModel
    {
        private string _displayText;

        /// <summary>
        ///     Gets the name shown for the marker.
        /// </summary>
        public string DisplayText
        {
            get => _displayText;
            set
            {
                _displayText = value;
                OnPropertyChanged(nameof(DisplayText));
            }
        }

        public IAnnotationModel AnnotationModel { get; set; }

        public override Type ViewType => typeof(TextResultAnnotation);
    }
}
