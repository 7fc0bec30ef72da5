// Stand-in for the computer's WiFi adapter library (ManagedWifi): no adapter is scanned; the
// networks in range are the ones named by the setting MANAGEDWIFI_NETWORKS (an environment
// variable, names separated by ';').
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagedWifi
{
    public class WifiAdapter
    {
        public const string NETWORKS_SETTING = "MANAGEDWIFI_NETWORKS";

        /// <summary>
        /// Names of the networks in range.
        /// </summary>
        public List<string> ScanNetworks()
        {
            string setting = Environment.GetEnvironmentVariable(NETWORKS_SETTING) ?? "";
            return setting.Split(';').Select(name => name.Trim()).Where(name => name.Length > 0).ToList();
        }

        /// <summary>
        /// Joins a network; false when it is not in range.
        /// </summary>
        public bool Connect(string ssid)
        {
            return ScanNetworks().Contains(ssid);
        }
    }
}
