/*
 * Extension methods that put a test's annotations onto a report XRChart. Each series' Tag is
 * converted to an integer and passed to the view model's GetReportAnnotations to choose which
 * annotations apply. DrawTestAnnotations turns line-type annotations into constant lines on the
 * swift plot diagram's axes and label annotations into pane-anchored text annotations.
 * DrawTestLineAnnotations instead paints line annotations straight onto a Graphics surface.
 * ClearAnnotations empties the annotation repository and both axes' constant lines.
 */
using AltaRo.Framework.Model;
using AltaRo.Framework.ViewModel;
using AltaRo.Framework.ViewModel.Annotation;
using DevExpress.Charts.Native;
using DevExpress.XtraCharts;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using Color = System.Drawing.Color;
using Pen = System.Drawing.Pen;
using System.Linq;

namespace AltaRo.Framework.Views.Report
{
	public static class ReportAnnotationHelper
	{
		public static void UpdateAxisTitle(this XRChart chartControl,TestViewModel testViewModel)
		{
			// Axis titles are set only for a SwiftPlotDiagram; other diagram kinds are left
			// unchanged.
			if(chartControl.Diagram is SwiftPlotDiagram diagram)
			{
				diagram.AxisX.Title.Text = testViewModel.GraphParamsViewModel.PrimaryXAxis.Title.ToString();
				diagram.AxisY.Title.Text = testViewModel.GraphParamsViewModel.PrimaryYAxis.Title.ToString();
			}
		}

		public static void DrawTestAnnotations(this XRChart chartControl,
            TestViewModel testViewModel)
		{
			DrawAnnotations(chartControl, testViewModel);
		}

		public static void ClearAnnotations(this XRChart chartControl)
		{
			chartControl.AnnotationRepository.Clear();
			(chartControl.Diagram as SwiftPlotDiagram)?.AxisX.ConstantLines.Clear();
			(chartControl.Diagram as SwiftPlotDiagram)?.AxisY.ConstantLines.Clear();
		}


		public static void DrawTestLineAnnotations(this XRChart chartControl,Graphics graphics, TestViewModel testViewModel)
		{
			if (testViewModel is not null)
			{
				SwiftPlotDiagram? diagram = chartControl.Diagram as SwiftPlotDiagram;
				// Convert.ToInt32 gives 0 for a null Tag and throws for a tag that isn't numeric.
				var serieses = chartControl.Series.Select(p=>
				{
					return Convert.ToInt32(p.Tag);
				});
				// Only LineAnnotationModel annotations are painted here; other kinds are skipped.
				var annotaions = testViewModel.GetReportAnnotations(serieses.ToArray()).Where(p=>p.Annotation is LineAnnotationModel);			
				foreach (var annotation in annotaions)
				{
					Pen pen = new Pen(Color.FromArgb(annotation.Background.A, annotation.Background.R, annotation.Background.G, annotation.Background.B), Convert.ToSingle(((ILineAnnotationModel)annotation).Thickness));
					// DiagramToPoint maps data coordinates to pixel positions on the diagram, so
					// the line follows the axis scaling.
					var point1 = diagram.DiagramToPoint(annotation.X1, annotation.Y1);
					var point2 = diagram.DiagramToPoint(annotation.X2, annotation.Y2);
					graphics.DrawLine(pen, point1.Point, point2.Point);
				}
			}
		}
		private static void DrawAnnotations(XRChart chartControl, TestViewModel testViewModel)
		{
			if(testViewModel is not null)
			{
				SwiftPlotDiagram? diagram = chartControl.Diagram as SwiftPlotDiagram;
				var serieses = chartControl.Series.Select(p=>
				{
					return Convert.ToInt32(p.Tag);
				});
				var annotaions = testViewModel.GetReportAnnotations(serieses.ToArray());

				for (int i = 0; i < annotaions.Length; i++)
				{
					var annotation = annotaions[i];
					var value = annotation.Annotation;			
					if(value is ILineAnnotationModel lineAnnotation)
                    {
						SwiftPlotDiagramAxis? axisY = null;
						var lstConstantLine=new List<ConstantLine>();
						// A horizontal range gives two lines on the Y axis at Y1 and Y2; any other
						// range type puts them on the X axis at X1 and X2. For example, a
						// horizontal range with Y1=10 and Y2=20 adds lines at 10 and 20 on AxisY.
						if (annotation is RangeAnnotationViewModel vm)
						{
							lstConstantLine.Add(new ConstantLine() { AxisValue = vm.RangeType == RangeAnnotationViewModel.ERange.Horizontal ? annotation.Y1 : annotation.X1 });							
							lstConstantLine.Add(new ConstantLine() { AxisValue = vm.RangeType == RangeAnnotationViewModel.ERange.Horizontal ? annotation.Y2 : annotation.X2 });
							axisY = vm.RangeType == RangeAnnotationViewModel.ERange.Horizontal ? diagram.AxisY : diagram.AxisX;
						}
						else if (annotation.Annotation is HorizontalLineAnnotationModel)
						{
							lstConstantLine.Add(new ConstantLine() { AxisValue = annotation.Y1 });
							axisY = diagram.AxisY;
						}
						else if (annotation.Annotation is VerticalLineAnnotationModel vmLine)
						{
							// The position comes from the model's own X1, not from the annotation
							// view model's X1.
							lstConstantLine.Add(new ConstantLine() { AxisValue = vmLine.X1 });
							axisY = diagram.AxisX;
						}
						// Every line from this annotation shares its text, colour and thickness.
						// Convert.ToInt32 rounds half to even, so a thickness of 2.5 becomes 2.
						lstConstantLine.ForEach(p =>
						{
							p.Title.Text =annotation.Text;
							p.Color = Color.FromArgb(annotation.Background.A, annotation.Background.R, annotation.Background.G, annotation.Background.B);
							p.LineStyle.Thickness = Convert.ToInt32(lineAnnotation.Thickness);
						});
						// axisY stays null for a line annotation of any other kind, so nothing is
						// added for it.
						axisY?.ConstantLines.AddRange(lstConstantLine.ToArray());
					}
					else if(annotation.Annotation is LabelAnnotationModel) 
					{
						var medienLow = chartControl.Annotations.AddTextAnnotation();
						medienLow.Text = annotation.Text;
						// A PaneAnchorPoint pins the label at X1 and Y1 in axis units rather than
						// in pixels.
						medienLow.AnchorPoint = new PaneAnchorPoint();
                        ((PaneAnchorPoint)medienLow.AnchorPoint).AxisXCoordinate.AxisValue =  annotation.X1;
						((PaneAnchorPoint)medienLow.AnchorPoint).AxisYCoordinate.AxisValue = annotation.Y1;
						medienLow.BackColor=Color.FromArgb(annotation.Background.A, annotation.Background.R, annotation.Background.G, annotation.Background.B);
					}
				}
			}
		}
	}
}
