/*
 * Holds settings in two JSON trees. _machine holds only the machine file's values plus everything
 * set since; _value is the defaults merged with _machine, which is what reads see. SetValue writes
 * to both trees, so Save stores only the machine's overrides and never the defaults. Clone
 * deep-copies both trees for editing. ApplyChanges then walks the copy's leaves, sets only those
 * that are new or different, and raises Changed once with the affected key paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telvevan.Core
{
    /// <summary>
    /// JSON settings: the values of the machine file stand over the defaults file; <see cref="Save"/>
    /// writes what was set into the machine file, and the defaults file is never written.
    /// </summary>
    public class HybridConfiguration : IConfiguration
    {
        private readonly string _machinePath;
        private readonly string _defaultsPath;
        /// <summary>
        /// The machine overrides alone; Save writes exactly this tree.
        /// </summary>
        private readonly JObject _machine;
        /// <summary>
        /// The merged view that every read goes through.
        /// </summary>
        private readonly JObject _value;

        /// <param name="machinePath">Settings of this machine, read over the defaults and written by Save.</param>
        /// <param name="defaultsPath">Default settings.</param>
        public HybridConfiguration(string machinePath, string defaultsPath)
        {
            // A Windows path such as "C:\dir\config.json" becomes the relative "C:/dir/config.json" elsewhere.
            _machinePath = machinePath.Replace('\\', Path.DirectorySeparatorChar);
            _defaultsPath = defaultsPath;
            _machine = Read(_machinePath);
            _value = Read(defaultsPath);
            // Objects merge key by key and arrays are replaced whole. For example, defaults
            // {"A":[1,2],"B":{"x":1,"y":2}} with machine {"A":[3],"B":{"y":5}} give
            // {"A":[3],"B":{"x":1,"y":5}}.
            _value.Merge(_machine, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }

        /// <summary>
        /// Deep copies keep edits to the clone out of this instance until ApplyChanges. The clone
        /// gets no Changed handlers, and its IsDirty starts as false.
        /// </summary>
        private HybridConfiguration(HybridConfiguration source)
        {
            _machinePath = source._machinePath;
            _defaultsPath = source._defaultsPath;
            _machine = (JObject)source._machine.DeepClone();
            _value = (JObject)source._value.DeepClone();
        }

        public object Value => _value;

        public bool IsDirty { get; set; }

        public event EventHandler<ConfigurationChangedEventArgs> Changed;

        public T GetValue<T>(string keyPath)
        {
            var token = Find(_value, keyPath);
            // A missing path and a JSON null both give default(T).
            if (token == null || token.Type == JTokenType.Null)
                return default(T);
            // For object, a primitive token is unwrapped to its .NET value, while objects and
            // arrays come back as JToken.
            if (typeof(T) == typeof(object))
                return (T)(token is JValue v ? v.Value : token);
            return token.ToObject<T>();
        }

        /// <summary>
        /// A number 8080 gives "8080", and an object gives its JSON text.
        /// </summary>
        public string GetStringValue(string keyPath) => GetValue<object>(keyPath)?.ToString();

        public T GetEnumValue<T>(string keyPath) where T : struct
        {
            var text = GetStringValue(keyPath);
            // Parsing ignores case. A missing or empty value gives default(T); an unknown name
            // throws from Enum.Parse.
            return string.IsNullOrEmpty(text) ? default(T) : (T)Enum.Parse(typeof(T), text, true);
        }

        public void SetValue<T>(string keyPath, T value)
        {
            var token = value as JToken ?? (value == null ? JValue.CreateNull() : JToken.FromObject(value));
            // The clone keeps the two trees from holding one shared token.
            Put(_machine, keyPath, token.DeepClone());
            Put(_value, keyPath, token);
            IsDirty = true;
        }

        public void Set(IDictionary<string, object> values)
        {
            foreach (var pair in values)
                SetValue(pair.Key, pair.Value);
        }

        public void Save()
        {
            // GetFullPath resolves a relative path against the current directory. CreateDirectory
            // makes any missing folders and does nothing when they already exist.
            var folder = Path.GetDirectoryName(Path.GetFullPath(_machinePath));
            Directory.CreateDirectory(folder);
            File.WriteAllText(_machinePath, _machine.ToString(Formatting.Indented));
            IsDirty = false;
        }

        public IConfiguration Clone() => new HybridConfiguration(this);

        public void ApplyChanges(IConfiguration changed)
        {
            var added = new List<string>();
            var updated = new List<string>();
            // changed.Value must be a JObject, or the cast throws. Keys absent from the copy stay
            // as they are here. Defaults the copy still holds compare equal and are skipped, so
            // they do not land in the machine file. Example: current {"S":{"P":80}}, copy
            // {"S":{"P":81,"H":"a"}} gives updated ["S.P"] and added ["S.H"].
            foreach (var leaf in Leaves((JObject)changed.Value))
            {
                var current = Find(_value, leaf.Key);
                // A stored JSON null is a token, so changing it counts as updated, not added.
                if (current == null)
                    added.Add(leaf.Key);
                else if (!JToken.DeepEquals(current, leaf.Value))
                    updated.Add(leaf.Key);
                else
                    continue;
                SetValue(leaf.Key, leaf.Value);
            }
            // Nothing is raised when the copy held no new or different value.
            if (added.Count + updated.Count > 0)
                Changed?.Invoke(this, new ConfigurationChangedEventArgs(added, updated));
        }

        private static JObject Read(string path)
        {
            // A missing file counts as empty settings; a file that is not valid JSON throws from
            // JObject.Parse.
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private static JToken Find(JObject root, string keyPath)
        {
            JToken token = root;
            foreach (var name in keyPath.Split('.'))
            {
                // Every segment must land on an object, so a path that runs through an array or a
                // value yields null.
                token = (token as JObject)?[name];
                if (token == null)
                    return null;
            }
            return token;
        }

        private static void Put(JObject root, string keyPath, JToken value)
        {
            var names = keyPath.Split('.');
            var parent = root;
            foreach (var name in names.Take(names.Length - 1))
            {
                // A missing or non-object step is replaced by a new object, so putting "A.B" while
                // A is 5 turns A into {"B": value}.
                if (!(parent[name] is JObject child))
                    parent[name] = child = new JObject();
                parent = child;
            }
            parent[names.Last()] = value;
        }

        /// <summary>
        /// The values of a tree that are no objects, keyed by their dotted paths.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, JToken>> Leaves(JObject root)
        {
            // An empty nested object yields no leaf, so ApplyChanges neither adds nor compares it.
            foreach (var property in root.Properties())
            {
                if (property.Value is JObject child)
                {
                    foreach (var leaf in Leaves(child))
                        yield return new KeyValuePair<string, JToken>(property.Name + "." + leaf.Key, leaf.Value);
                }
                else
                    yield return new KeyValuePair<string, JToken>(property.Name, property.Value);
            }
        }
    }
}
