/*
 * Wraps a horizontal or vertical range annotation model as two parallel chart lines that mark the
 * ends of a range, each with its own labels. The constructors record the range type and call
 * CreateAnnotation. It builds the model if none exists yet, fills _baseAnnotations with two line
 * view models, and styles them on the UI thread. The coordinate setters route X1/Y1 to the first
 * line and X2/Y2 to the second, always updating the model too. Thickness, background and
 * foreground changes are pushed from the model onto the line views, so the model and the lines
 * stay in step.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using ChartSeries = SciChart.Charting.Model.ChartSeries;

namespace AltaRo.Framework.ViewModel.Annotation
{
    /// <summary>
    /// Requires a line-based annotation model: Thickness and CopyFrom cast to line types and throw
    /// InvalidCastException for any other model.
    /// </summary>
    public abstract class RangeAnnotationViewModel : DataPointAnnotationViewModel, ILineAnnotationModel
    {
        public ERange RangeType { get; private set; }
        
        /// <summary>
        /// Reads thickness from the model, but writes it to every line view's stroke as well as to
        /// the model, so the chart lines redraw at the new width.
        /// </summary>
        public double Thickness
        {
            get => ((LineAnnotationModelBase)Annotation).Thickness;
            set
            {
                BaseAnnotationViewModels.ForEach(p =>
                {
                    if (p is LineAnnotationBaseViewModel ann)
                    {
                        ann.StrokeThickness = value;
                    }
                });
                ((LineAnnotationModelBase)Annotation).Thickness = value;
            }
        }

        /// <summary>
        /// Each line view keeps its position in its own X1/Y1, so the range's first end is the
        /// first line's X1/Y1 and its second end is the second line's X1/Y1. These setters rely on
        /// CreateAnnotation having filled both entries of _baseAnnotations.
        /// </summary>
        public override double X1
        {
            get => Annotation.X1;

            set
            {
                Annotation.X1 = value;
                _baseAnnotations[0].X1 = value;
            }
        }

        public override double Y1
        {
            get => Annotation.Y1;

            set
            {
                Annotation.Y1 = value;
                _baseAnnotations[0].Y1 = value;
            }
        }

        /// <summary>
        /// Example: setting X2 = 40 moves the model's X2 to 40 and places the second line at X1 =
        /// 40; the second line's X2 is never touched.
        /// </summary>
        public override double X2
        {
            get => Annotation.X2;

            set
            {
                Annotation.X2 = value;
                _baseAnnotations[1].X1 = value;
            }
        }

        public override double Y2
        {
            get => Annotation.Y2;

            set
            {
                Annotation.Y2 = value;
                _baseAnnotations[1].Y1 = value;
            }
        }
        
        /// <summary>
        /// Overridden with an empty body, so a decimals change has no effect on this annotation's
        /// lines or labels.
        /// </summary>
        protected override void OnDecimalsChanged(EAxis eAxis)
        {
        }

        /// <summary>
        /// The range direction comes from the model's type: only
        /// HorizontalResultRangeAnnotationModel gives Horizontal, and any other model is treated as
        /// Vertical.
        /// </summary>
        public RangeAnnotationViewModel(IAnnotationModel annotation)
            : base(annotation)
        {
            CreateAnnotation(
                annotation.Name,
                annotation.Text,
                annotation is HorizontalResultRangeAnnotationModel ? ERange.Horizontal : ERange.Vertical,
                annotation.IsEditable);
        }

        public RangeAnnotationViewModel(string name, string text, ERange rangeType, bool canEdit, bool userDefined = false)
            : base(name, userDefined)
        {
            CreateAnnotation(name, text, rangeType, canEdit);
        }

        /// <summary>
        /// Clears _baseAnnotations first, so calling this again replaces the two line views rather
        /// than adding more. A model is created only when Annotation is still null, which keeps any
        /// model passed to the constructor.
        /// </summary>
        protected void CreateAnnotation(string name, string text, ERange rangeType, bool canEdit)
        {
            RangeType = rangeType;

            _baseAnnotations.Clear();

            if (rangeType == ERange.Horizontal)
            {
                if (Annotation == null)
                {
                    // Foreground and Background get the same fixed colour through the chained
                    // assignment.
                    Annotation = new HorizontalLineAnnotationModel(name)
                    {
                        Text = text,
                        IsEditable = canEdit,
                        Foreground = (Background = Color.FromArgb(0xff, 0xB5, 0xE6, 0x1D))
                    };
                }

                // Horizontal lines stretch across the chart with labels at the top left.
                _baseAnnotations.AddRange(new ChartSeries.HorizontalLineAnnotationViewModel[]
                {new()
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    LabelPlacement = LabelPlacement.TopLeft
                }, new() {HorizontalAlignment = HorizontalAlignment.Stretch, LabelPlacement = LabelPlacement.TopLeft}
                });
            }
            else
            {
                if (Annotation == null)
                {
                        Annotation = new VerticalLineAnnotationModel(name)
                    {
                        Text = text,
                        IsEditable = canEdit,
                        Foreground = (Background = Color.FromArgb(0xff, 0xB5, 0xE6, 0x1D))
                    };
                }

                // Vertical lines stretch over the full height with vertical labels placed at the
                // bottom.
                _baseAnnotations.AddRange(new ChartSeries.VerticalLineAnnotationViewModel[]
                {
                    new()
                    {
                        VerticalAlignment = VerticalAlignment.Stretch,
                        LabelPlacement = LabelPlacement.Bottom,
                        LabelsOrientation = Orientation.Vertical
                    },
                    new()
                    {
                        VerticalAlignment = VerticalAlignment.Stretch,
                        LabelPlacement = LabelPlacement.Bottom,
                        LabelsOrientation = Orientation.Vertical
                    }
                });
            }

            // Dispatcher.Invoke runs the styling synchronously on the UI thread, because the
            // brushes and AnnotationLabel controls created here belong to WPF. Styling happens
            // only when the model is line-based.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Annotation is LineAnnotationModelBase lineAnnotationModelBase)
                {
                    _baseAnnotations.ForEach(p =>
                    {
                        if (p is ChartSeries.LineAnnotationWithLabelsBaseViewModel lineLabel)
                        {
							lineLabel.FontSize = 12;
                            lineLabel.FontWeight = FontWeights.Bold;
                            lineLabel.ShowLabel = false;
                            // The line colour follows the model's Background, and label text uses
                            // the view model's Foreground.
                            lineLabel.Stroke = new Color?(lineAnnotationModelBase.Background);
                            lineLabel.Foreground = new SolidColorBrush(Foreground);
                            lineLabel.StrokeThickness = lineAnnotationModelBase.Thickness;
                            // Horizontal lines may move only along Y and vertical lines only along
                            // X.
                            lineLabel.DragDirections = rangeType == ERange.Horizontal ? XyDirection.YDirection : XyDirection.XDirection;
                            // IsEditable mirrors canEdit, and IsHidden is the inverse of the
                            // model's IsVisible.
                            lineLabel.IsEditable = canEdit;
                            lineLabel.IsHidden = !lineAnnotationModelBase.IsVisible;
                            // The first label has no text, is borderless and transparent, and
                            // follows the line's own placement.
                            lineLabel.AnnotationLabels.Add(new AnnotationLabel
                            {
                                BorderThickness = new Thickness(0.0),
                                Foreground = new SolidColorBrush(Foreground),
                                Background = Brushes.Transparent,
                                LabelPlacement = lineLabel.LabelPlacement,
                            });

                                // The second label carries the annotation text with automatic
                                // placement and is tagged true.
                                lineLabel.AnnotationLabels.Add(new AnnotationLabel
                                {
                                    Foreground = new SolidColorBrush(Foreground),
                                    Text = text,
                                    LabelPlacement = LabelPlacement.Auto,
                                    Tag = true
                                });
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Keeps every line's stroke equal to the new background colour.
        /// </summary>
        protected override void OnBackgroundChanged(Color value)
        {
            BaseAnnotationViewModels.ForEach(p =>
            {
                if (p is LineAnnotationBaseViewModel ann)
                {
                    ann.Stroke = new Color?(value);
                }
            });
        }

        /// <summary>
        /// Recolours every label on each labelled line; a line whose AnnotationLabels is null is
        /// skipped.
        /// </summary>
        protected override void OnForegroundChanged(Color value)
        {
            BaseAnnotationViewModels.ForEach(p =>
            {
                if (p is LineAnnotationWithLabelsBaseViewModel ann)
                {
                    ann.AnnotationLabels?.ForEach(q => q.Foreground = new SolidColorBrush(value));
                }
            });
        }

        /// <summary>
        /// Thickness is copied before the base copy. Through the setter, this also restyles the
        /// lines.
        /// </summary>
        public override void CopyFrom(IAnnotationModel obj)
        {
            Thickness = ((ILineAnnotationModel)obj).Thickness;

            base.CopyFrom(obj);
        }

        /// <summary>
        /// Selects which line view type CreateAnnotation builds and which way the lines may be
        /// dragged.
        /// </summary>
        public enum ERange
        {
            Horizontal,
            Vertical
        }
    }
}
