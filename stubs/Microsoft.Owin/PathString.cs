// Stand-in for Microsoft.Owin.PathString, QueryString and HostString (Katana, not served): the unescaped request
// path (empty or starting with '/'), the query without its '?', and the Host header.
using System;
using System.Linq;

namespace Microsoft.Owin
{
    public struct PathString
    {
        public static readonly PathString Empty = new PathString(string.Empty);

        public PathString(string value)
        {
            if (!string.IsNullOrEmpty(value) && value[0] != '/')
                throw new ArgumentException("The path in 'value' must start with '/'.", "value");
            Value = value;
        }

        public string Value { get; }

        public bool HasValue { get { return !string.IsNullOrEmpty(Value); } }

        /// <summary>True when this path is <paramref name="other"/> or lies below it; remaining is the rest.</summary>
        public bool StartsWithSegments(PathString other, out PathString remaining)
        {
            string value = Value ?? "", prefix = other.Value ?? "";
            if (value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && (value.Length == prefix.Length || value[prefix.Length] == '/'))
            {
                remaining = new PathString(value.Substring(prefix.Length));
                return true;
            }
            remaining = Empty;
            return false;
        }

        public PathString Add(PathString other)
        {
            return new PathString(Value + other.Value);
        }

        public string ToUriComponent()
        {
            return string.Join("/", (Value ?? "").Split('/').Select(Uri.EscapeDataString));
        }

        public override string ToString() { return ToUriComponent(); }
    }

    public struct QueryString
    {
        public QueryString(string value)
        {
            Value = value;
        }

        /// <summary>The escaped query without the leading '?'.</summary>
        public string Value { get; }

        public bool HasValue { get { return !string.IsNullOrEmpty(Value); } }

        public string ToUriComponent() { return HasValue ? "?" + Value : string.Empty; }
    }

    public struct HostString
    {
        public HostString(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
