namespace AltaRo.Framework.ViewModel.Annotation;

/// <summary>
///     Defines view model for <see cref="LabelLineAnnotationForMvvm"></see> instance
/// </summary>
public class LabelLineAnnotationViewModel : LineAnnotationViewModel
{
    private string _displayText;

    public LabelLineAnnotationViewModel()
    {
    }


    /// <summary>
    ///     Gets the display text of the annotation, section name.
    /// </summary>
    public string DisplayText
    {
        get => _displayText;
        set
        {
            _displayText = value;

            // The property name is passed as a literal, so it must be kept in step if the property
            // is renamed.
            OnPropertyChanged("DisplayText");
        }
    }


    /// <summary>
    ///     Gets the view type of annotation
    /// </summary>
    public override Type ViewType => typeof(LabelLineAnnotationForMvvm);
}
