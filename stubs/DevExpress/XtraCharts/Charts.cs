// Stand-in for DevExpress.XtraCharts and the report chart control XRChart (DevExpress charts and
// reporting): diagram, axes, constant lines, series and annotations keep what they are given; the
// stand-in draws nothing, so a diagram point maps to the origin.
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraCharts;

namespace DevExpress.XtraCharts
{
    public abstract class Diagram
    {
    }

    public class ControlCoordinates
    {
        public Point Point { get; set; }
    }

    public class SwiftPlotDiagram : Diagram
    {
        public SwiftPlotDiagramAxis AxisX { get; } = new SwiftPlotDiagramAxis();
        public SwiftPlotDiagramAxis AxisY { get; } = new SwiftPlotDiagramAxis();

        /// <summary>
        /// Both argument and value are ignored here; in DevExpress the returned coordinates depend
        /// on the axes' ranges and the chart's drawn bounds.
        /// </summary>
        public ControlCoordinates DiagramToPoint(object argument, object value) => new ControlCoordinates();
    }

    public class Title
    {
        public string Text { get; set; }
    }

    public class SwiftPlotDiagramAxis
    {
        public Title Title { get; } = new Title();
        public List<ConstantLine> ConstantLines { get; } = new List<ConstantLine>();
    }

    public class LineStyle
    {
        public int Thickness { get; set; } = 1;
    }

    public class ConstantLine
    {
        public object AxisValue { get; set; }
        public Title Title { get; } = new Title();
        public Color Color { get; set; }
        public LineStyle LineStyle { get; } = new LineStyle();
    }

    public class Series
    {
        public object Tag { get; set; }
    }

    public class AxisCoordinate
    {
        public object AxisValue { get; set; }
    }

    public class PaneAnchorPoint
    {
        public AxisCoordinate AxisXCoordinate { get; } = new AxisCoordinate();
        public AxisCoordinate AxisYCoordinate { get; } = new AxisCoordinate();
    }

    public abstract class Annotation
    {
        public PaneAnchorPoint AnchorPoint { get; set; }
        public Color BackColor { get; set; }
    }

    public class TextAnnotation : Annotation
    {
        public string Text { get; set; }
    }

    public class AnnotationCollection : List<Annotation>
    {
        public TextAnnotation AddTextAnnotation()
        {
            var annotation = new TextAnnotation();
            Add(annotation);
            return annotation;
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>The chart's annotations and its annotation repository are one collection here.</summary>
    public class XRChart
    {
        public Diagram Diagram { get; set; }
        public List<Series> Series { get; } = new List<Series>();
        public AnnotationCollection Annotations { get; } = new AnnotationCollection();
        public AnnotationCollection AnnotationRepository => Annotations;
    }
}
