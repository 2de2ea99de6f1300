using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using RALMEFEN.Communication;
using Xunit;

namespace RALMEFEN.Communication.Tests
{
    public class TcpIpCommunicationTests
    {
        private static TcpListener StartListener()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        [Fact]
        public async Task A_line_written_is_answered_and_read_back()
        {
            var listener = StartListener();
            var peer = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var stream = client.GetStream())
                {
                    var line = new StreamReader(stream).ReadLine();
                    var writer = new StreamWriter(stream) { NewLine = "\r\n" };
                    writer.WriteLine("ECHO " + line);
                    writer.Flush();
                }
            });

            var communication = new TcpIpCommunication(new TcpIpConnection("127.0.0.1", PortOf(listener)));
            await communication.OpenAsync();
            Assert.True(communication.IsOpen);
            communication.Write("?ID" + communication.NewLine);

            Assert.Equal("ECHO ?ID", communication.ReadLine());
            await peer;
            communication.Close();
            listener.Stop();
        }
    }
}
