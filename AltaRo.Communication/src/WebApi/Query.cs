/*
 * Parameterless request whose typed response lists the known devices.
 */
using ServiceStack;

namespace AltaRo.Communication.WebApi
{
    public class Query : IReturn<QueryResponse>
    {
        public Query() { }
    }

    public class QueryResponse
    {
        public DeviceInfo[] Devices { get; set; }
    }
}
