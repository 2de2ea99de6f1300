// Stand-in for the SciChart types (charting library, not served by any registry) that the
// program's models and view models use and that need no WPF: the element types of the series
// and annotation collections, and two enums. Only the members the program calls.
namespace SciChart.Charting
{
    public enum XyDirection
    {
        None,
        XDirection,
        YDirection,
        XYDirection
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Always,
        Never
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>
    /// A series shown on a surface (TestViewModel.TestRecords holds them).
    /// </summary>
    public interface IRenderableSeriesViewModel
    {
    }

    /// <summary>
    /// An annotation shown on a surface (TestViewModel.GraphAnnotationCollection holds them).
    /// </summary>
    public interface IAnnotationViewModel
    {
        bool IsSelected { get; set; }
    }
}
