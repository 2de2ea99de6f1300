// Stand-in for SciChart's annotation controls and labels (charting library, not served by any
// registry). Only the members the program calls, with the overridable handlers that its
// TextResultAnnotation overrides. No surface lays these out here: the controls have no axes
// to move along, and AnnotationLabel is a plain holder of what the view models give it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum LabelPlacement
    {
        TopLeft,
        Bottom,
        Auto
    }

    public enum HorizontalAnchorPoint
    {
        Left
    }

    public enum VerticalAnchorPoint
    {
        Bottom
    }

    /// <summary>
    /// Pixel position of an annotation on its surface.
    /// </summary>
    public struct AnnotationCoordinates
    {
        public double X1Coord { get; set; }

        public double Y1Coord { get; set; }
    }

    public class AnnotationLabel
    {
        public Brush Foreground { get; set; }

        public Brush Background { get; set; }

        public Thickness BorderThickness { get; set; }

        public LabelPlacement LabelPlacement { get; set; }

        public string Text { get; set; }

        public object Tag { get; set; }
    }

    public class TextAnnotationForMvvm : ContentControl
    {
        public IComparable X1 { get; set; }

        public IComparable Y1 { get; set; }

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }

        public ISciChartSurface ParentSurface { get; set; }

        public void MoveAnnotation(double horizontalOffset, double verticalOffset)
        {
        }

        protected virtual void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizontalOffset, double verticalOffset)
        {
        }

        protected virtual void OnAnnotationLoaded(object sender, RoutedEventArgs e)
        {
        }
    }

    public class VerticalLineAnnotationForMvvm : ContentControl
    {
    }
}
