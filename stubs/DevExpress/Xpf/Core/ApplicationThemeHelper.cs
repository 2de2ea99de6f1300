// Stand-in for DevExpress.Xpf.Core.ApplicationThemeHelper (DevExpress WPF themes): the stand-in
// controls draw with the plain WPF theme, so the setting is only kept.
namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        public static bool UseLegacyDefaultTheme { get; set; }
    }
}
