/*
 * A chart user control that, as a view data provider, hands out a snapshot of its chart surface.
 */
using AltaRo.Common;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.TooltipModal;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for GraphUI.xaml
    /// </summary>
    public partial class GraphUI : UserControl, IViewDataProvider
    {
        public GraphUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Each read renders the chart anew into a bitmap and returns it as the single element of a
        /// new array.
        /// </summary>
        public Object[] Data
        {
            get
            {
                return new Object[] { chartSurface.ExportToBitmapSource() };
            }
        }
    }
}
