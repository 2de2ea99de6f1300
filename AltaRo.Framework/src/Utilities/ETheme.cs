/*
 * Theme choice: Light, the default zero value, or Dark.
 */
namespace AltaRo.Framework.Utilities
{
    public enum ETheme
    {
        Light,

        Dark
    }
}
