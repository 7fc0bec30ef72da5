using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Persistent key/value settings shared by the driver and the UI. Values live in memory and
    /// reach WirelessUSG\USPreferences.json under the application base only when Save is called.
    /// Ints written with PutInt can be read back with GetString.
    /// </summary>
    public class USPreferences
    {
        /// <summary>
        /// Host and port of the probe. When set they replace the probe's fixed address, e.g. to
        /// reach a stand-in probe on this machine.
        /// </summary>
        public const string KEY_PROBE_HOST = "PROBE_HOST";
        public const string KEY_PROBE_PORT = "PROBE_PORT";

        private static USPreferences instance = null;
        private static object mylock = new object();

        private readonly string path;
        private readonly JObject values;

        public static USPreferences GetInstance()
        {
            lock (mylock)
            {
                if (instance == null)
                {
                    instance = new USPreferences(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WirelessUSG", "USPreferences.json"));
                }
                return instance;
            }
        }

        /// <summary>
        /// Reads the file at path; a missing or unreadable file gives empty settings.
        /// </summary>
        internal USPreferences(string path)
        {
            this.path = path;
            try
            {
                values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
            }
            catch (Exception ex)
            {
                USLog.LogInfo("USPreferences: " + ex.Message);
                values = new JObject();
            }
        }

        public int GetInt(string key, int def)
        {
            lock (values)
            {
                JToken token = values[key];
                int value;
                return token != null && int.TryParse(token.ToString(), out value) ? value : def;
            }
        }

        public void PutInt(string key, int value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        public bool GetBoolean(string key, bool def)
        {
            lock (values)
            {
                JToken token = values[key];
                bool value;
                return token != null && bool.TryParse(token.ToString(), out value) ? value : def;
            }
        }

        public void PutBoolean(string key, bool value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        public string GetString(string key, string def)
        {
            lock (values)
            {
                JToken token = values[key];
                return token != null ? token.ToString() : def;
            }
        }

        public void PutString(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        /// <summary>
        /// Writes every value to the file, creating its folder.
        /// </summary>
        public void Save()
        {
            lock (values)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString());
            }
        }
    }
}
