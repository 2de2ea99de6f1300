/*
 * Returns device descriptions together with the shared response fields. The params constructor
 * takes one or several DeviceInfo objects directly, while the empty one leaves Devices null.
 */
namespace RALMEFEN.DeviceAgent.Common
{
    public class DeviceStatusResponse : IResponse
    {
        public DeviceInfo[] Devices { get; set; }
        public string UserId { get; set; }
        public long ChangedOn { get; set; }
        public bool IsSuccess { get; set; }
        public string Error { get; set; }

        public DeviceStatusResponse()
        {
            
        }

        public DeviceStatusResponse(params DeviceInfo[] deviceInfo)
        {
            Devices = deviceInfo;
        }
    }
}
