// Stand-in for Microsoft.Owin.IHeaderDictionary / HeaderDictionary (Katana, not served): HTTP headers by
// case-insensitive name, each with one or more values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Owin
{
    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        /// <summary>The header's values joined with commas, or null.</summary>
        string Get(string key);
        void Set(string key, string value);
        void Append(string key, string value);
    }

    public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public string Get(string key)
        {
            string[] values;
            return TryGetValue(key, out values) ? string.Join(",", values) : null;
        }

        public void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                this[key] = new[] { value };
        }

        public void Append(string key, string value)
        {
            string[] values;
            this[key] = TryGetValue(key, out values) ? values.Concat(new[] { value }).ToArray() : new[] { value };
        }
    }
}
