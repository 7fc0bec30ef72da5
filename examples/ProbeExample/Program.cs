/*
 * Runs a probe session from the console. Main stores the probe host and port in the preferences.
 * Run registers this object as the USManager observer, starts scanning and waits for an Enhance
 * image. It then raises the gain by 10, sets depth 2 and, when the driver is a USColorExDriver,
 * steps through colour, PW and back to B mode, waiting each time for that kind of image.
 * OnImageCaptured counts images per kind, records the latest kind in lastKind and signals arrived,
 * which WaitFor polls. Run ends by toggling live, printing the counts and stopping the scan.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZalteTro.Enums;
using ZalteTro.ZalteTro;

namespace ProbeExample
{
    /// <summary>
    /// Plays the scanning UI's part: finds the probe through USManager, prints what arrives,
    /// changes gain and depth, switches to colour and PW, and freezes.
    /// Usage: ProbeExample.exe [host] [port]; the probe's network comes from MANAGEDWIFI_NETWORKS.
    /// </summary>
    class Program : IUSManagerObserver
    {
        /// <summary>
        /// Image counts keyed by the kind name derived in OnImageCaptured; Run prints them at the
        /// end.
        /// </summary>
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();
        /// <summary>
        /// Set by every captured image so that WaitFor wakes early instead of sleeping its full 200
        /// ms between checks.
        /// </summary>
        private readonly AutoResetEvent arrived = new AutoResetEvent(false);
        /// <summary>
        /// Empty until the first image arrives, so no WaitFor call can succeed before then.
        /// </summary>
        private string lastKind = "";

        static void Main(string[] args)
        {
            USPreferences preferences = USPreferences.GetInstance();
            preferences.PutString(USPreferences.KEY_PROBE_HOST, args.Length > 0 ? args[0] : "127.0.0.1");
            // A port argument that is not a whole number makes int.Parse throw before anything
            // starts.
            preferences.PutInt(USPreferences.KEY_PROBE_PORT, args.Length > 1 ? int.Parse(args[1]) : 52001);
            new Program().Run();
        }

        private void Run()
        {
            USManager manager = USManager.GetInstance();
            manager.SupportProbes(new[] { "SS-5H", "SS-5C", "SX-1C", "SL-3C", "KL-1" });
            manager.RegisteObserver(this);
            manager.SetsaveDriverParameters((key, value) => Console.WriteLine("  setting {0} = {1}", key, value));
            manager.ScanProbe(true);
            Console.WriteLine("scanning for a probe ...");
            // WaitFor gives up after 10 seconds, so this message covers both "no probe" and "no
            // Enhance image yet".
            if (!WaitFor("Enhance"))
            {
                Console.WriteLine("no probe found");
                return;
            }
            // The cast throws if the current driver is not a USEnhanceDriver.
            USEnhanceDriver driver = (USEnhanceDriver)manager.GetCurrentDriver();
            // Both values are read before SetGain, so the print shows the old and the intended
            // gain.
            Console.WriteLine("gain {0} -> {1}", driver.GetGain(), driver.GetGain() + 10);
            driver.SetGain(driver.GetGain() + 10);
            Console.WriteLine("depth {0} -> 2", driver.GetZoom());
            driver.SetZoom(2);
            // Gives the probe 1.5 seconds before the values are read back.
            Thread.Sleep(1500);
            Console.WriteLine("probe reports gain {0}, depth {1}", driver.GetGain(), driver.GetZoom());
            if (driver is USColorExDriver colour)
            {
                Console.WriteLine("colour mode");
                colour.SetMode(ProbeMode.PM_COLOR);
                // The result is ignored, so the session moves on even if no ColorEx image comes
                // within 10 seconds.
                WaitFor("ColorEx");
                Console.WriteLine("PW mode");
                colour.SetMode(ProbeMode.PM_PW);
                WaitFor("PWEx");
                // Back in B mode, images arrive as the Enhance kind again.
                colour.SetMode(ProbeMode.PM_B);
                WaitFor("Enhance");
            }
            Console.WriteLine("freeze");
            // ToggleLive flips the state; the scan is live here, so this freezes it.
            driver.ToggleLive();
            Thread.Sleep(1500);
            Console.WriteLine("live: {0}", driver.IsLive());
            foreach (KeyValuePair<string, int> count in counts)
            {
                Console.WriteLine("{0} images: {1}", count.Key, count.Value);
            }
            manager.ScanProbe(false);
        }

        private bool WaitFor(string kind)
        {
            // Each pass checks lastKind first, then waits up to 200 ms on arrived; the loop stops
            // once 10 seconds of clock time have passed.
            for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; arrived.WaitOne(200))
            {
                if (lastKind == kind)
                {
                    return true;
                }
            }
            return false;
        }

        public void OnProbeFound(USProbe probe)
        {
            Console.WriteLine("found {0} ({1}), {2} lines of {3} samples", probe.probeSSID, probe.GetType().Name, probe.LineCount(), probe.SampleCount());
        }

        public void OnProbeConnection(bool conn)
        {
            Console.WriteLine(conn ? "connected" : "disconnected");
        }

        public void OnProbeLive(bool live)
        {
            Console.WriteLine(live ? "live" : "frozen");
        }

        public void OnProbeMenu(int menuIndex)
        {
            Console.WriteLine("menu {0}", menuIndex);
        }

        public void OnRefreshProbe(int probeindex)
        {
            Console.WriteLine("head {0}", probeindex);
        }

        public void OnMiscs(Dictionary<string, string> commands)
        {
            foreach (KeyValuePair<string, string> command in commands)
            {
                Console.WriteLine("{0}: {1}", command.Key, command.Value);
            }
        }

        /// <summary>
        /// Prints the first image of each kind and every 20th after it.
        /// </summary>
        public void OnImageCaptured(USRawImage image)
        {
            // Strips "US" and "Image" from the type name; a type named USPWExImage gives "PWEx".
            string kind = image.GetType().Name.Replace("US", "").Replace("Image", "");
            int count;
            // A new kind leaves count at 0, so its first image becomes number 1.
            counts.TryGetValue(kind, out count);
            counts[kind] = ++count;
            if (image is USPWExImage pw)
            {
                PWAudioPlayer.GetInstance().PutPWImage(pw);
            }
            // Prints images 1, 21, 41 and so on of each kind.
            if (count % 20 == 1)
            {
                Console.WriteLine("image {0} #{1}: {2} bytes, {3} lines, gain {4}, depth {5}", kind, count, image.rawData.Length, image.probeCap.LineCount(), image.gain, image.zoom);
            }
            // lastKind is set before arrived is signalled, so a woken WaitFor already sees the new
            // kind.
            lastKind = kind;
            arrived.Set();
        }
    }
}
