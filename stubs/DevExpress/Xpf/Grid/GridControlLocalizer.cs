// Stand-in for DevExpress.Xpf.Grid's localizer (DevExpress WPF grid): the grid's own strings are
// given by their ids' names; an application replaces single strings by overriding
// GetLocalizedString.
using DevExpress.Utils.Localization;

namespace DevExpress.Xpf.Grid
{
    public enum GridControlStringId
    {
        ClickForLatestSetupMessage
    }

    public class GridControlResXLocalizer : XtraLocalizer<GridControlStringId>
    {
        public override string GetLocalizedString(GridControlStringId id) => id.ToString();
    }
}
