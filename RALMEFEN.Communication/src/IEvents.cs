namespace RALMEFEN.Communication
{
    /// <summary>
    /// Marker shared by the callback interfaces a device raises its events through.
    /// </summary>
    public interface IEvents
    {
    }
}
