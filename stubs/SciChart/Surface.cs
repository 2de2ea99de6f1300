// Stand-in for SciChart's surface and the interfaces a surface offers to its modifiers and
// annotations (charting library, not served by any registry). Only the members the program
// calls. The surface is a plain control that draws no chart: exporting it gives an image of the
// control as it stands.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SciChart.Charting.Numerics;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Utility;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        /// <summary>
        /// The stand-in needs no licence, so the key is not kept.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public BitmapSource ExportToBitmapSource()
        {
            var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            return bitmap;
        }
    }

    public interface ISciChartSurface
    {
        IAxis XAxis { get; }

        IAxis YAxis { get; }

        ObservableCollection<IRenderableSeries> RenderableSeries { get; }
    }

    public interface IChartModifierSurface : IHitTestable
    {
    }
}

namespace SciChart.Core.Utility
{
    /// <summary>
    /// An element that points can be taken relative to.
    /// </summary>
    public interface IHitTestable
    {
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxis
    {
        ICoordinateCalculator<double> GetCurrentCoordinateCalculator();

        double GetCoordinate(IComparable value);
    }
}

namespace SciChart.Charting.Numerics
{
    /// <summary>
    /// Turns pixel coordinates into data values on an axis.
    /// </summary>
    public interface ICoordinateCalculator<T>
    {
        T GetDataValue(double pixelCoordinate);
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        object DataContext { get; }

        IHitTestProvider HitTestProvider { get; }
    }

    public interface IHitTestProvider
    {
        HitTestInfo VerticalSliceHitTest(Point point, bool interpolate);
    }

    public struct HitTestInfo
    {
        public int DataSeriesIndex { get; set; }

        public Point HitTestPoint { get; set; }
    }
}
