// Stand-in for Microsoft.Owin.IOwinRequest / OwinRequest (Katana, not served): the request fields of an OWIN
// environment ("owin.Request*" keys), its query, cookies and form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin
{
    public interface IOwinRequest
    {
        string Method { get; set; }
        string Scheme { get; set; }
        HostString Host { get; }
        PathString PathBase { get; set; }
        PathString Path { get; set; }
        QueryString QueryString { get; set; }
        IReadableStringCollection Query { get; }
        Uri Uri { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
        RequestCookieCollection Cookies { get; }
        CancellationToken CallCancelled { get; }
        Task<IFormCollection> ReadFormAsync();
    }

    public class OwinRequest : IOwinRequest
    {
        private readonly IDictionary<string, object> _env;

        public OwinRequest(IDictionary<string, object> environment)
        {
            _env = environment;
            if (!_env.ContainsKey("owin.RequestHeaders"))
                _env["owin.RequestHeaders"] = new HeaderDictionary();
        }

        public string Method { get { return Get<string>("owin.RequestMethod"); } set { _env["owin.RequestMethod"] = value; } }
        public string Scheme { get { return Get<string>("owin.RequestScheme"); } set { _env["owin.RequestScheme"] = value; } }
        public HostString Host { get { return new HostString(Headers.Get("Host")); } }
        public PathString PathBase { get { return new PathString(Get<string>("owin.RequestPathBase")); } set { _env["owin.RequestPathBase"] = value.Value; } }
        public PathString Path { get { return new PathString(Get<string>("owin.RequestPath")); } set { _env["owin.RequestPath"] = value.Value; } }
        public QueryString QueryString { get { return new QueryString(Get<string>("owin.RequestQueryString")); } set { _env["owin.RequestQueryString"] = value.Value; } }
        public IReadableStringCollection Query { get { return new ReadableStringCollection(FormParser.Parse(QueryString.Value, '&')); } }
        /// <summary>
        /// Needs an IHeaderDictionary stored under this key, so a plain IDictionary&lt;string,
        /// string[]&gt; placed there by a server gives null here, whereas Katana wraps whatever
        /// dictionary it finds in a new HeaderDictionary.
        /// </summary>
        public IHeaderDictionary Headers { get { return Get<IHeaderDictionary>("owin.RequestHeaders"); } }
        public Stream Body { get { return Get<Stream>("owin.RequestBody"); } set { _env["owin.RequestBody"] = value; } }
        public RequestCookieCollection Cookies { get { return new RequestCookieCollection(Headers.Get("Cookie")); } }
        public CancellationToken CallCancelled { get { return Get<CancellationToken>("owin.CallCancelled"); } }

        public Uri Uri
        {
            get { return new Uri(Scheme + "://" + Host.Value + PathBase.ToUriComponent() + Path.ToUriComponent() + QueryString.ToUriComponent()); }
        }

        /// <summary>Reads an application/x-www-form-urlencoded body once; later calls get the same values.</summary>
        public async Task<IFormCollection> ReadFormAsync()
        {
            var form = Get<IFormCollection>("Microsoft.Owin.Form#collection");
            if (form == null)
            {
                string text;
                // Disposing the reader also closes Body, so the body cannot be read again
                // afterwards, whereas Katana reads with leaveOpen and keeps the stream open.
                using (var reader = new StreamReader(Body ?? Stream.Null))
                    text = await reader.ReadToEndAsync();
                form = new FormCollection(FormParser.Parse(text, '&'));
                _env["Microsoft.Owin.Form#collection"] = form;
            }
            return form;
        }

        private T Get<T>(string key)
        {
            return EnvironmentValue.Get<T>(_env, key);
        }
    }

    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        /// <summary>The values of the key joined with commas, or null.</summary>
        string Get(string key);
        IList<string> GetValues(string key);
    }

    public interface IFormCollection : IReadableStringCollection
    {
    }

    public class ReadableStringCollection : IReadableStringCollection
    {
        private readonly IDictionary<string, string[]> _store;

        public ReadableStringCollection(IDictionary<string, string[]> store)
        {
            _store = store;
        }

        public string Get(string key)
        {
            var values = GetValues(key);
            return values == null ? null : string.Join(",", values);
        }

        public IList<string> GetValues(string key)
        {
            string[] values;
            return _store.TryGetValue(key, out values) ? values : null;
        }

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() { return _store.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FormCollection : ReadableStringCollection, IFormCollection
    {
        public FormCollection(IDictionary<string, string[]> store) : base(store)
        {
        }
    }

    /// <summary>Cookies sent by the client, from the Cookie header; the indexer gives null for a missing name.</summary>
    public class RequestCookieCollection
    {
        private readonly IDictionary<string, string> _cookies;

        public RequestCookieCollection(string cookieHeader)
        {
            // FormParser keys names case-insensitively, so cookies whose names differ only in case
            // collapse into the first one, whereas Katana keeps them apart with an ordinal
            // comparer.
            _cookies = FormParser.Parse(cookieHeader, ';', ',').ToDictionary(p => p.Key, p => p.Value[0], StringComparer.Ordinal);
        }

        public string this[string key]
        {
            get
            {
                string value;
                return _cookies.TryGetValue(key, out value) ? value : null;
            }
        }
    }

    internal static class FormParser
    {
        /// <summary>Splits "a=1&amp;b=2" style text into decoded names and values (a name may repeat).</summary>
        public static IDictionary<string, string[]> Parse(string text, params char[] separators)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (text ?? "").Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Trim();
                if (pair.Length == 0)
                    continue;
                var eq = pair.IndexOf('=');
                var name = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                var value = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
                List<string> values;
                if (!result.TryGetValue(name, out values))
                    result[name] = values = new List<string>();
                values.Add(value);
            }
            return result.ToDictionary(p => p.Key, p => p.Value.ToArray(), StringComparer.OrdinalIgnoreCase);
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
