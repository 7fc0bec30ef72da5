using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using ManagedWifi;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// The program's way to the probe. While scanning it looks every second for a WiFi network
    /// named "MODEL serial" of a supported model, joins it, creates USProbe&lt;MODEL without
    /// '-'&gt; and its driver and starts the driver's core. The driver's events go to the
    /// observers, on the program's dispatcher when it gave one.
    /// </summary>
    public class USManager : IUSDriverDelegate
    {
        private static USManager instance = null;
        private static readonly object mylock = new object();

        private Dispatcher dispatcher;
        private readonly List<string> supportProbes = new List<string>();
        private readonly List<IUSManagerObserver> observers = new List<IUSManagerObserver>();
        private SaveDriverParmetersDelegate saveDriverParameters;
        private readonly WifiAdapter wifi = new WifiAdapter();
        private USProbe currentProbe;
        private USDriver currentDriver;
        private bool scanning;
        private readonly AutoResetEvent scanWake = new AutoResetEvent(false);

        public static USManager GetInstance(Dispatcher dispatcher = null)
        {
            lock (mylock)
            {
                if (instance == null)
                {
                    instance = new USManager();
                }
                if (dispatcher != null)
                {
                    instance.dispatcher = dispatcher;
                }
                return instance;
            }
        }

        /// <summary>
        /// Model names that may be connected, e.g. "SX-1C".
        /// </summary>
        public void SupportProbes(string[] probes)
        {
            lock (supportProbes)
            {
                supportProbes.Clear();
                supportProbes.AddRange(probes);
            }
        }

        public void RegisteObserver(IUSManagerObserver observer)
        {
            lock (observers)
            {
                if (!observers.Contains(observer))
                {
                    observers.Add(observer);
                }
            }
        }

        public void SetsaveDriverParameters(SaveDriverParmetersDelegate saveDriverParameters)
        {
            this.saveDriverParameters = saveDriverParameters;
        }

        /// <summary>
        /// Hands a changed setting to the program's delegate, on its dispatcher when it gave one.
        /// </summary>
        internal void InvokeSaveDriverParameters(string key, string value)
        {
            SaveDriverParmetersDelegate save = saveDriverParameters;
            if (save != null)
            {
                Dispatch(() => save(key, value));
            }
        }

        public USProbe GetCurrentProbe()
        {
            return currentProbe;
        }

        public USDriver GetCurrentDriver()
        {
            return currentDriver;
        }

        public bool IsScanning()
        {
            return scanning;
        }

        /// <summary>
        /// Starts looking for a probe, or stops looking and lets the current probe go.
        /// </summary>
        public void ScanProbe(bool scan)
        {
            lock (mylock)
            {
                if (scan == scanning)
                {
                    return;
                }
                scanning = scan;
                if (scan)
                {
                    new Thread(ScanLoop) { IsBackground = true, Name = "probe scan" }.Start();
                    return;
                }
                scanWake.Set();
                currentDriver?.SuspendCore();
                currentDriver = null;
                currentProbe = null;
            }
        }

        private void ScanLoop()
        {
            while (scanning)
            {
                try
                {
                    ScanOnce();
                }
                catch (Exception ex)
                {
                    USLog.LogInfo("USManager scan: " + ex);
                }
                scanWake.WaitOne(1000);
            }
        }

        /// <summary>
        /// Keeps the current probe while its network is in range; otherwise takes the first
        /// network of a supported model.
        /// </summary>
        private void ScanOnce()
        {
            List<string> networks = wifi.ScanNetworks();
            if (currentProbe != null && networks.Contains(currentProbe.probeSSID))
            {
                return;
            }
            foreach (string ssid in networks)
            {
                USProbe probe = MakeProbe(ssid);
                if (probe != null && wifi.Connect(ssid))
                {
                    Attach(probe);
                    return;
                }
            }
        }

        /// <summary>
        /// Joins the network the user chose; a probe's network makes its probe the current one.
        /// </summary>
        public bool ConnectNetwork(string ssid)
        {
            USProbe probe = MakeProbe(ssid);
            bool joined = wifi.Connect(ssid);
            if (joined && probe != null)
            {
                Attach(probe);
            }
            return joined;
        }

        /// <summary>
        /// The probe class of the network's model, e.g. USProbeSX1C for "SX-1C 1234"; null for a
        /// model that is not supported or has no class.
        /// </summary>
        internal USProbe MakeProbe(string ssid)
        {
            int space = ssid.IndexOf(' ');
            string model = space < 0 ? ssid : ssid.Substring(0, space);
            lock (supportProbes)
            {
                if (!supportProbes.Contains(model))
                {
                    return null;
                }
            }
            Type type = typeof(USProbe).Assembly.GetType(typeof(USProbe).FullName + model.Replace("-", ""));
            if (type == null || !typeof(USProbe).IsAssignableFrom(type))
            {
                return null;
            }
            return (USProbe)Activator.CreateInstance(type, ssid);
        }

        private void Attach(USProbe probe)
        {
            lock (mylock)
            {
                if (!scanning)
                {
                    return;
                }
                currentDriver?.SuspendCore();
                currentProbe = probe;
                USDriver driver = probe.MakeDriver();
                driver.theManager = this;
                currentDriver = driver;
                Notify(observer => observer.OnProbeFound(probe));
                driver.ResumeCore();
            }
        }

        private void Notify(Action<IUSManagerObserver> call)
        {
            IUSManagerObserver[] targets;
            lock (observers)
            {
                targets = observers.ToArray();
            }
            Dispatch(() =>
            {
                foreach (IUSManagerObserver observer in targets)
                {
                    call(observer);
                }
            });
        }

        private void Dispatch(Action action)
        {
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        public void OnProbeConnection(bool isConn)
        {
            Notify(observer => observer.OnProbeConnection(isConn));
        }

        public void OnUSLive(bool live)
        {
            Notify(observer => observer.OnProbeLive(live));
        }

        public void OnUSImage(USRawImage rawImg)
        {
            Notify(observer => observer.OnImageCaptured(rawImg));
        }

        public void OnRefreshProbe(int probeindex)
        {
            Notify(observer => observer.OnRefreshProbe(probeindex));
        }

        public void OnUSMenuChanged(int menu)
        {
            Notify(observer => observer.OnProbeMenu(menu));
        }

        public void OnUSMiscs(Dictionary<string, string> saveCommand)
        {
            Notify(observer => observer.OnMiscs(saveCommand));
        }
    }
}
