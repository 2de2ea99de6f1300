// Stand-in for DevExpress.Xpf.Editors.Settings (DevExpress WPF editors): the edit settings a grid
// column is given; the stand-in grid keeps them and draws no editor.
namespace DevExpress.Xpf.Editors.Settings
{
    public enum EditSettingsHorizontalAlignment
    {
        Default,
        Right
    }

    public abstract class BaseEditSettings
    {
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }
    }

    public class TextEditSettings : BaseEditSettings
    {
    }
}
