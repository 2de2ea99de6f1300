/*
 * Wraps a request payload of any type T with the user, connection and trace identifiers that
 * travel with it. IRequest exposes only the user and connection.
 */
using ServiceStack;
using Newtonsoft.Json;

namespace RALMEFEN.DeviceAgent.Common
{
    public class DeviceAgentRequest<T>:IRequest
    {
        public T Request { get; set; }
        public string UserId { get; set; }
        public string ConnectionId { get; set; }
        public string TraceId { get; set; }
    }

    public interface IRequest
    {
        public string UserId { get; }
        public string ConnectionId { get; }
    }
}
