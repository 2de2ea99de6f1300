/*
 * Keeps a chart range annotation in step with a RangeLimit, which is exposed as Data. The
 * constructor works out the orientation and calls Initialize, which copies Start/End onto the X or
 * Y bounds and subscribes to limit changes and to drags of both edge annotations. Later limit
 * changes are converted to the axis base unit and pushed into the bounds, the visibility or the
 * colour. When an optional ResultValueConfig is given, an axis quantity change can rebuild the
 * annotation in the other orientation, or hide it when no axis carries the range's quantity.
 */
using AltaRo.Common;
using AltaRo.Framework.Enums;
using AltaRo.Framework.Model;
using DevExpress.Mvvm;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ForceTestResults;
using StandardUnits;
using TypedUnits;
using SciChart.Charting.Model.ChartSeries;
namespace AltaRo.Framework.ViewModel.Annotation
{
    public class BindableRangeAnnotationViewModel : RangeAnnotationViewModel, IDataPointAnnotationProxyViewModel<RangeLimit>
    {
        private ResultValueConfig _resultValueConfig;

        #region Constructor
        public BindableRangeAnnotationViewModel(IAnnotationModel annotation)
            : this(annotation, null)
        {

        }

        public BindableRangeAnnotationViewModel(IAnnotationModel annotation, ResultValueConfig resultConfiguration)
            : base(annotation)
        {
            _resultValueConfig = resultConfiguration;
            // Only a HorizontalResultRangeAnnotationModel gives a horizontal range; every other
            // model is treated as vertical.
            ERange rangeType = annotation is HorizontalResultRangeAnnotationModel ? ERange.Horizontal : ERange.Vertical;
            Initialize((Annotation as RangeAnnotationModel).RangeLimit, rangeType);

            if (resultConfiguration != null)
            {
                resultConfiguration.ColumnModified += OnResultColumnModified;
                if (resultConfiguration.RangeCalculable)
                {
                    // Colour is applied only when the config reports the range as calculable;
                    // otherwise the base colours stay.
                    UpdateColor(resultConfiguration.CalculationRange);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs from the constructor and again after an orientation rebuild, so each handler
        /// registration here must hold up when repeated.
        /// </summary>
        private void Initialize(RangeLimit rangeLimit, ERange annotation)
        {
            Data = rangeLimit;
            switch (annotation)
            {
                case ERange.Horizontal:
                    Y1 = rangeLimit.Start.Value;
                    Y2 = rangeLimit.End.Value;
                    break;
                case ERange.Vertical:
                default:
                    X1 = rangeLimit.Start.Value;
                    X2 = rangeLimit.End.Value;
                    break;
            }
            // Only limits that are not user-defined follow later changes of the limit. Removing
            // the handler before adding it keeps a second Initialize on the same limit from adding
            // a duplicate handler.
            if (!IsUserDefined)
            {
                rangeLimit.PropertyChanged -= RangeLimit_PropertyChanged;
                rangeLimit.PropertyChanged += RangeLimit_PropertyChanged;
            }

            // _baseAnnotations holds the two edge annotations; both report drag end so that either
            // edge moving updates the range.
            _baseAnnotations[0].DragEnded += ResultTimeRangeAnnotationViewModel_DragEnded;
            _baseAnnotations[1].DragEnded += ResultTimeRangeAnnotationViewModel_DragEnded;

            IsVisible = rangeLimit.IsEnabled && rangeLimit.ShowOnGraph;

            RegisterSelection();
        }

        private void ResultTimeRangeAnnotationViewModel_DragEnded(object sender, EventArgs e)
        {
            if (sender is BaseAnnotationViewModel)
            {
                // Both edges' X1/Y1 are passed together, so Dragged always gets the full pair of
                // points, whichever edge moved.
                Dragged(Convert.ToDouble(_baseAnnotations[0].X1), Convert.ToDouble(_baseAnnotations[0].Y1),
                        Convert.ToDouble(_baseAnnotations[1].X1), Convert.ToDouble(_baseAnnotations[1].Y1));
            }
        }

        public RangeLimit Data { get; private set; }

        private void RangeLimit_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A vertical range lies along X and a horizontal range along Y, so the limit is
            // measured in that axis's base unit.
            Unit unit = RangeType == ERange.Vertical ? XQuantityInfo.BaseUnit : YQuantityInfo.BaseUnit;

            // Recomputed on every notification, so compatibility follows both the limit's unit and
            // the current axis.
            Data.CanShowOnGraph = Data.IsCompatibleWith(unit);

            if (e.PropertyName == "Start" && Data.CanShowOnGraph)
            {
                // Example: a Start of 2 s on an axis whose base unit is ms becomes X1 = 2000 for a
                // vertical range.
                double start = Data.Start.Amount.ConvertedTo(unit).Value;
                if (RangeType == ERange.Horizontal)
                    Y1 = start;
                else
                    X1 = start;
                return;
            }
            if (e.PropertyName == "End" && Data.CanShowOnGraph)
            {
                double end = Data.End.Amount.ConvertedTo(unit).Value;
                if (RangeType == ERange.Horizontal)
                    Y2 = end;
                else
                    X2 = end;
                return;
            }
            if (e.PropertyName == "IsEnabled" || e.PropertyName == "ShowOnGraph" || e.PropertyName == "CanShowOnGraph")
            {
                // Disabled limits are always hidden; enabled ones show only when compatible with
                // the axis and flagged to show.
                IsVisible = Data.IsEnabled ? Data.CanShowOnGraph && Data.ShowOnGraph : Data.IsEnabled;
                return;
            }
            if (e.PropertyName == "Color")
            {
                // Only result range limits carry a colour for this view model; other limits ignore
                // the notification.
                if (Data is ResultRangeLimit resultRangeLimit)
                {
                    UpdateColor(resultRangeLimit);
                }
                return;
            }
        }

        private void UpdateColor(ResultRangeLimit resultRangeLimit)
        {
            // The colour change is queued on the application dispatcher, so it runs asynchronously
            // on the UI thread whichever thread raised the change.
            Application.Current
           .Dispatcher.BeginInvoke(new Action(() =>
           {
               if (resultRangeLimit != null)
               {
                   Background = resultRangeLimit.Color;
                   Foreground = resultRangeLimit.Color;
               }
           }));
        }

        /// <summary>
        /// Converts a raw axis value given in unit into an Amount expressed in the unit the
        /// existing amount uses.
        /// </summary>
        private Amount GetActualPoint(double value, Amount amount, Unit unit)
        {
            return new Amount(value, unit).ConvertedTo(amount.Unit);
        }
        protected override void OnUnitChanged(EAxis eAxis, Unit oldUnit, Unit newUnit)
        {
            try
            {
                // Only user-defined limits are converted, and only when the changed axis is the
                // one the range lies on: PrimaryX for vertical, PrimaryY for horizontal.
                if (IsUserDefined)
                {
                    ChangeLimitUnit((RangeType == ERange.Vertical && eAxis == EAxis.PrimaryX) ||
                        (RangeType == ERange.Horizontal && eAxis == EAxis.PrimaryY),
                       newUnit);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error on VRangeLine Unit Change: " + ex.Message, ex);
            }
        }

        private void OnResultColumnModified(object sender, ResultPropertyEventArgs e)
        {
            if (sender is ResultValueConfig resultConfigBase)
            {
                // The annotation label follows the result column's given name.
                Text = resultConfigBase.GivenName;
            }
        }

        /// <summary>
        /// Returns the flipped orientation when the calculation quantity is missing from the
        /// range's own axis but present on the other one. Example: a vertical range on a force
        /// quantity with time on X and force on Y yields Horizontal.
        /// </summary>
        private bool RequireTransformation(out ERange? rangeType)
        {
            rangeType = null;
            EQuantity calculationQuantity = _resultValueConfig.CalculationRange.GetQuantityType();
            if (RangeType == ERange.Vertical && XQuantityInfo.QuantityType != calculationQuantity && YQuantityInfo.QuantityType == calculationQuantity)
            {
                rangeType = ERange.Horizontal;
            }
            else if (RangeType == ERange.Horizontal && YQuantityInfo.QuantityType != calculationQuantity && XQuantityInfo.QuantityType == calculationQuantity)
            {
                rangeType = ERange.Vertical;
            }

            return rangeType != null;
        }

        private void ChangeLimitUnit(bool requireChange, Unit unit)
        {
            if (requireChange)
            {
                Data.ChangeTo(unit);
            }
        }

        protected override void OnQuantityInfoChanged(EAxis axis, QuantityInfo oldAxisQuantityInfo, QuantityInfo axisQuantityInfo)
        {

            if (_resultValueConfig != null)
            {
                // Visibility is captured before any rebuild, because Initialize below resets
                // IsVisible.
                bool showAnnotation = IsVisible;
                if (IsAxised(_resultValueConfig.CalculationRange.GetQuantityType(), this))
                {
                    if (RequireTransformation(out ERange? rangeType))
                    {
                        // The new model is not user-defined and takes its text from the config, so
                        // the rebuilt range keeps tracking CalculationRange.
                        Annotation = rangeType == ERange.Horizontal ? (IAnnotationModel)new HorizontalResultRangeAnnotationModel(Annotation.Name, _resultValueConfig.CalculationRange)
                        {
                            IsUserDefined = false,
                            Text = _resultValueConfig.GivenName
                        } : new VerticalResultRangeAnnotationModel(Annotation.Name, _resultValueConfig.CalculationRange)
                        {
                            IsUserDefined = false,
                            Text = _resultValueConfig.GivenName
                        };
                        // The old edges are copied before CreateAnnotation so they can be handed
                        // to OnBaseAnnotationsReplaced together with the new ones.
                        IAnnotationViewModel[] oldBaseAnnotations = _baseAnnotations.ToArray();
                        CreateAnnotation(Annotation.Name, Annotation.Text, rangeType.Value, Annotation.IsEditable);
                        Initialize(_resultValueConfig.CalculationRange, rangeType.Value);
                        OnBaseAnnotationsReplaced(oldBaseAnnotations, _baseAnnotations.ToArray());
                    }
                }
                else
                {
                    // No axis carries the range's quantity, so its edges are hidden whatever
                    // IsVisible says.
                    showAnnotation = false;
                }
                _baseAnnotations.ForEach(p => p.IsHidden = !showAnnotation);
            }
            // The base handler always runs, including when no result config is attached.
            base.OnQuantityInfoChanged(axis, oldAxisQuantityInfo, axisQuantityInfo);
        }

    }
}
