/*
 * Connects a calculated test-result annotation model to the chart view models that draw it: a text
 * label, a labelled line, or a single horizontal or vertical line. Every constructor ends in
 * Initialize, which calls InitAnnotation to build or reuse the model and its views. InitAnnotation
 * then applies text, coordinates, edit state and drag handling to all of them, and only after that
 * stores the test records. When an editable view is dropped, AnnotationDragEnded refreshes the
 * text and calls Dragged. For annotations that are not user-defined, Dragged uses the model's
 * integer Tag to select a reading in the first test record. Unit and decimals changes convert a
 * coordinate or reformat labels, then refresh the displayed text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using TypedUnits;
using ChartSeries = SciChart.Charting.Model.ChartSeries;

namespace AltaRo.Framework.ViewModel.Annotation
{
    public class ResultAnnotationViewModel : DataPointAnnotationViewModel
    {
        /// <summary>
        /// Text labels include the Y value in their text, so a new Y1 on a label model triggers a
        /// refresh of the displayed text.
        /// </summary>
        public override double Y1
        {
            get => base.Y1;
            set
            {
                base.Y1 = value;
                if (Annotation is LabelAnnotationModel)
                {
                    OnUpdateAnnotationBaseText(Annotation.Text);
                }
            }
        }

        /// <summary>
        /// The annotation type is read by casting the model to AnnotationModel, and the coordinates
        /// are read back from Annotation, so the model supplied here sets the initial position.
        /// </summary>
        public ResultAnnotationViewModel(IAnnotationModel annotation)
            : base(annotation)
        {
            Initialize(
                annotation.TestRecords,
                ((AnnotationModel)annotation).Type,
                Annotation.Name,
                Annotation.Text,
                Annotation.X1,
                Annotation.Y1,
                Annotation.X2,
                Annotation.Y2,
                Annotation.IsEditable,
                annotation.IsUserDefined);
        }

        /// <summary>
        /// All coordinates start as NaN, and the call passes through the next constructor, which
        /// adds empty text.
        /// </summary>
        public ResultAnnotationViewModel(TestRecord[] records,
            ForceTestResults.EAnnotation annotationType,
            string name)
            : this(
                records,
                annotationType,
                name,
                double.NaN,
                double.NaN,
                double.NaN,
                double.NaN)
        {
        }

        public ResultAnnotationViewModel(TestRecord[] records,
            ForceTestResults.EAnnotation annotationType,
            string name,
            double x1,
            double y1,
            double x2,
            double y2)
            : this(records,
                annotationType,
                name,
                string.Empty,
                x1,
                y1,
                x2,
                y2)
        {
        }

        /// <summary>
        /// For a point-like annotation, the second point is set equal to the first, so X2 = X1 and
        /// Y2 = Y1.
        /// </summary>
        public ResultAnnotationViewModel(
            TestRecord[] records,
            ForceTestResults.EAnnotation annotationType,
            string name = null,
            string text = null,
            double x1 = double.NaN,
            double y1 = double.NaN,
            bool canEdit = false,
            bool userDefined = false)
            : this(records, annotationType, name, text, x1, y1, x1, y1, canEdit, userDefined)
        {
        }

        public ResultAnnotationViewModel(
            TestRecord[] records,
            ForceTestResults.EAnnotation annotationType,
            string name,
            string text,
            double x1,
            double y1,
            double x2,
            double y2,
            bool canEdit = false,
            bool userDefined = false)
            : base(name, userDefined)
        {
            Initialize(
                records,
                annotationType,
                name,
                text,
                x1,
                y1,
                x2,
                y2,
                canEdit,
                userDefined);
        }

        /// <summary>
        /// InitAnnotation runs before TestRecords is assigned, so nothing inside it can see the new
        /// records.
        /// </summary>
        protected void Initialize(
            TestRecord[] records,
            ForceTestResults.EAnnotation annotationType,
            string name,
            string text,
            double x1,
            double y1,
            double x2,
            double y2,
            bool canEdit,
            bool userDefined)
        {
            InitAnnotation(annotationType, name, text, x1, y1, x2, y2, canEdit, userDefined);
            TestRecords = records;
        }

        private void InitAnnotation(ForceTestResults.EAnnotation annotationType,
            string name,
            string text,
            double x1,
            double y1,
            double x2,
            double y2,
            bool canEdit,
            bool userDefined)
        {
            // Every case that builds something jumps to Marker, which applies text, coordinates,
            // edit state and drag handling in one place.
            switch (annotationType)
            {
                case ForceTestResults.EAnnotation.Line:
                    CreateLineAnnotation();
                    // Line builds a labelled line and skips the single-line cases.
                    goto case ForceTestResults.EAnnotation.Marker;
                case ForceTestResults.EAnnotation.HLine:
                    // An existing model is reused through an "as" cast; otherwise a new horizontal
                    // line model is created under _name and marked with the user-defined flag.
                    LineAnnotationModelBase annotation;
                    if (Annotation != null)
                    {
                        annotation = Annotation as LineAnnotationModelBase;
                    }
                    else
                    {
                        annotation = new HorizontalLineAnnotationModel(_name);
                        annotation.IsUserDefined = userDefined;
                    }

                    CreateLineAnnotation(annotation,
                        new ChartSeries.HorizontalLineAnnotationViewModel
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            LabelPlacement = LabelPlacement.TopLeft
                        });
                    goto case ForceTestResults.EAnnotation.Marker;
                case ForceTestResults.EAnnotation.VLine:
                    // This mirrors the HLine case, but builds a vertical line view whose labels
                    // sit at the bottom and are oriented vertically.
                    LineAnnotationModelBase annotation2;
                    if (Annotation != null)
                    {
                        annotation2 = Annotation as LineAnnotationModelBase;
                    }
                    else
                    {
                        annotation2 = new VerticalLineAnnotationModel(_name);
                        annotation2.IsUserDefined = userDefined;
                    }

                    CreateLineAnnotation(annotation2,
                        new ChartSeries.VerticalLineAnnotationViewModel
                        {
                            VerticalAlignment = VerticalAlignment.Stretch,
                            LabelPlacement = LabelPlacement.Bottom,
                            LabelsOrientation = Orientation.Vertical
                        });
                    goto case ForceTestResults.EAnnotation.Marker;
                case ForceTestResults.EAnnotation.VerticalRangeLine:
                    // A vertical range is always rejected.
                    throw new NotSupportedException("Calculated result cannot support Range annotation");
                case ForceTestResults.EAnnotation.Text:
                    // Label annotations show text and the Y value, so only y1 is passed in.
                    CreateTextAnnotation(text, y1, userDefined);
                    goto case ForceTestResults.EAnnotation.Marker;
                case ForceTestResults.EAnnotation.Marker:
                case ForceTestResults.EAnnotation.None:
                    // Annotation must not be null at this point; Marker and None build nothing,
                    // so a fresh instance of those types needs its model set already.
                    Annotation.Text = text;
                    Annotation.IsEditable = canEdit;
                    Annotation.X1 = x1;
                    Annotation.Y1 = y1;
                    Annotation.X2 = x2;
                    Annotation.Y2 = y2;
                    ((AnnotationModel)Annotation).IsUserDefined = userDefined;

                    // This runs for each view built above; for Marker and None, it covers any
                    // views that already exist. Each view gets the same edit flag and coordinates,
                    // and editable views are limited to horizontal dragging.
                    _baseAnnotations.ForEach(p =>
                    {
                        p.IsEditable = canEdit;
                        p.X1 = x1;
                        p.X2 = x2;
                        p.Y1 = y1;
                        p.Y2 = y2;
                        p.DragDirections = canEdit ? XyDirection.XDirection : XyDirection.XYDirection;
                        if (p is ChartSeries.LineAnnotationWithLabelsBaseViewModel lineLabel)
                        {
                            // Labels are WPF objects, so they are added on the UI thread: first an
                            // empty transparent label at the line's placement, then a label
                            // carrying the text, tagged true.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                lineLabel.AnnotationLabels.Add(new AnnotationLabel
                                {
                                    Foreground = new SolidColorBrush(Foreground),
                                    Background = Brushes.Transparent,
                                    BorderThickness = new Thickness(0.0),
                                    LabelPlacement = lineLabel.LabelPlacement
                                });

                                    lineLabel.AnnotationLabels.Add(new AnnotationLabel
                                    {
                                        Foreground = new SolidColorBrush(Foreground),
                                        Text = text,
                                        LabelPlacement = LabelPlacement.Auto,
                                        Tag = true
                                    });
                            });
                        }

                        // Only editable views report drag ends, so only they can move the
                        // annotation or change the selected reading.
                        if (canEdit)
                        {
                            p.DragEnded += AnnotationDragEnded;
                        }
                    });

                    //Update selection
                    RegisterSelection();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Colours are chosen only when a new model is created: white text on gray for user-defined
        /// labels, and on orange-red otherwise.
        /// </summary>
        private void CreateTextAnnotation(string text, double y1, bool userDefined)
        {
            if (Annotation == null)
            {
                Annotation = new LabelAnnotationModel(_name, text)
                {
                    IsUserDefined = userDefined,
                    Foreground = Colors.White
                };
                Background = userDefined ? Colors.Gray : Colors.OrangeRed;
            }

            // Rounding uses the Y axis decimals, or 2 when no Y quantity info is set. Example:
            // text "Fmax" and y1 = 12.3456 with 2 decimals give "Fmax : 12.35" followed by the Y
            // base unit. Without quantity info, the unit part is empty.
            var precision = YQuantityInfo?.NoOfDecimals ?? 2;
            
            _baseAnnotations.AddRange(new[]
            {
                new TextResultAnnotationViewModel
                {
                    DisplayText = text,
                    HorizontalAnchorPoint = HorizontalAnchorPoint.Left,
                    VerticalAnchorPoint = VerticalAnchorPoint.Bottom,
                    Text = $"{text} : {Math.Round(y1, precision)} {YQuantityInfo?.BaseUnit}",
                    Foreground = new SolidColorBrush(Annotation.Foreground),
                    Background = new SolidColorBrush(Annotation.Background),
                    CornerRadius = new CornerRadius(2),
                    AnnotationModel = Annotation
                }
            });
        }

        /// <summary>
        /// Gives the view the model's styling, adds it to _baseAnnotations, and makes the model the
        /// current Annotation.
        /// </summary>
        private void CreateLineAnnotation(LineAnnotationModelBase lineAnnotation,
            ChartSeries.LineAnnotationWithLabelsBaseViewModel lineAnnotationViewModel)
        {
            // A model that is not user-defined has its Background forced to orange-red before it
            // becomes the stroke, so calculated lines always draw in that colour. A user-defined
            // model keeps its own colour.
            lineAnnotationViewModel.Stroke =
                new Color?(lineAnnotation.Background = lineAnnotation.IsUserDefined
                    ? lineAnnotation.Background
                    : Colors.OrangeRed);
            lineAnnotationViewModel.StrokeThickness = lineAnnotation.Thickness;
            lineAnnotationViewModel.Foreground = new SolidColorBrush(lineAnnotation.Foreground);
			lineAnnotationViewModel.FontSize = 12;
            lineAnnotationViewModel.FontWeight = FontWeights.Bold;
            lineAnnotationViewModel.ShowLabel = false;
            lineAnnotationViewModel.IsHidden = !lineAnnotation.IsVisible;

            _baseAnnotations.Add(lineAnnotationViewModel);

            Annotation = lineAnnotation;
        }

        /// <summary>
        /// Creates a LineAnnotationModel of thickness 1 when there is no model. An existing model
        /// must be a LineAnnotationModel, or the cast below throws.
        /// </summary>
        private void CreateLineAnnotation()
        {
            if (Annotation == null)
            {
                Annotation = new LineAnnotationModel(_name)
                {
                    Thickness = 1
                };
            }

            _baseAnnotations.AddRange(new BaseAnnotationViewModel[]
            {
                new LabelLineAnnotationViewModel()
                {
                    StrokeThickness = ((LineAnnotationModel)Annotation).Thickness,
                    Stroke = new Color?(Annotation.Background),
                    Foreground = new SolidColorBrush(Annotation.Foreground),
                    DisplayText = Annotation.Text,
                }
            });
        }

        protected virtual void AnnotationDragEnded(object sender, EventArgs e)
        {
            if (sender is BaseAnnotationViewModel annotation)
            {
                OnUpdateAnnotationBaseText(Annotation.Text);

                Dragged(Convert.ToDouble(annotation.X1), Convert.ToDouble(annotation.Y1),
                    Convert.ToDouble(annotation.X2), Convert.ToDouble(annotation.Y2));
            }
        }

        /// <summary>
        /// Only calculated annotations, those that are not user-defined, drive the reading
        /// selection. The model's Tag, when it is an int, indexes into the first record's Readings.
        /// Example: Tag 3 selects the fourth reading. If that reading is not a
        /// CalculatedGaugeReading, the "as" cast sets the selection to null.
        /// </summary>
        public override void Dragged(double x1, double y1, double x2, double y2)
        {
            base.Dragged(x1, y1, x2, y2);

            if (!IsUserDefined)
            {
                var record = TestRecords?.FirstOrDefault();
                if (record != null && Annotation.Tag is int i)
                {
                    record.Readings.SelectedReading = record.Readings.ElementAt(i) as CalculatedGaugeReading;
                }
            }
        }

        /// <summary>
        /// Only the first view is checked, so _baseAnnotations must not be empty. Text labels and
        /// labelled lines get the new text; other view types are left to the base handling.
        /// </summary>
        protected override void OnUpdateAnnotationBaseText(string text)
        {
            if (_baseAnnotations[0] is TextResultAnnotationViewModel textAnnotation)
            {
                textAnnotation.DisplayText = text;
            }
            else if (_baseAnnotations[0] is LabelLineAnnotationViewModel lineAnnotation)
            {
                lineAnnotation.DisplayText = text;
            }

            base.OnUpdateAnnotationBaseText(text);
        }

        /// <summary>
        /// A null old unit means there is nothing to convert from, so the method does nothing.
        /// Compatible units convert only X1 or Y1, depending on the axis. Example: a Y1 of 1500 in
        /// millinewtons becomes 1.5 when the unit changes to newtons. Incompatible units leave the
        /// coordinate unchanged but still refresh the text.
        /// </summary>
        protected override void OnUnitChanged(EAxis eAxis, Unit oldUnit, Unit newUnit)
        {
            try
            {
                if (oldUnit != null)
                {
                    if (oldUnit.IsCompatibleTo(newUnit))
                    {
                        if (eAxis == EAxis.PrimaryX)
                        {
                            X1 = new Amount(X1, oldUnit).ConvertedTo(newUnit).Value;
                        }
                        else
                        {
                            Y1 = new Amount(Y1, oldUnit).ConvertedTo(newUnit).Value;
                        }
                    }

                    OnUpdateAnnotationBaseText(Annotation.Text);
                }
            }
            catch (Exception e)
            {
                // Conversion errors are logged and swallowed, so the annotation keeps its previous
                // coordinates.
                Logger.Error("Error on Result Annotation Unit Change: " + e.Message, e);
            }
        }

        protected override void OnDecimalsChanged(EAxis eAxis)
        {
            _baseAnnotations.ForEach(p =>
            {
                // Every labelled line gets the changed axis's decimals as a fixed-point format,
                // for example 3 decimals give "F3". If the quantity info is null, the format is
                // plain "F", which uses the culture's default digits.
                if (p is LineAnnotationWithLabelsBaseViewModel lineAnnotation) lineAnnotation.LabelTextFormatting = 
                        eAxis == EAxis.PrimaryX ? 
                            $"F{XQuantityInfo?.NoOfDecimals}" : 
                            $"F{YQuantityInfo?.NoOfDecimals}";
            });

            OnUpdateAnnotationBaseText(Annotation.Text);
        }

        /// <summary>
        /// Only label models react, and each view is cast to TextResultAnnotationViewModel to take
        /// the new background brush. Line strokes are not changed here.
        /// </summary>
        protected override void OnBackgroundChanged(Color value)
        {
            if (Annotation is LabelAnnotationModel)
            {
                _baseAnnotations.ForEach(p => { ((TextResultAnnotationViewModel)p).Background = new SolidColorBrush(value); });
            }
        }
    }
}
