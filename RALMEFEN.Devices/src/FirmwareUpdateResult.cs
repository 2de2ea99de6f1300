/*
 * Outcome of a firmware update: a success flag and an error text.
 */
namespace RALMEFEN.Devices
{
    public class FirmwareUpdateResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }
}
