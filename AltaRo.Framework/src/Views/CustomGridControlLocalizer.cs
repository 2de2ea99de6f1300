/*
 * Replaces one DevExpress grid string, the click-for-latest-setup message, with the language
 * manager's text, and leaves every other string to the default localizer.
 */
using DevExpress.Xpf.Grid;
using AltaRo.Common;

namespace AltaRo.Framework.Views
{
    public class CustomGridControlLocalizer : GridControlResXLocalizer
    {
        public override string GetLocalizedString(GridControlStringId id)
        {
            if (id == GridControlStringId.ClickForLatestSetupMessage)
                return LanguageManagerBase.GetLocalizedString("LOCTest_ClickForLatestSetupMessage");

            return base.GetLocalizedString(id);
        }
    }

}
