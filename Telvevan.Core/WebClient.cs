using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Telvevan.Core
{
    /// <summary>
    /// <see cref="IWebClient"/> over HttpClient, asking for JSON.
    /// </summary>
    public class WebClient : IWebClient
    {
        private static readonly HttpClient _http = CreateClient();

        public event Action UnauthorizeAccessEvent;

        public Task<ApiResponse<T>> Get<T>(string url) => Send<T>(new HttpRequestMessage(HttpMethod.Get, url));

        public Task<ApiResponse<T>> Post<T>(string url, HttpContent content = null) =>
            Send<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = content });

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
                    if (response.IsSuccessStatusCode)
                        result.Value = JsonConvert.DeserializeObject<T>(body);
                    else
                        result.Error = $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}";
                }
            }
            catch (Exception e)
            {
                result.Error = e.Message;
            }
            return result;
        }

        private static HttpClient CreateClient()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }
    }
}
