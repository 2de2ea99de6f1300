namespace AltaRo.Framework.Utilities
{
    /// <summary>
    /// The theme manager MainViewModel offers its views; the views read nothing from it.
    /// </summary>
    public class ForceTestXamlForMaterialDesignThemeManager
    {
    }
}
