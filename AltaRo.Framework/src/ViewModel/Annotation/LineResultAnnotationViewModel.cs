/*
 * Keeps a line-shaped result annotation in step with its plotted line view models: thickness and
 * background color become stroke settings, foreground colors the line labels, and an axis unit
 * change converts that axis's endpoints into the new unit before the label text is rebuilt.
 */
using AltaRo.Common;

namespace AltaRo.Framework.ViewModel.Annotation;

public class LineResultAnnotationViewModel : ResultAnnotationViewModel, ILineAnnotationModel
{
    public double Thickness
    {
        // The model must be a LineAnnotationModelBase, or this cast throws.
        get => ((LineAnnotationModelBase)Annotation).Thickness;
        set
        {
            BaseAnnotationViewModels.ForEach(p =>
            {
                // Only line view models get the thickness; other base annotations are skipped.
                if (p is LineAnnotationBaseViewModel line)
                    line.StrokeThickness = value;
            });

            ((LineAnnotationModelBase)Annotation).Thickness = value;
        }
    }

    public LineResultAnnotationViewModel(IAnnotationModel annotation):base(annotation)
    {
    }

    public LineResultAnnotationViewModel(TestRecord[] records, EAnnotation annotationType, string name, string text, double x1, double y1,
        double x2, double y2, bool canEdit = false, bool userDefined = false) : base(records, annotationType, name, text, x1, y1, x2, y2,
        canEdit, userDefined)
    {
    }

    public override void CopyFrom(IAnnotationModel obj)
    {
        // Thickness is copied before the shared properties, and obj must also implement
        // ILineAnnotationModel or the cast throws first.
        Thickness = ((ILineAnnotationModel)obj).Thickness;
        base.CopyFrom(obj);
    }

    protected override void OnUnitChanged(EAxis eAxis, Unit? oldUnit, Unit? newUnit)
    {
        try
        {
            // With no previous unit, nothing is converted and the text is not refreshed.
            if (oldUnit != null)
            {
                // Incompatible units leave the coordinates as they are, but the text is still
                // rebuilt.
                if (oldUnit.IsCompatibleTo(newUnit))
                {
                    if (eAxis == EAxis.PrimaryX)
                    {
                        // Each assignment goes through the X1/X2 setters, so every plotted base
                        // annotation moves too.
                        X1 = new Amount(X1, oldUnit).ConvertedTo(newUnit).Value;
                        X2 = new Amount(X2, oldUnit).ConvertedTo(newUnit).Value;
                    }
                    else
                    {
                        Y1 = new Amount(Y1, oldUnit).ConvertedTo(newUnit).Value;
                        Y2 = new Amount(Y2, oldUnit).ConvertedTo(newUnit).Value;
                    }
                }

                OnUpdateAnnotationBaseText(Annotation.Text);
            }
        }
        catch (Exception e)
        {
            // Conversion errors are only logged, so a failure after X1 is set leaves X1 converted
            // and X2 not.
            Logger.Error("Error on Line Annotation Unit Change: " + e.Message, e);
        }
    }

    protected override void OnBackgroundChanged(Color value)
    {
        BaseAnnotationViewModels.ForEach(p =>
        {
            // The background color becomes the line stroke.
            if (p is LineAnnotationBaseViewModel line)
                line.Stroke = value;
        });
        
    }

    protected override void OnForegroundChanged(Color value)
    {
        BaseAnnotationViewModels.ForEach(p =>
        {
            if (p is LineAnnotationWithLabelsBaseViewModel annotation)
                annotation.AnnotationLabels?.ForEach(q => q.Foreground = new SolidColorBrush(value));
        });
    }
}
