// Stand-in for SciChart's viewport managers (SciChart.Charting.ViewportManagers), a charting
// library that no registry serves. Only the members the program calls. A viewport manager
// zooms the surface it is attached to; no surface exists here, so the zooms do nothing and
// BeginInvoke runs the work at once.
using System;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Core.Framework;

namespace SciChart.Core.Framework
{
    public enum DispatchPriority
    {
        Normal,
        High
    }
}

namespace SciChart.Charting.Visuals
{
    public interface ISciChartController
    {
        void ZoomExtents();

        void ZoomExtentsX();

        void ZoomExtentsY();
    }
}

namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager : ISciChartController
    {
        void BeginInvoke(Action action, DispatchPriority priority);

        void InvalidateParentSurface(RangeMode rangeMode);
    }

    public class DefaultViewportManager : IViewportManager
    {
        public void BeginInvoke(Action action, DispatchPriority priority)
        {
            action();
        }

        public void InvalidateParentSurface(RangeMode rangeMode)
        {
        }

        public void ZoomExtents()
        {
        }

        public void ZoomExtentsX()
        {
        }

        public void ZoomExtentsY()
        {
        }
    }
}
