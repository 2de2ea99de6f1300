namespace RALMEFEN.Jallatix.Devices.Enums
{
    /// <summary>
    /// Reading filter of the gauge; stored in the database by its number.
    /// </summary>
    public enum EFilter
    {
        None,
        Average
    }
}
