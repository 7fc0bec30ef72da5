using System;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Telvevan.FSConnect.Localization
{
    /// <summary>
    /// A description read from a resource class (one with static ResourceManager and Culture properties, such as
    /// <see cref="Resources"/>) under the given key, in the culture that class is set to.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _key;
        private readonly Type _resourceType;

        public LocalizedDescriptionAttribute(string key, Type resourceType)
        {
            _key = key;
            _resourceType = resourceType;
        }

        public override string Description
        {
            get
            {
                var manager = (ResourceManager)_resourceType.GetProperty("ResourceManager").GetValue(null);
                var culture = (CultureInfo)_resourceType.GetProperty("Culture")?.GetValue(null);
                return manager.GetString(_key, culture) ?? _key;
            }
        }
    }
}
