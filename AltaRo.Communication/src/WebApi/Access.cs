/*
 * Request and response messages for device access calls; IReturn links Access to AccessResponse
 * for ServiceStack's typed client.
 */
using ServiceStack;

namespace AltaRo.Communication.WebApi
{
    public class Access : IReturn<AccessResponse>
    {
        public DeviceInfo Device { get; set; }

        public string Application { get; set; }
    }

    public class AccessResponse
    {
        public DeviceInfo Device { get; set; }

        public string Application { get; set; }

        /// <summary>
        /// Defaults to false, so a response body without this field reads as a failed grant.
        /// </summary>
        public bool IsSuccess { get; set; } = false;
    }
}
