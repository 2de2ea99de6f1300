namespace AltaRo.Framework.Enums
{
    /// <summary>
    /// Chooses how results are grouped; None leaves them in their current order.
    /// </summary>
    public enum EResultOrder
    {
        None,
        Name, // Group all results by the names
        Category // Group all results by the result categories
    }
}
