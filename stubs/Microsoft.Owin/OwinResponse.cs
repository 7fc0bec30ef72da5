// Stand-in for Microsoft.Owin.IOwinResponse / OwinResponse (Katana, not served): the response fields of an OWIN
// environment ("owin.Response*" keys), its cookies and body writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public interface IOwinResponse
    {
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
        ResponseCookieCollection Cookies { get; }
        Task WriteAsync(string text);
        Task WriteAsync(byte[] data);
    }

    public class OwinResponse : IOwinResponse
    {
        private readonly IDictionary<string, object> _env;

        /// <summary>
        /// A null environment fails here on the first dictionary call rather than with Katana's
        /// ArgumentNullException. Unlike Katana, a missing "owin.ResponseHeaders" entry is filled
        /// with a new HeaderDictionary, so Headers starts out non-null.
        /// </summary>
        public OwinResponse(IDictionary<string, object> environment)
        {
            _env = environment;
            if (!_env.ContainsKey("owin.ResponseHeaders"))
                _env["owin.ResponseHeaders"] = new HeaderDictionary();
        }

        public int StatusCode
        {
            get { return EnvironmentValue.Get<int?>(_env, "owin.ResponseStatusCode") ?? 200; }
            set { _env["owin.ResponseStatusCode"] = value; }
        }

        public string ReasonPhrase
        {
            get { return EnvironmentValue.Get<string>(_env, "owin.ResponseReasonPhrase"); }
            set { _env["owin.ResponseReasonPhrase"] = value; }
        }

        public IHeaderDictionary Headers { get { return EnvironmentValue.Get<IHeaderDictionary>(_env, "owin.ResponseHeaders"); } }

        public Stream Body
        {
            get { return EnvironmentValue.Get<Stream>(_env, "owin.ResponseBody"); }
            set { _env["owin.ResponseBody"] = value; }
        }

        public string ContentType
        {
            get { return Headers.Get("Content-Type"); }
            set { Headers.Set("Content-Type", value); }
        }

        public long? ContentLength
        {
            get
            {
                long length;
                return long.TryParse(Headers.Get("Content-Length"), out length) ? length : (long?)null;
            }
            set
            {
                if (value.HasValue)
                    Headers.Set("Content-Length", value.Value.ToString(CultureInfo.InvariantCulture));
                else
                    Headers.Remove("Content-Length");
            }
        }

        public ResponseCookieCollection Cookies { get { return new ResponseCookieCollection(Headers); } }

        public Task WriteAsync(string text)
        {
            return WriteAsync(Encoding.UTF8.GetBytes(text));
        }

        public Task WriteAsync(byte[] data)
        {
            return Body.WriteAsync(data, 0, data.Length);
        }
    }

    public class CookieOptions
    {
        public CookieOptions()
        {
            Path = "/";
        }

        public string Path { get; set; }
        public DateTime? Expires { get; set; }
    }

    /// <summary>Cookies to set on the client: each Append adds one Set-Cookie header.</summary>
    public class ResponseCookieCollection
    {
        private readonly IHeaderDictionary _headers;

        public ResponseCookieCollection(IHeaderDictionary headers)
        {
            _headers = headers;
        }

        public void Append(string key, string value, CookieOptions options)
        {
            var cookie = new StringBuilder(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? ""));
            if (!string.IsNullOrEmpty(options.Path))
                cookie.Append("; path=").Append(options.Path);
            // The "r" pattern separates day, month and year with spaces, where Katana joins them
            // with dashes. Katana also writes domain, secure and HttpOnly attributes, which
            // CookieOptions lacks here.
            if (options.Expires.HasValue)
                cookie.Append("; expires=").Append(options.Expires.Value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
            _headers.Append("Set-Cookie", cookie.ToString());
        }
    }
}
