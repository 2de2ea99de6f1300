namespace RALMEFEN.Jallatix.Devices.Enums
{
    /// <summary>
    /// Why a running test could not go on: the gauge stopped answering, or answered with an error.
    /// </summary>
    public enum EResponseError
    {
        NoResponse,
        CommandRefused
    }
}
