using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Telvevan.Core.Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The bytes of the assembly's embedded resource whose name ends with the given name; null when it has none.
        /// </summary>
        public static byte[] GetEmbededResourceAsBytes(string name, Assembly assembly)
        {
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
                return null;
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
