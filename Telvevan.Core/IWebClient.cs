using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Telvevan.Core
{
    /// <summary>
    /// Calls a web service and reads its JSON answers.
    /// </summary>
    public interface IWebClient
    {
        /// <summary>
        /// Raised when the service answers 401.
        /// </summary>
        event Action UnauthorizeAccessEvent;

        Task<ApiResponse<T>> Get<T>(string url);
        Task<ApiResponse<T>> Post<T>(string url, HttpContent content = null);
        Task<ApiResponse<T>> Delete<T>(string url);
    }

    /// <summary>
    /// The answer of a call: its value, or the error that took its place.
    /// </summary>
    public class ApiResponse<T>
    {
        public T Value { get; set; }
        public string Error { get; set; }
        public bool HasError => Error != null;
    }
}
