using System;
using Newtonsoft.Json.Linq;
using ZalteTro.Enums;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Drives one probe: builds the control packets its core sends every tick (live, gain,
    /// depth), reads the probe's status back and turns its frames into images for the manager.
    /// Nothing is sent before the probe has reported its state. A requested value is sent with a
    /// change flag for 8 ticks; after that the packets follow what the probe reports.
    /// DF packets are "5A A5 b2 b3": b2 = live (bit 7), depth change (bit 4), depth (bits 0-1);
    /// b3 = gain change (bit 7), gain (bits 0-6). The DF status starts the same way.
    /// NT packets are "55 AA FF 00 len chk 10 00" then live, live ticks left, PA, 0, mode flag,
    /// mode, 0, 0, gain ticks left, gain, depth ticks left, depth; all bytes sum to 0. The NT
    /// status has the transducer in byte 8, live in 9, depth in 10 and gain in 11.
    /// </summary>
    public class USDriver : IUSDriverCoreDelegate, NTDriverCore.INTDriverCoreDelegate
    {
        protected const int CHANGE_TICKS = 8;

        public USProbe theProbe;
        public USPackager thePackager;
        internal IUSDriverDelegate theManager;
        internal USDriverCore theDriverCore;
        protected ProbeMode currentMode = ProbeMode.MODE_B;

        protected bool ctrlLive;
        protected bool stateLive;
        protected int ctrlLiveTick;
        protected int ctrlGain;
        protected int stateGain;
        protected int ctrlZoom;
        protected int stateZoom;

        private bool stateKnown;
        private int gainChangeTick;
        private int zoomChangeTick;
        private int bmLine;
        private bool powerSave;

        internal void setDriverCore(USDriverCore core)
        {
            theDriverCore = core;
        }

        public bool isNTDriver()
        {
            return theDriverCore is NTDriverCore;
        }

        /// <summary>
        /// Starts the core that talks to the probe; a probe without its own core gets the DF core.
        /// </summary>
        internal void ResumeCore()
        {
            if (theDriverCore == null)
            {
                theDriverCore = new DFDriverWiFiCore(this);
            }
            theDriverCore.ResumeCore();
        }

        internal void SuspendCore()
        {
            theDriverCore?.SuspendCore();
        }

        public void SetBMLine(int line)
        {
            bmLine = line;
        }

        public int GetBMLine()
        {
            return bmLine;
        }

        /// <summary>
        /// While saving power the driver sends no control packets, so the probe keeps its state.
        /// </summary>
        public void enablePowerSave(bool enable)
        {
            powerSave = enable;
        }

        /// <summary>
        /// The highest depth (zoom) index.
        /// </summary>
        public int GetDepthCount()
        {
            return theProbe.imagingParameter.namicDepth.Length - 1;
        }

        /// <summary>
        /// Concatenates two packets; either may be null.
        /// </summary>
        public static byte[] LinkArray(byte[] first, byte[] second)
        {
            if (first == null)
            {
                return second;
            }
            if (second == null)
            {
                return first;
            }
            byte[] link = new byte[first.Length + second.Length];
            Array.Copy(first, link, first.Length);
            Array.Copy(second, 0, link, first.Length, second.Length);
            return link;
        }

        public static byte[] LinkByteArray(byte[] first, byte[] second)
        {
            return LinkArray(first, second);
        }

        /// <summary>
        /// Sets byte 5 of an NT packet so that all its bytes sum to 0 mod 256.
        /// </summary>
        protected internal static void NTCheckSum(byte[] command)
        {
            command[5] = 0;
            int sum = 0;
            foreach (byte b in command)
            {
                sum += b;
            }
            command[5] = (byte)(-sum & 0xff);
        }

        public virtual byte[] MakeGeneralControlCommand(int tick)
        {
            if (!stateKnown)
            {
                return null;
            }
            if (ctrlLiveTick > 0)
            {
                ctrlLiveTick--;
            }
            else
            {
                ctrlLive = stateLive;
            }
            if (gainChangeTick > 0)
            {
                gainChangeTick--;
            }
            else
            {
                ctrlGain = stateGain;
            }
            if (zoomChangeTick > 0)
            {
                zoomChangeTick--;
            }
            else
            {
                ctrlZoom = stateZoom;
            }
            if (isNTDriver())
            {
                byte[] nt = new byte[20];
                nt[0] = 0x55;
                nt[1] = 0xAA;
                nt[2] = 0xFF;
                nt[4] = (byte)nt.Length;
                nt[6] = 0x10;
                nt[8] = (byte)(ctrlLive ? 1 : 0);
                nt[9] = (byte)ctrlLiveTick;
                nt[16] = (byte)gainChangeTick;
                nt[17] = (byte)(ctrlGain & 0x7f);
                nt[18] = (byte)zoomChangeTick;
                nt[19] = (byte)(ctrlZoom & 0x03);
                NTCheckSum(nt);
                return nt;
            }
            byte[] df = new byte[] { 0x5A, 0xA5, 0, 0 };
            df[2] = (byte)((ctrlLive ? 0x80 : 0) | (zoomChangeTick > 0 ? 0x10 : 0) | (ctrlZoom & 0x03));
            df[3] = (byte)((gainChangeTick > 0 ? 0x80 : 0) | (ctrlGain & 0x7f));
            return df;
        }

        public virtual void OnCoreConnection(bool isConn)
        {
            Connection(isConn);
        }

        public virtual void onNTCoreConnection(bool isConn)
        {
            Connection(isConn);
        }

        /// <summary>
        /// On connect the stored gain and depth are sent again, then the manager is told.
        /// </summary>
        private void Connection(bool isConn)
        {
            stateKnown = false;
            if (isConn)
            {
                SetGain(theProbe.GetDefaultGain());
                SetZoom(theProbe.GetDefaultZoom());
            }
            theManager?.OnProbeConnection(isConn);
        }

        public virtual byte[] OnCoreControl(int tick)
        {
            return powerSave ? null : MakeGeneralControlCommand(tick);
        }

        public virtual byte[] onNTCoreControl(int tick)
        {
            return powerSave ? null : MakeGeneralControlCommand(tick);
        }

        public virtual void OnCoreState(byte[] stat)
        {
            if (stat.Length >= 4 && stat[0] == 0x5A && stat[1] == 0xA5)
            {
                ReflectState((stat[2] & 0x80) != 0, stat[2] & 0x03, stat[3] & 0x7f);
            }
        }

        public virtual void onNTCoreState(byte[] stat)
        {
            if (stat.Length == 512)
            {
                ReflectState(stat[9] != 0, stat[10] & 0x03, stat[11] & 0x7f);
            }
        }

        private void ReflectState(bool live, int zoom, int gain)
        {
            stateKnown = true;
            stateZoom = zoom;
            stateGain = gain;
            if (live != stateLive)
            {
                stateLive = live;
                OnStateReflect(live);
                theManager?.OnUSLive(live);
            }
        }

        /// <summary>
        /// Called when the probe reports a new live state.
        /// </summary>
        protected virtual void OnStateReflect(bool live)
        {
            USLog.LogInfo("probe live: " + live);
        }

        /// <summary>
        /// The image lines of a frame, with the probe's defects recovered; null while frames are
        /// dropped or when the frame does not fit the probe.
        /// </summary>
        protected byte[] PackageFrame(byte[] data)
        {
            if (JitFreeze())
            {
                return null;
            }
            if (thePackager == null)
            {
                thePackager = new USPackager(theProbe.LineCount(), 0);
            }
            if (thePackager.Package(data) < 2)
            {
                return null;
            }
            return theProbe.RecoverDefect(thePackager.RawData());
        }

        public virtual void OnCoreData(byte[] data)
        {
            byte[] rawData = PackageFrame(data);
            if (rawData == null || rawData.Length != theProbe.LineCount() * theProbe.SampleCount())
            {
                return;
            }
            USRawImage image = new USRawImage
            {
                probeCap = theProbe,
                rawData = rawData,
                timeCap = thePackager.CaptureTime(),
                zoom = GetZoom(),
                gain = GetGain()
            };
            theManager?.OnUSImage(image);
        }

        public virtual void onNTCoreData(byte[] data)
        {
            OnCoreData(data);
        }

        public virtual void SetMode(ProbeMode mode)
        {
            currentMode = mode;
        }

        public virtual ProbeMode GetMode()
        {
            return currentMode;
        }

        public virtual void SetLive(bool live)
        {
            ctrlLive = live;
            ctrlLiveTick = CHANGE_TICKS;
        }

        public virtual bool IsLive()
        {
            return stateLive;
        }

        public virtual void ToggleLive()
        {
            SetLive(!stateLive);
        }

        /// <summary>
        /// True while frames must be dropped: frozen, or a freeze is being sent.
        /// </summary>
        public virtual bool JitFreeze()
        {
            return !stateLive || (!ctrlLive && ctrlLiveTick > 0);
        }

        public virtual void SetGain(int gain)
        {
            ctrlGain = gain;
            gainChangeTick = CHANGE_TICKS;
            theProbe.SetDefaultGain(gain);
        }

        public virtual int GetGain()
        {
            return stateGain;
        }

        public virtual void IncGain()
        {
            SetGain(GetGain() + 1);
        }

        public virtual void DecGain()
        {
            SetGain(GetGain() - 1);
        }

        public virtual void SetZoom(int zoom)
        {
            zoom = Math.Max(0, Math.Min(GetDepthCount(), zoom));
            ctrlZoom = zoom;
            zoomChangeTick = CHANGE_TICKS;
            theProbe.SetDefaultZoom(zoom);
        }

        public virtual int GetZoom()
        {
            return stateZoom;
        }

        public virtual void IncZoom()
        {
            SetZoom(GetZoom() + 1);
        }

        public virtual void DecZoom()
        {
            SetZoom(GetZoom() - 1);
        }

        /// <summary>
        /// Applies the gain and depth of an examination preset.
        /// </summary>
        public virtual void ExaminationSetting(JObject settings)
        {
            try
            {
                if (settings.ContainsKey("gain"))
                {
                    SetGain(int.Parse(settings["gain"].ToString()));
                }
                if (settings.ContainsKey("zoom"))
                {
                    SetZoom(int.Parse(settings["zoom"].ToString()));
                }
            }
            catch (Exception ex)
            {
                USLog.LogInfo("USDriver.ExaminationSetting: " + ex.Message);
            }
        }
    }
}
