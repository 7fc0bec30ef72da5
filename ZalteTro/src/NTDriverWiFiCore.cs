/*
 * Keeps a TCP link to the NT device alive and turns its byte stream into packs for the delegate.
 * ResumeCore starts two background loops: one calls Connect every 2 s, and the other calls OnTick
 * every 100 ms to send the delegate's control bytes while the socket is connected. Socket read
 * callbacks put received bytes into a pushFIFO queue, whose worker task hands them to the
 * NTPackager. Finished packs come back through onPackDone, which forwards state and data to the
 * delegate. The queue captures the packager that is set when the link first connects, so
 * setPackager belongs before connecting.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZalteTro.ZalteTro
{
    /**
     * NT driver: driving US by basing on NT
     */

    internal class NTDriverWiFiCore : NTDriverCore,
        NTPackager.NTPackagerDelegate
    {
        protected const string DEFAULT_NT_HOST = "192.168.1.1";
        protected const int DEFAULT_PORT = 52001;

        private NTPackager thePackager;
        /// <summary>
        /// Passed through ProbeHost on every Connect; setHost replaces it.
        /// </summary>
        private string NTHost = DEFAULT_NT_HOST;
        private AsyncSocket theSocket = null;
        /// <summary>
        /// Set by ResumeCore and cleared by SuspendCore; OnTick returns at once while it is false.
        /// </summary>
        private Boolean isResuming = false;
        /// <summary>
        /// Records whether OnSocketConnected has already reported the current link, so the up and
        /// down callbacks each fire once per link.
        /// </summary>
        private Boolean isConn = false;
        /// <summary>
        /// Only ever incremented, on each OnTick call while resuming, and handed to
        /// onNTCoreControl.
        /// </summary>
        private int tickIndex = 0;
        private Boolean IsNTConnectEnable = false; //Is thread enable
        private int resumeCount = 0; // Each resume's loops run only while they belong to the latest one
        /// <summary>
        /// Guards creating and dropping thePushFIFO, because connect and disconnect callbacks can
        /// run on different threads.
        /// </summary>
        private object pushThrdLocker = new object();

        /// <summary>
        /// Producer and consumer queue between the socket read callback and the packager: pushData
        /// appends on the reader's thread, and run drains the queue on its own task until quite is
        /// called.
        /// </summary>
        private class pushFIFO
        {
            protected int dataBufferLength = 0;
            protected List<byte[]> dataList = new List<byte[]>();
            private NTPackager thePackager;
            private Boolean supress;
            private Boolean toQuit = false;

            public pushFIFO(NTPackager nTPackager)
            {
                thePackager = nTPackager;
            }

            /// <summary>
            /// Nothing is dropped here, but the caller is slowed. When more than 84000 bytes are
            /// queued, the calling read thread sleeps 10 ms after it releases the lock. Example:
            /// 83000 bytes queued plus a 2000-byte chunk gives 85000, so the caller pauses.
            /// </summary>
            public void pushData(byte[] data)
            {
                supress = false;
                lock (dataList)
                {
                    dataList.Add(data);
                    this.dataBufferLength += data.Length;
                    if (dataBufferLength > 84000)
                    {
                        supress = true;
                    }
                }
                if (supress)
                {
                    Thread.Sleep(10);
                }
            }

            /// <summary>
            /// Empties the queue and sets toQuit, so run leaves both loops at its next check. A
            /// chunk the worker has already taken still goes to the packager.
            /// </summary>
            public void quite()
            {
                lock (dataList)
                {
                    dataList.Clear();
                }
                this.toQuit = true;
            }

            /// <summary>
            /// Takes the oldest chunk under the lock, pushes it to the packager, and sleeps 5 ms
            /// whenever the queue is empty.
            /// </summary>
            public void run(object obj)
            {
                try
                {
                    while (toQuit == false)
                    {
                        while (dataList.Count() > 0 && toQuit == false)
                        {
                            Byte[] data = null;
                            lock (dataList)
                            {
                                // Checked again inside the lock because the unlocked Count check
                                // above may have seen a queue that quite has since cleared.
                                if (dataList.Count() > 0)
                                {
                                    data = dataList.First();
                                    dataList.RemoveAt(0);
                                    dataBufferLength -= data.Length;
                                }
                            }
                            if (data != null)
                            {
                                // The packager runs outside the lock, so pushData is never blocked
                                // by frame parsing. A frame that fails is dropped with the lines
                                // gathered so far, and the worker goes on with the next data.
                                try
                                {
                                    thePackager?.push(data);
                                }
                                catch (Exception e)
                                {
                                    USLog.LogInfo("NTDriverWiFiCore: " + e);
                                    thePackager?.reset();
                                }
                            }
                        }
                        Thread.Sleep(5);
                    }
                }
                catch (Exception e)
                {
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Created on the first OnSocketConnected of a link and dropped on disconnect. While it is
        /// null, received bytes are discarded.
        /// </summary>
        private pushFIFO thePushFIFO = null;

        public NTDriverWiFiCore (USDriver driver) : base (driver) { }
        public string connType() { return "WIFI"; }
        /// <summary>
        /// Also makes this core the packager's delegate, so finished packs arrive in onPackDone.
        /// </summary>
        public void setPackager(NTPackager packager)
        {
            thePackager = packager;
            thePackager.theDelegate = this;
        }
        public void setHost(string host)
        {
            NTHost = host;
        }


        /// <summary>
        /// A pack shorter than one 525-byte frame is ignored. If the byte at offset 8 is 0xFF, the
        /// 512 bytes starting at offset 12 go to onNTCoreState. A pack of at least 1050 bytes,
        /// which is two frames, goes whole to onNTCoreData, so one pack can trigger both callbacks.
        /// </summary>
        public void onPackDone(byte[] data)
        {
            if (data.Length < 512 + 13)
            {
                // bad data
                return;
            }
            if ((data[8] & 0xFF) == 0xff)
            {
                byte[] stat = new byte[512];
                Array.Copy(data, 12, stat, 0, stat.Length);
                if (theDelegate != null)
                {
                    theDelegate.onNTCoreState(stat);
                }
            }
            if (data.Length >= 512 * 2 + 26 )
            {
                // good data
                if (theDelegate != null)
                {
                    theDelegate.onNTCoreData(data);
                }
            }
        }

        public override void ResumeCore()
        {
            // Dropping the old socket first makes a repeated resume start from a fresh connection.
            Disconnect();

            IsNTConnectEnable = true;
            int resume = ++resumeCount;

            // Reconnect loop: tries again every 2 s until SuspendCore clears IsNTConnectEnable or a
            // later resume starts loops of its own.
            Task.Run(() => 
            {
                while(IsNTConnectEnable && resume == resumeCount) 
                {
                    Connect(); 
                    Thread.Sleep(2000);
                }
            });
            // Tick loop: every 100 ms, OnTick asks the delegate for control bytes and sends them.
            Task.Run(() => 
            {
                while(IsNTConnectEnable && resume == resumeCount) 
                {
                    OnTick(null);
                    Thread.Sleep(100);
                }
            });

            isResuming = true;
        }

        /// <summary>
        /// Ensures that a socket exists and has a read pending. It then returns early if the
        /// operating system already lists an established TCP connection to the probe host and port.
        /// Otherwise it starts a connect with timeout argument 1000, unless the socket already
        /// reports a connection.
        /// </summary>
        public override void Connect ()
        {
            if (theSocket == null)
            {
                theSocket = new AsyncSocket(this);
                theSocket.tag = 3;
            }
            theSocket?.RegisteDriverCore(this);
            theSocket?.ReadData(-1);

            // A setting can point the probe at another address, e.g. a stand-in probe on this
            // machine.
            string host = ProbeHost(NTHost);
            int port = ProbePort(DEFAULT_PORT);
            // The match compares endpoint text, which the system prints as address:port, so a host
            // given as a name never matches and falls through to the socket check below.
            TcpConnectionInformation[] connections = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();
            Boolean isConn = false;
            foreach (var conn in connections)
            {
                if (conn.RemoteEndPoint.ToString() == string.Format("{0}:{1}", host, port))
                {
                    if (conn.State == TcpState.Established)
                    {
                        isConn = true;
                    }
                }
            }
            if (isConn)
            {
                return;
            }
            // Checked again because Disconnect on another thread may have nulled the socket during
            // the scan.
            if (theSocket == null)
            {
                theSocket = new AsyncSocket(this);
                theSocket.tag = 3;
            }
            if (!theSocket.IsConnected())
            {
                theSocket?.ConnectToHost(host, port, 1000);
            }
        }

        /// <summary>
        /// Clearing IsNTConnectEnable ends both resume loops on their next pass, and it makes
        /// OnSocketConnected release any connection that completes afterwards.
        /// </summary>
        public override void SuspendCore()
        {
            isResuming = false;
            IsNTConnectEnable = false; //Is thread enable
            Disconnect();
        }

        /// <summary>
        /// Reports false once Disconnect has nulled the socket, even before any disconnect callback
        /// arrives.
        /// </summary>
        public override bool IsConnected()
        {
            if (theSocket != null && theSocket.IsSocketConnected)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only while resuming and connected. A non-null reply from onNTCoreControl is written
        /// with timeout argument 5000. tickIndex rises on every resumed call, whether or not the
        /// link is up, so the delegate sees gaps in the count after an outage.
        /// </summary>
        internal override void OnTick(object obj)
        {
            if (!isResuming)
            {
                return;
            }
            tickIndex++;

            IsConnected();
            if (!IsConnected())
            {
                return;
            }
            if (theDelegate != null)
            {
                byte[] ctrl = theDelegate.onNTCoreControl(tickIndex);
                if (ctrl != null)
                {
                    theSocket?.WriteData(ctrl, 5000);
                }
            }
        }

        /// <summary>
        /// Nulling the field makes the next Connect build a new socket.
        /// </summary>
        public override void Disconnect()
        {
            if (theSocket != null)
            {
                theSocket.Disconnect();
                theSocket = null;
            }
        }

        /// <summary>
        /// On the first connect of a link, reports true to the delegate, starts the queue worker
        /// once and queues a read. Later calls while isConn is set return early.
        /// </summary>
        public override void OnSocketConnected(AsyncSocket sock)
        {
            // A core suspended while its reconnect loop was connecting lets the socket go.
            if (!IsNTConnectEnable)
            {
                sock.RegisteDriverCore(null);
                sock.Disconnect();
                return;
            }
            if (isConn)
            {
                return;
            }
            isConn = true;
            if (theDelegate != null)
            {
                theDelegate.onNTCoreConnection(true);
            }
            
            // The lock stops a connect callback and a disconnect callback from creating and
            // dropping the queue at the same time.
            lock (pushThrdLocker)
            {
                if (thePushFIFO == null)
                {
                    thePushFIFO = new pushFIFO(thePackager);
                    Task.Run(() => 
                    {
                        thePushFIFO.run(null);
                    });
                }
            }
            
            theSocket?.ReadData(5000);
        }
        /// <summary>
        /// Reports false and stops the queue only if the link had been reported up, so a failed
        /// connect attempt produces no callback.
        /// </summary>
        public override void OnSocketDisconnected(AsyncSocket sock)
        {
            if (isConn == true)
            {
                isConn = false;
                if (theDelegate != null)
                {
                    theDelegate.onNTCoreConnection(false);
                }

                lock (pushThrdLocker)
                {
                    if (thePushFIFO != null)
                    {
                        thePushFIFO.quite();
                        thePushFIFO = null;
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the first length bytes, since the socket buffer can be longer than the data,
        /// and queues them. It then requests the next read, so reading continues even when the
        /// bytes were discarded.
        /// </summary>
        public override void OnSocketDidReadData(AsyncSocket sock, byte[] data, int length)
        {
            if (thePackager != null && length > 0)
            {
                byte[] realData = new byte[length];
                System.Array.Copy(data, 0, realData, 0, length);

                if (thePushFIFO != null)
                {
                    thePushFIFO.pushData(realData);
                }
            }
            theSocket?.ReadData(5000);
        }
    }
}
