// Stand-in for the ServiceStack client and interfaces, which no registry serves. Only what the
// program uses: the IReturn<T> marker, RouteAttribute, ResponseStatus and a JsonServiceClient that
// talks JSON over HttpClient with Newtonsoft.Json. GET and DELETE send the request's fields as a
// query string, POST and PUT as a JSON body; a request type without a route goes to
// {base}/json/reply/{TypeName}. A failed call throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace ServiceStack
{
    public interface IReturn<T>
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RouteAttribute : Attribute
    {
        public RouteAttribute(string path) : this(path, null)
        {
        }

        public RouteAttribute(string path, string verbs)
        {
            Path = path;
            Verbs = verbs;
        }

        public string Path { get; set; }
        public string Verbs { get; set; }
    }

    /// <summary>The type of a response's ResponseStatus; the program reads nothing from it.</summary>
    public class ResponseStatus
    {
    }

    public class JsonServiceClient : IDisposable
    {
        private readonly HttpClient _client = new HttpClient();

        public JsonServiceClient(string baseUri)
        {
            BaseUri = (baseUri ?? string.Empty).TrimEnd('/');
        }

        public string BaseUri { get; }

        public TResponse Get<TResponse>(object requestDto) => Send<TResponse>(HttpMethod.Get, requestDto);

        public TResponse Post<TResponse>(object requestDto) => Send<TResponse>(HttpMethod.Post, requestDto);

        public TResponse Put<TResponse>(object requestDto) => Send<TResponse>(HttpMethod.Put, requestDto);

        public TResponse Delete<TResponse>(object requestDto) => Send<TResponse>(HttpMethod.Delete, requestDto);

        private TResponse Send<TResponse>(HttpMethod method, object requestDto)
        {
            var url = GetUrl(requestDto, method);
            var hasBody = method == HttpMethod.Post || method == HttpMethod.Put;
            if (!hasBody)
                url += ToQueryString(requestDto);

            using (var message = new HttpRequestMessage(method, url))
            {
                if (hasBody)
                    message.Content = new StringContent(JsonConvert.SerializeObject(requestDto), Encoding.UTF8, "application/json");

                using (var response = _client.SendAsync(message).GetAwaiter().GetResult())
                {
                    var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"{method} {url} failed with {(int)response.StatusCode} {response.ReasonPhrase}: {body}");

                    return JsonConvert.DeserializeObject<TResponse>(body);
                }
            }
        }

        private string GetUrl(object requestDto, HttpMethod method)
        {
            var routes = requestDto.GetType().GetCustomAttributes<RouteAttribute>(true).ToArray();
            var route = routes.FirstOrDefault(r => r.Verbs == null || r.Verbs.Split(',').Any(v => string.Equals(v.Trim(), method.Method, StringComparison.OrdinalIgnoreCase)));
            // The chosen route's path is appended as written, so placeholders such as {Id} stay in
            // the URL in this stub, unlike ServiceStack, which fills them from the request's
            // properties.
            return route != null ? BaseUri + route.Path : $"{BaseUri}/json/reply/{requestDto.GetType().Name}";
        }

        private static string ToQueryString(object requestDto)
        {
            var pairs = new List<string>();
            foreach (var property in requestDto.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0)
                    continue;
                var value = property.GetValue(requestDto);
                if (value == null)
                    continue;
                var text = value is string || value.GetType().IsPrimitive || value is Enum || value is decimal
                    ? Convert.ToString(value, CultureInfo.InvariantCulture)
                    : JsonConvert.SerializeObject(value);
                pairs.Add($"{Uri.EscapeDataString(property.Name)}={Uri.EscapeDataString(text)}");
            }

            return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}

namespace ServiceStack.Text
{
    // The program imports this namespace (010 IReadingExport.cs) but uses nothing from it.
    internal static class NamespaceHolder
    {
    }
}
