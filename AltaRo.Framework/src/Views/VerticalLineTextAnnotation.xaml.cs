/*
 * A SciChart MVVM vertical-line annotation whose appearance is defined in its own XAML, loaded
 * after the base constructor runs.
 */
using SciChart.Charting.Visuals.Annotations;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for VerticalLineTextAnnotation.xaml
    /// </summary>
    public partial class VerticalLineTextAnnotation : VerticalLineAnnotationForMvvm
    {
        public VerticalLineTextAnnotation() : base()
        {
            InitializeComponent();
        }
    }
}
