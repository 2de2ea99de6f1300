/*
 * A text annotation that can snap to the nearest data point of its test run. When its view model
 * limits it to a measurement, both loading and dragging find the chart series whose test record
 * name matches the annotation's first test record. They hit-test a vertical slice at the intended
 * position and shift the annotation onto the hit point, storing the hit's data index in the
 * annotation model's Tag. Without that limit, or without a matching series, offsets pass through
 * unchanged.
 */
using AltaRo.Framework.ViewModel;
using AltaRo.Framework.ViewModel.Annotation;
using NLog;
using SciChart.Charting;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.TooltipModal;
using System;
using System.Linq;
using System.Windows;

namespace AltaRo.Framework.Views
{
    /// <summary>
    /// Interaction logic for TextResultAnnotation.xaml
    /// </summary>
    public partial class TextResultAnnotation : TextAnnotationForMvvm
    {

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public TextResultAnnotation() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns an offset from coordinates, not a position: at pixel (100, 50) with offset (4,
        /// 0) and a hit at (103, 48), it returns (3, -2).
        /// </summary>
        private Point GetClosestPointOffset(Point coordinates,double hOffset, double yOffset)
        {
            var closestPoint = new Point(hOffset,yOffset);
            var viewModel = this.DataContext as TextResultAnnotationViewModel;

            if (viewModel != null && viewModel.AnnotationModel.LimitToMeasurement)
            {
                try
                {
                    var renderableSeries = ParentSurface.RenderableSeries.FirstOrDefault(p => (p.DataContext as TestRecordViewModel)?.Name == viewModel.AnnotationModel.TestRecords[0].Name);

                    if (renderableSeries != null)
                    {
                        var closestPointInfo = renderableSeries.HitTestProvider.VerticalSliceHitTest(new Point(coordinates.X + hOffset, coordinates.Y + yOffset), false);
                        viewModel.AnnotationModel.Tag = closestPointInfo.DataSeriesIndex;
                        closestPoint.X = closestPointInfo.HitTestPoint.X - coordinates.X;
                        closestPoint.Y = closestPointInfo.HitTestPoint.Y - coordinates.Y;
                    }
                }
                catch (Exception ex)
                {
                    // Failures such as an empty test record list are only logged at debug level,
                    // and the unsnapped offset is returned.
                    Logger.Debug(ex, "Error occured while finding the closest data-point");
                }
            }

            return closestPoint;
        }

        protected override void MoveAnnotationTo(AnnotationCoordinates coordinates, double horizOffset, double vertOffset)
        {
            //We will snap to the approximate closest voritzontal pixel
            var newCoordinates = GetClosestPointOffset(new Point(coordinates.X1Coord, coordinates.Y1Coord), horizOffset, vertOffset);

            base.MoveAnnotationTo(coordinates, newCoordinates.X, newCoordinates.Y);
        }

        protected override void OnAnnotationLoaded(object sender, RoutedEventArgs e)
        {
            //We will snap to the approximate closest voritzontal pixel
            var initialPosition = new Point(XAxis.GetCoordinate(X1), YAxis.GetCoordinate(Y1));
            // With zero offsets the lookup snaps from the annotation's current pixel position, so
            // it sits on a data point before the base load handling runs.
            var newCoordinates = GetClosestPointOffset(initialPosition, 0, 0);
            MoveAnnotation(newCoordinates.X, newCoordinates.Y);

            base.OnAnnotationLoaded(sender, e);

        }
    }
}
