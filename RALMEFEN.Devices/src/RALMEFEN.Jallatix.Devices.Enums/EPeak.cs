namespace RALMEFEN.Jallatix.Devices.Enums
{
    /// <summary>
    /// Peak register of a gauge: the largest compression (negative) or tension (positive) reading.
    /// </summary>
    public enum EPeak
    {
        None,
        Compression,
        Tension
    }
}
