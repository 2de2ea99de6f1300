// Stand-in for DevExpress.Mvvm.UI.FolderBrowserDialogService (DevExpress MVVM framework): the
// Windows Forms folder browser. This project builds with WPF only, so the dialog is made through
// reflection from System.Windows.Forms, which every .NET Framework install has.
using System.Reflection;

namespace DevExpress.Mvvm.UI
{
    public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
    {
        private const string DialogType = "System.Windows.Forms.FolderBrowserDialog, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

        public string ResultPath { get; private set; }

        public bool ShowDialog()
        {
            var type = Type.GetType(DialogType, true);
            using (var dialog = (IDisposable)Activator.CreateInstance(type))
            {
                type.GetProperty("SelectedPath").SetValue(dialog, ResultPath ?? string.Empty);
                var result = type.GetMethod("ShowDialog", Type.EmptyTypes).Invoke(dialog, null);
                if (result.ToString() != "OK")
                    return false;
                ResultPath = (string)type.GetProperty("SelectedPath").GetValue(dialog);
                return true;
            }
        }
    }
}
