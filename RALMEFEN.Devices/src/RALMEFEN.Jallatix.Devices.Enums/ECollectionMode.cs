namespace RALMEFEN.Jallatix.Devices.Enums
{
    /// <summary>
    /// Snapshot answers single reads only; Collection also sends readings to the event sink at the
    /// data collection interval.
    /// </summary>
    public enum ECollectionMode
    {
        Snapshot,
        Collection
    }
}
