// Stand-in for the device agent, the local web service at the program's ServiceUrl setting that
// knows the TCM stands attached to the machine and lets one application at a time use each, and
// for the update service, which the program asks at the same setting. It listens on 127.0.0.1 and
// answers the requests the program sends, in JSON: Query (GET /json/reply/Query) with the devices
// it was told of (in the agent's own DeviceInfo and DeviceStatusResponse of part 002), Access
// (/json/reply/Access, the request in the body for POST, in the query string for DELETE): POST
// grants a known device that no other application holds, DELETE releases it for the application
// that holds it; and ProductUpdate (GET /json/syncreply/ProductUpdate) with the updates it was
// given of the named product, newest first, only the newest with NewestVersionOnly (part 002's
// ProductUpdateResponse).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarvoNia.Updates.Objects;
using Newtonsoft.Json;
using RALMEFEN.DeviceAgent.Common;

namespace DeviceAgent
{
    public class AgentHost : IDisposable
    {
        private readonly object _sync = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _holders = new Dictionary<string, string>();

        public AgentHost()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}/";

        public List<DeviceInfo> Devices { get; } = new List<DeviceInfo>();

        public List<ProductUpdateDetail> ProductUpdates { get; } = new List<ProductUpdateDetail>();

        /// <summary>
        /// The application that holds the named device, or null.
        /// </summary>
        public string HolderOf(string deviceName)
        {
            lock (_sync)
                return _holders.TryGetValue(deviceName, out var application) ? application : null;
        }

        private void Listen()
        {
            try
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }
            catch (HttpListenerException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            object answer = null;
            switch ($"{request.HttpMethod} {request.Url.AbsolutePath.TrimEnd('/')}")
            {
                case "GET /json/reply/Query":
                    lock (_sync)
                        answer = new DeviceStatusResponse(Devices.ToArray()) { IsSuccess = true };
                    break;
                case "POST /json/reply/Access":
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        answer = Access(JsonConvert.DeserializeObject<AccessRequest>(reader.ReadToEnd()), grant: true);
                    break;
                case "DELETE /json/reply/Access":
                    var device = request.QueryString["Device"];
                    answer = Access(new AccessRequest
                    {
                        Device = device == null ? null : JsonConvert.DeserializeObject<DeviceInfo>(device),
                        Application = request.QueryString["Application"]
                    }, grant: false);
                    break;
                case "GET /json/syncreply/ProductUpdate":
                    bool.TryParse(request.QueryString["NewestVersionOnly"], out var newestOnly);
                    answer = Updates(request.QueryString["Product"], newestOnly);
                    break;
            }

            var response = context.Response;
            response.StatusCode = answer == null ? 404 : 200;
            response.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(answer == null ? "{}" : JsonConvert.SerializeObject(answer));
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private object Access(AccessRequest request, bool grant)
        {
            lock (_sync)
            {
                var device = Devices.FirstOrDefault(p => p.Name == request.Device?.Name);
                var holder = device == null ? null : HolderOf(device.Name);
                var success = device != null && (grant ? holder == null || holder == request.Application : holder == request.Application);
                if (success && grant)
                    _holders[device.Name] = request.Application;
                else if (success)
                    _holders.Remove(device.Name);
                return new { Device = device ?? request.Device, request.Application, IsSuccess = success };
            }
        }

        private ProductUpdateResponse Updates(string product, bool newestOnly)
        {
            lock (_sync)
            {
                var updates = ProductUpdates.Where(p => p.Product == product)
                    .OrderByDescending(p => new Version(p.MajorVersion, p.MinorVersion, p.PatchVersion, p.BuildNumber ?? 0)).ToList();
                return new ProductUpdateResponse
                {
                    ProductUpdate = new ProductUpdate { Product = product, NewestVersionOnly = newestOnly },
                    ProductUpdates = newestOnly ? updates.Take(1).ToList() : updates
                };
            }
        }

        private class AccessRequest
        {
            public DeviceInfo Device { get; set; }
            public string Application { get; set; }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
