using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Threading;

namespace Telvevan.FibroViewLite.Desktop.BarCodeScanner
{
    using Telvevan.Core;
    /// <summary>
    /// Reads barcode text from a serial port and reopens the port when a USB controller device
    /// appears. The constructor starts only the watcher; the first port still needs Open.
    /// </summary>
    public class BarCodeScannerService : IDisposable
    {

        private ILogger _logger;
        SerialPort SerialPort;
        private ManagementEventWatcher _mwe_creation;
        private object _locker = new object();
        private IConfiguration _configuration;

        /// <summary>
        /// Raised on the serial port's event thread, not the UI thread.
        /// </summary>
        public event EventHandler<ScanDataReceivedEventArgs> ScanDataReceived;

        public BarCodeScannerService(ILogger logger,IConfiguration configuration)
        {
            this._logger = logger;
            this._configuration = configuration;
            Init();
        }

        void Init()
        {
            // WITHIN 2 makes WMI poll for new devices every 2 seconds.
            WqlEventQuery usbCreationQuery = new WqlEventQuery("SELECT * FROM __InstanceCreationEvent WITHIN 2 WHERE TargetInstance ISA 'Win32_USBControllerdevice'");
            _mwe_creation = new ManagementEventWatcher(usbCreationQuery);
            _mwe_creation.EventArrived += new EventArrivedEventHandler(USBEvent);
            _mwe_creation.Start();
        }

        public void Dispose()
        {
            // The device watcher stops too, so a USB device that appears later does not reopen the
            // port; Open starts it again.
            _mwe_creation.Stop();
            if (this.SerialPort == null)
            {
                return;
            }
            try
            {

                // Handlers are detached before closing so no event runs against a port being torn
                // down.
                lock (_locker)
                {
                    this.SerialPort.DataReceived -= DataReceived;
                    this.SerialPort.ErrorReceived -= ErrorReceived;

                    if (this.SerialPort.IsOpen == true)
                    {
                        this.SerialPort.DiscardInBuffer();
                        this.SerialPort.Close();
                    }
                    this.SerialPort.Dispose();
                    this.SerialPort = null;
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                // This clears the field again in case closing threw before the assignment inside
                // the lock.
                this.SerialPort = null;
            }

        }


        private void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            _logger.Error(string.Format("Error received by barcode scanner{0}", e.EventType));
        }
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The 100 ms pause lets the rest of a scan arrive, so one barcode is raised as one
            // event rather than in pieces. The port that raised the event is read, and only while
            // it is open, since Open or Dispose may close it during the pause.
            Thread.Sleep(TimeSpan.FromMilliseconds(100));
            if (sender is SerialPort port)
            {
                var data = string.Empty;
                while (port.IsOpen && port.BytesToRead > 0)
                {
                    data += port.ReadExisting();
                }
                // Trimming drops surrounding whitespace such as line endings. A read that is only
                // whitespace raises nothing.
                data = data.Trim();
                if (string.IsNullOrEmpty(data) == false)
                {
                    ScanDataReceived?.Invoke(this, new ScanDataReceivedEventArgs(data));
                }


            }

        }

        public IEnumerable<string> GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public void Open(string portName = null)
        {
            try
            {
                // With no argument the configured port is used. An empty name leaves any current
                // port untouched.
                portName = portName ?? _configuration.GetStringValue("BarCodeScannerPortName");
                if (!string.IsNullOrEmpty(portName))
                {
                    // The existing port is closed first (and the device watcher, stopped with it,
                    // started again), then the 500 ms pause gives the device time to be released
                    // before it is reopened.
                    this.Dispose();
                    _mwe_creation.Start();
                    Thread.Sleep(500);
                    var port = new SerialPort(portName)
                    {
                        Encoding = Encoding.UTF8
                    };

                    port.DataReceived += DataReceived;
                    port.ErrorReceived += ErrorReceived;
                    port.Open();
                    SerialPort = port;
                    _logger.Info("Serial port opened: " + portName);
                }
            }
            catch (Exception ex)
            {
                SerialPort = null;
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Open runs on the thread pool so the WMI event thread is not held by the pause and the
        /// port open.
        /// </summary>
        private void USBEvent(object sender, EventArrivedEventArgs e)
        {
            _logger.Info(e);
            Task.Run(() => { this.Open(); });
        }
    }

    public class ScanDataReceivedEventArgs : EventArgs
    {
        public string Content { get; private set; }

        public ScanDataReceivedEventArgs(string content)
        {
            Content = content;
        }
    }
}
