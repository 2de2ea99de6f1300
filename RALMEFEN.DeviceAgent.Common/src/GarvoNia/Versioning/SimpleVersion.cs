namespace GarvoNia.Versioning
{
    /// <summary>
    /// Version of a product or of its firmware, as the update and device agent messages carry it.
    /// </summary>
    public class SimpleVersion
    {
    }
}
