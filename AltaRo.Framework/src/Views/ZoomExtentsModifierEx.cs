/*
 * On a chart double-click, runs SciChart's zoom-to-extents behavior first. Then it passes false to
 * GraphUtil.SetManualZoom for the DataContext's test view model, which is null if the DataContext
 * is not a test view model.
 */
using AltaRo.Framework.ViewModel;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace AltaRo.Framework.Views
{
    public class ZoomExtentsModifierEx : ZoomExtentsModifier
    {
        public override void OnModifierDoubleClick(ModifierMouseArgs e)
        {
            base.OnModifierDoubleClick(e);
           GraphUtil.SetManualZoom(DataContext as TestViewModel, false);
        }
    }
}
