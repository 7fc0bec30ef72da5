using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telvevan.Core;

namespace Telvevan.FibroViewLite.Client
{
    /// <summary>
    /// Base of the proxies that call the service's routes; the service's address is the setting
    /// "Server.EndPoint": host:port on the service, http://host:port/ on the desktop.
    /// </summary>
    public abstract class ServiceProxy
    {
        private readonly IWebClient _webClient;
        private readonly IConfiguration _config;

        protected ServiceProxy(IWebClient webClient, IConfiguration config)
        {
            _webClient = webClient;
            _config = config;
        }

        protected string Url(string path) => $"{Endpoint(_config)}/{path}";

        /// <summary>
        /// The service's address as http://host:port, without a closing '/'.
        /// </summary>
        public static string Endpoint(IConfiguration config)
        {
            var endpoint = config.GetStringValue("Server.EndPoint")?.TrimEnd('/');
            return endpoint != null && endpoint.Contains("://") ? endpoint : "http://" + endpoint;
        }

        protected async Task<T> Get<T>(string path) => Value(await _webClient.Get<T>(Url(path)));

        protected async Task<T> Delete<T>(string path) => Value(await _webClient.Delete<T>(Url(path)));

        protected async Task<T> Post<T>(string path, object body) =>
            Value(await _webClient.Post<T>(Url(path), body as HttpContent ?? Json(body)));

        /// <summary>
        /// The body as JSON content.
        /// </summary>
        protected internal static HttpContent Json(object body) =>
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        private static T Value<T>(ApiResponse<T> response)
        {
            if (response.HasError)
                throw new HttpRequestException(response.Error);
            return response.Value;
        }
    }
}
