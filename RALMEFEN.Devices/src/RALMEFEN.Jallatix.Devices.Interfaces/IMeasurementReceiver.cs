namespace RALMEFEN.Jallatix.Devices.Interfaces
{
    /// <summary>
    /// Marks a receiver of the measurements a gauge delivers.
    /// </summary>
    public interface IMeasurementReceiver<in T>
    {
    }
}
