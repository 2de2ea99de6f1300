// Stand-in for DevExpress.Mvvm.UI.FolderBrowserDialogService (DevExpress MVVM framework): the
// Windows Forms folder browser, opened at the folder chosen last; ResultPath is the chosen folder.
using System.Windows.Forms;

namespace DevExpress.Mvvm.UI
{
    public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
    {
        public string ResultPath { get; private set; }

        public bool ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = ResultPath ?? string.Empty })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return false;
                ResultPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
