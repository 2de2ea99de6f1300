using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Chart control of a <see cref="ViewModel.Annotation.LabelLineAnnotationViewModel"/>: a line
    /// between two data points with its name as label. The chart surface creates it from the view
    /// model's ViewType.
    /// </summary>
    public class LabelLineAnnotationForMvvm : ContentControl
    {
    }
}
