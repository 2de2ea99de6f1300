// Stand-in for SciChart's series and annotation view models (SciChart.Charting.Model.ChartSeries;
// charting library, not served by any registry). Only the members the program calls. They
// really hold what is put in them, because the program reads it back: annotation coordinates
// (saved after a drag), selection (which annotation to edit or remove) and stroke (the run's
// colour). No surface draws them here and nothing raises DragEnded or Selected, which come from
// the chart when the user drags or picks an annotation.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.ChartSeries
{
    public class LineRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        public Color? Stroke { get; set; }

        public int StrokeThickness { get; set; }

        public double[] StrokeDashArray { get; set; }

        public IDataSeries DataSeries { get; set; }
    }

    public abstract class BaseAnnotationViewModel : BindableObject, IAnnotationViewModel
    {
        public event EventHandler DragEnded;

        public event EventHandler Selected;

        public IComparable X1 { get; set; }

        public IComparable X2 { get; set; }

        public IComparable Y1 { get; set; }

        public IComparable Y2 { get; set; }

        public bool IsEditable { get; set; }

        public bool IsHidden { get; set; }

        public bool IsSelected { get; set; }

        public XyDirection DragDirections { get; set; }

        public Brush Foreground { get; set; }

        /// <summary>
        /// The control a surface would make to show this view model; no surface does here.
        /// </summary>
        public virtual Type ViewType => null;
    }

    public abstract class LineAnnotationBaseViewModel : BaseAnnotationViewModel
    {
        public Color? Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class LineAnnotationViewModel : LineAnnotationBaseViewModel
    {
    }

    public abstract class LineAnnotationWithLabelsBaseViewModel : LineAnnotationBaseViewModel
    {
        public ObservableCollection<AnnotationLabel> AnnotationLabels { get; } = new ObservableCollection<AnnotationLabel>();

        public double FontSize { get; set; }

        public FontWeight FontWeight { get; set; }

        public bool ShowLabel { get; set; }

        public LabelPlacement LabelPlacement { get; set; }

        public string LabelTextFormatting { get; set; }
    }

    public class HorizontalLineAnnotationViewModel : LineAnnotationWithLabelsBaseViewModel
    {
        public HorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class VerticalLineAnnotationViewModel : LineAnnotationWithLabelsBaseViewModel
    {
        public VerticalAlignment VerticalAlignment { get; set; }

        public Orientation LabelsOrientation { get; set; }
    }

    public class TextAnnotationViewModel : BaseAnnotationViewModel
    {
        public string Text { get; set; }

        public HorizontalAnchorPoint HorizontalAnchorPoint { get; set; }

        public VerticalAnchorPoint VerticalAnchorPoint { get; set; }

        public Brush Background { get; set; }

        public CornerRadius CornerRadius { get; set; }
    }
}
