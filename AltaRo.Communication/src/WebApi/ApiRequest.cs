/*
 * Sends a typed request to the service configured under the ServiceUrl app setting, choosing the
 * HTTP verb from EApiRequest, and turns any failure into a default result.
 */
using System;
using System.Configuration;
using NLog;
using ServiceStack;

namespace AltaRo.Communication.WebApi
{
    public class ApiRequest
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public enum EApiRequest { Get, Post, Put, Delete };

        public static TResponse GetHttpResponse<TRequest, TResponse>(TRequest request, EApiRequest requestType)
        {
            try
            {
                // The base URL is read from configuration on every call, and a new client is built
                // each time.
                var client = new JsonServiceClient(ConfigurationManager.AppSettings["ServiceUrl"]);
                TResponse response = default(TResponse);
                switch (requestType)
                {
                    case EApiRequest.Get:
                        response = client.Get<TResponse>(request);
                        break;

                    case EApiRequest.Post:
                        response = client.Post<TResponse>(request);
                        break;

                    case EApiRequest.Put:
                        response = client.Put<TResponse>(request);
                        break;

                    case EApiRequest.Delete:
                        response = client.Delete<TResponse>(request);
                        break;
                }

                return response;
            }
            catch (Exception ex)
            {
                Logger.Debug(ex, $"Error while fetching Device Models from {ConfigurationManager.AppSettings["ForceSetupApiUrl"]}");
            }
            // Any exception is logged only at Debug level and the caller gets default, which is
            // null for reference response types; GaugeDevice treats that as no response.
            return default(TResponse);
        }
    }
}
