// Stand-in for SciChart's chart modifiers and their mouse arguments (charting library, not
// served by any registry). Only the members the program calls, with the overridable handlers
// that its RightClickAnnotationModifier, MouseWheelZoomModifierEx and ZoomExtentsModifierEx
// override. No surface passes mouse input here, so the base handlers have nothing to zoom.
using System.Windows;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier
    {
        None,
        Ctrl
    }

    public enum MouseButtons
    {
        None,
        Right
    }

    public class ModifierMouseArgs
    {
        public MouseModifier Modifier { get; set; }

        public MouseButtons MouseButtons { get; set; }

        public Point MousePoint { get; set; }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        /// <summary>
        /// The surface the modifier is attached to.
        /// </summary>
        public ISciChartSurface ParentSurface { get; set; }

        public IChartModifierSurface ModifierSurface { get; set; }

        /// <summary>
        /// With no surface to lay out, every element shares one origin, so the point is unchanged.
        /// </summary>
        public Point GetPointRelativeTo(Point point, IHitTestable relativeTo)
        {
            return point;
        }

        public virtual void OnModifierMouseUp(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierMouseWheel(ModifierMouseArgs e)
        {
        }

        public virtual void OnModifierDoubleClick(ModifierMouseArgs e)
        {
        }
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public XyDirection XyDirection { get; set; }
    }

    public class ZoomExtentsModifier : ChartModifierBase
    {
    }
}
