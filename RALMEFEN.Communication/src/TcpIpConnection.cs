/*
 * Endpoint for a TCP host and port. Connection is built as host:port, so scope and 5025 give
 * scope:5025, and it can later be set independently of HostName and Port.
 */
namespace RALMEFEN.Communication
{
    public class TcpIpConnection : IConnection
    {
        public TcpIpConnection(string hostName, int port)
        {
            HostName = hostName;
            Port = port;
            Connection = $"{hostName}:{port}";
        }

        public string HostName { get; }

        public int Port { get; }

        public string Connection { get; set; }
    }
}
