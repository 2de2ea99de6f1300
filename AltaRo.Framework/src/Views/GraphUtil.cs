/*
 * Turns Ctrl plus mouse wheel into zooming on both chart axes, and marks the test's primary X and
 * Y axes as manually zoomed when that happens; a wheel without Ctrl is ignored by this modifier.
 */
using AltaRo.Framework.ViewModel;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.TooltipModal;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using System.Windows;

namespace AltaRo.Framework.Views
{
    public static class GraphUtil
    {
        /// <summary>
        /// A null view model is ignored, and either axis may be missing; only the axes present get
        /// the flag.
        /// </summary>
        public static void SetManualZoom(TestViewModel vm, bool value)
        {
            if (vm != null)
            {
                //Zoom only works on x,y Axis
                var xAxis = vm.GraphParamsViewModel.PrimaryXAxis;
                var yAxis = vm.GraphParamsViewModel.PrimaryYAxis;

                if (xAxis != null)
                {
                    xAxis.IsManualZoom = value;
                }
                
                if(yAxis != null)
                {
                    yAxis.IsManualZoom = value;
                }
            }
        }
    }

    public class MouseWheelZoomModifierEx : MouseWheelZoomModifier
    {
        public override void OnModifierMouseWheel(ModifierMouseArgs e)
        {
            //Only while the Ctrl key is pressed
            if (e.Modifier == MouseModifier.Ctrl)
            {
                GraphUtil.SetManualZoom(this.DataContext as TestViewModel, true);
                this.XyDirection = XyDirection.XYDirection;
                // Ctrl is cleared so the base zoom handling sees a plain wheel event.
                e.Modifier = MouseModifier.None;
                base.OnModifierMouseWheel(e);
            }
        }
    }

}
