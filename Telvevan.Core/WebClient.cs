/*
 * Sends GET, POST and DELETE requests through one shared HttpClient that keeps cookies and asks
 * for JSON, and turns each answer into an ApiResponse. A successful body is read as the value;
 * otherwise Error holds the status and body, an error text from the body, or an exception message.
 * Failures come back in Error rather than being thrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telvevan.Core
{
    /// <summary>
    /// <see cref="IWebClient"/> over HttpClient, asking for JSON.
    /// </summary>
    public class WebClient : IWebClient
    {
        /// <summary>
        /// Static, so every WebClient instance shares one cookie container and session.
        /// </summary>
        private static readonly HttpClient _http = CreateClient();

        /// <summary>
        /// Raised on every 401 answer, before the error is set; a throw from a handler is caught in
        /// Send and becomes the error.
        /// </summary>
        public event Action UnauthorizeAccessEvent;

        public Task<ApiResponse<T>> Get<T>(string url) => Send<T>(new HttpRequestMessage(HttpMethod.Get, url));

        public Task<ApiResponse<T>> Post<T>(string url, HttpContent content = null) =>
            Send<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });

        public Task<ApiResponse<T>> Delete<T>(string url) => Send<T>(new HttpRequestMessage(HttpMethod.Delete, url));

        private async Task<ApiResponse<T>> Send<T>(HttpRequestMessage request)
        {
            var result = new ApiResponse<T>();
            try
            {
                using (var response = await _http.SendAsync(request))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                        UnauthorizeAccessEvent?.Invoke();
                    // A 2xx body can still end with Error set: Read returns default(T) when the
                    // body is a JSON object that is not a T.
                    if (response.IsSuccessStatusCode)
                        result.Value = Read<T>(body, result);
                    else
                        result.Error = $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}";
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from Read or JObject.Parse, leaves Value at
                // default(T).
                result.Error = e.Message;
            }
            return result;
        }

        /// <summary>
        /// The service answers some refusals with success and { "error": ... } or { "StatusId": 0, "Message": ... }
        /// in place of the value: their text becomes the error.
        /// </summary>
        private static T Read<T>(string body, ApiResponse<T> result)
        {
            try
            {
                // A body that fails to parse and does not start with '{' (after leading spaces) is
                // rethrown to Send.
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException) when (body.TrimStart().StartsWith("{"))
            {
                var answer = JObject.Parse(body);
                // {"StatusId":0,"Message":"No licence"} gives "No licence"; an object with neither
                // field gives the whole body.
                result.Error = (string)(answer["error"] ?? answer["Message"]) ?? body;
                return default(T);
            }
        }

        /// <summary>
        /// One client for the program: the cookies the service sets (its session) go with every later call.
        /// </summary>
        private static HttpClient CreateClient()
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true });
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }
}
