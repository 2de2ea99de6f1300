/*
 * Reports whether a firmware update is available, which version it is, and whether the check
 * succeeded.
 */
using GarvoNia.Versioning;

namespace RALMEFEN.DeviceAgent.Common
{
    public class FirmwareUpdateResponse : IResponseStatus
    {
        public SimpleVersion Version { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public bool IsSuccess { get; set; }
        public string Error { get; set; }
    }
}
