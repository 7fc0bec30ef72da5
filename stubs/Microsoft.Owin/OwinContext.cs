// Stand-in for Microsoft.Owin.IOwinContext / OwinContext (Katana, not served): a request's OWIN environment with
// typed access to its request and response.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        TextWriter TraceOutput { get; set; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext() : this(new Dictionary<string, object>(StringComparer.Ordinal))
        {
        }

        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; }
        public IOwinRequest Request { get; }
        public IOwinResponse Response { get; }

        public TextWriter TraceOutput
        {
            get { return Get<TextWriter>("host.TraceOutput"); }
            set { Set("host.TraceOutput", value); }
        }

        public T Get<T>(string key)
        {
            return EnvironmentValue.Get<T>(Environment, key);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }

    internal static class EnvironmentValue
    {
        public static T Get<T>(IDictionary<string, object> environment, string key)
        {
            object value;
            // A stored value of another type gives default(T) here, while Katana's OwinContext.Get
            // casts it and throws InvalidCastException.
            return environment.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }
    }
}
