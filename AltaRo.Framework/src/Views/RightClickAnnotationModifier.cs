/*
 * A SciChart modifier that, on each right mouse button release, converts the mouse position into
 * data values on the parent surface's X and Y axes and stores them in XValue and YValue. Both are
 * dependency properties defaulting to zero, so XAML can bind them, and they keep their values
 * until the next right click.
 */
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Model;
using SciChart.Core.Utility;
using SciChart.Charting.Numerics;
using SciChart.Core.Framework;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals;
using SciChart.Core.Utility.Mouse;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Class to bind right-click coordinates to an x and yValue properties.
    /// </summary>
    public class RightClickAnnotationModifier : ChartModifierBase
    {
        public static readonly DependencyProperty YValueProperty = DependencyProperty.Register("YValue", typeof(double), typeof(RightClickAnnotationModifier), new PropertyMetadata(0d));
        public static readonly DependencyProperty XValueProperty = DependencyProperty.Register("XValue", typeof(double), typeof(RightClickAnnotationModifier), new PropertyMetadata(0d));

        public double XValue
        {
            set { SetValue(XValueProperty, value); }
            get { return (double)GetValue(XValueProperty); }
        }

        public double YValue
        {
            set { SetValue(YValueProperty, value); }
            get { return (double)GetValue(YValueProperty); }
        }

        public override void OnModifierMouseUp(ModifierMouseArgs e)
        {
            // The base handling runs first for every button; only a right release updates the
            // values.
            base.OnModifierMouseUp(e);

            if (e.MouseButtons == MouseButtons.Right)
            {
                var parentSurface = this.ParentSurface;

                // The point is taken relative to the modifier surface, the pixel space the axis
                // values are read from.
                var mousePoint = this.GetPointRelativeTo(e.MousePoint, this.ModifierSurface);

                // Each axis uses its current coordinate calculator, so the values follow the
                // present zoom and pan; X comes from the pixel X and Y from the pixel Y.
                this.XValue = parentSurface.XAxis.GetCurrentCoordinateCalculator().GetDataValue(mousePoint.X);
                this.YValue = parentSurface.YAxis.GetCurrentCoordinateCalculator().GetDataValue(mousePoint.Y);
            }
        }
    }
}
