namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Transport between a driver and its probe. The base does nothing; DFDriverWiFiCore and
    /// NTDriverWiFiCore talk to the probe over WiFi.
    /// </summary>
    internal class USDriverCore : IAsyncSocketDelegate
    {
        protected USDriver theDriver;

        public USDriverCore(USDriver driver)
        {
            theDriver = driver;
        }

        /// <summary>
        /// The probe's address: the fixed one of the model, unless the settings name another.
        /// </summary>
        protected static string ProbeHost(string host)
        {
            return USPreferences.GetInstance().GetString(USPreferences.KEY_PROBE_HOST, host);
        }

        protected static int ProbePort(int port)
        {
            return USPreferences.GetInstance().GetInt(USPreferences.KEY_PROBE_PORT, port);
        }

        public virtual string coreType() { return ""; }
        public virtual void ResumeCore() { }
        public virtual void SuspendCore() { }
        public virtual bool IsConnected() { return false; }
        public virtual void Connect() { }
        public virtual void Disconnect() { }
        internal virtual void OnTick(object obj) { }
        public virtual void OnSocketConnected(AsyncSocket sock) { }
        public virtual void OnSocketDisconnected(AsyncSocket sock) { }
        public virtual void OnSocketDidReadData(AsyncSocket sock, byte[] data, int length) { }
    }
}
