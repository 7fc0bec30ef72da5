using System;
using System.Collections.Generic;

namespace Telvevan.Core
{
    /// <summary>
    /// Reads values of an object addressed by dotted key paths, such as "Server.Db.Type".
    /// </summary>
    public interface IDynamicObject
    {
        string GetStringValue(string keyPath);
        T GetEnumValue<T>(string keyPath) where T : struct;
    }

    /// <summary>
    /// Settings tree addressed by dotted key paths.
    /// </summary>
    public interface IConfiguration : IDynamicObject
    {
        /// <summary>
        /// The whole tree.
        /// </summary>
        object Value { get; }

        /// <summary>
        /// True once a value was set and not yet saved.
        /// </summary>
        bool IsDirty { get; set; }

        event EventHandler<ConfigurationChangedEventArgs> Changed;

        T GetValue<T>(string keyPath);
        void SetValue<T>(string keyPath, T value);

        /// <summary>
        /// Sets every key path of the dictionary to its value.
        /// </summary>
        void Set(IDictionary<string, object> values);

        void Save();

        /// <summary>
        /// A copy to edit; <see cref="ApplyChanges"/> takes its values back.
        /// </summary>
        IConfiguration Clone();

        void ApplyChanges(IConfiguration changed);
    }

    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs(IEnumerable<string> added, IEnumerable<string> changed)
        {
            Added = added;
            Changed = changed;
        }

        /// <summary>
        /// Key paths that had no value before.
        /// </summary>
        public IEnumerable<string> Added { get; }

        /// <summary>
        /// Key paths whose value changed.
        /// </summary>
        public IEnumerable<string> Changed { get; }
    }
}
