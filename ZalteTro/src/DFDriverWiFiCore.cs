using System;
using System.Threading;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// WiFi core of the probes that are not Ti5G ("DF" probes): a TCP client to the probe's
    /// access point. The probe's stream is cut into frames at its status lines like the NT
    /// stream; the status goes to OnCoreState and the frame to OnCoreData. Every 100 ms, once the
    /// probe has sent its first status, the driver's control packets are sent; a lost link is
    /// tried again every 2 s.
    /// </summary>
    internal class DFDriverWiFiCore : USDriverCore, NTPackager.NTPackagerDelegate
    {
        protected const string DEFAULT_DF_HOST = "192.168.1.1";
        protected const int DEFAULT_PORT = 52001;

        private readonly IUSDriverCoreDelegate theDelegate;
        private readonly NTPackager thePackager = new NTPackager();
        private AsyncSocket theSocket;
        private volatile bool enabled;
        private volatile bool heard;
        private volatile int resumes; // only the latest resume's loop runs
        private int tickIndex;

        public DFDriverWiFiCore(USDriver driver) : base(driver)
        {
            theDelegate = driver;
            thePackager.theDelegate = this;
        }

        public override string coreType()
        {
            return "DF";
        }

        public override void ResumeCore()
        {
            SuspendCore();
            enabled = true;
            int resume = ++resumes;
            new Thread(() =>
            {
                for (int tick = 0; enabled && resume == resumes; tick++)
                {
                    if (tick % 20 == 0 && !IsConnected())
                    {
                        Connect();
                    }
                    OnTick(null);
                    Thread.Sleep(100);
                }
            }) { IsBackground = true, Name = "DF core" }.Start();
        }

        public override void SuspendCore()
        {
            enabled = false;
            Disconnect();
        }

        public override bool IsConnected()
        {
            AsyncSocket socket = theSocket;
            return socket != null && socket.IsSocketConnected;
        }

        public override void Connect()
        {
            thePackager.reset();
            heard = false;
            theSocket = new AsyncSocket(this);
            theSocket.ConnectToHost(ProbeHost(DEFAULT_DF_HOST), ProbePort(DEFAULT_PORT), 1000);
        }

        public override void Disconnect()
        {
            AsyncSocket socket = theSocket;
            theSocket = null;
            socket?.Disconnect();
        }

        internal override void OnTick(object obj)
        {
            AsyncSocket socket = theSocket;
            if (socket == null || !socket.IsSocketConnected || !heard)
            {
                return;
            }
            byte[] ctrl = theDelegate.OnCoreControl(++tickIndex);
            if (ctrl != null && ctrl.Length > 0)
            {
                socket.WriteData(ctrl, 5000);
            }
        }

        public override void OnSocketConnected(AsyncSocket sock)
        {
            // A core suspended while it was connecting lets the socket go.
            if (!enabled)
            {
                sock.RegisteDriverCore(null);
                sock.Disconnect();
                return;
            }
            theDelegate.OnCoreConnection(true);
            sock.ReadData(5000);
        }

        public override void OnSocketDisconnected(AsyncSocket sock)
        {
            theDelegate.OnCoreConnection(false);
        }

        public override void OnSocketDidReadData(AsyncSocket sock, byte[] data, int length)
        {
            byte[] realData = new byte[length];
            Array.Copy(data, realData, length);
            try
            {
                thePackager.push(realData);
            }
            catch (Exception ex)
            {
                // A frame the driver cannot handle is dropped; the link goes on.
                USLog.LogInfo("DFDriverWiFiCore: " + ex);
            }
            sock.ReadData(5000);
        }

        /// <summary>
        /// A frame starting with a status line (byte 8 = 0xFF) gives its 512 status bytes; a
        /// frame with image lines as well goes to the driver whole.
        /// </summary>
        public void onPackDone(byte[] data)
        {
            if (data.Length < 525)
            {
                return;
            }
            if (data[8] == 0xFF)
            {
                byte[] stat = new byte[512];
                Array.Copy(data, 12, stat, 0, stat.Length);
                theDelegate.OnCoreState(stat);
                heard = true;
            }
            if (data.Length >= 2 * 525)
            {
                theDelegate.OnCoreData(data);
            }
        }
    }
}
