/*
 * Hosts the ZalteTro_CS.MainWindow page inside a WPF frame and receives its callbacks as an
 * observer. The constructor sets a language preference and passes any patient payload to
 * WirelessUSGSetting as JSON. Creating the page and registering the callback both wait for the
 * Loaded event. Most callbacks only log, but when the payload names a workspace, saved images and
 * videos are moved there under timestamped names. A window hook swallows caption presses and
 * double-clicks, and closing the window releases the page and ends the process.
 */
using Telvevan.Core;
using Telvevan.FSConnect.US.Properties;
using Newtonsoft.Json.Linq;
using ZalteTro_CS;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Telvevan.FSConnect.US
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IWirelessUSGCallbackObserver
    {
        // 窗体消息相关
        public const int WM_NCLBUTTONDBLCLK = 0xA3;
        const int WM_NCLBUTTONDOWN = 0xA1;
        const int HTCAPTION = 0x2;

        private Core.ILogger _logger;
        private ZalteTro_CS.MainWindow USPage;
        private USPayload _payload;

        public MainWindow(Telvevan.Core.ILogger logger, USPayload payload)
        {
            // Set before InitializeComponent and before the page is created in USView_Loaded.
            ZalteTro.ZalteTro.USPreferences.GetInstance().PutInt("language", 0);
            InitializeComponent();
            _logger = logger;
            _payload = payload;
            if (payload != null)
            {
                // Only a parsed patient is passed on; with no arguments, the page gets no patient
                // info from here.
                ZalteTro_CS.WirelessUSGSetting.SetPatientInfo(payload.ToPatientJson());
            }
            Loaded += USView_Loaded;
            Unloaded += USView_Unloaded;
            SourceInitialized += WSInitialized;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Environment.Exit ends the process right after, so base.OnClosing is not called and
            // the close cannot be cancelled here.
            USPage?.Release();
            Environment.Exit(Environment.ExitCode);
        }

        private void USView_Unloaded(object sender, RoutedEventArgs e)
        {
            // USPage is still null if Loaded never ran.
            USPage?.Release();
        }

        private void USView_Loaded(object sender, RoutedEventArgs e)
        {
            // A new page is created and this window is registered as its callback observer on each
            // Loaded event.
            USPage = new ZalteTro_CS.MainWindow();
            frame.Content = USPage;
            USPage.EnableInfoVisible(true);
            WirelessUSGSetting.RegisterCallback(this);
        }

        private void WSInitialized(object sender, EventArgs e)
        {
            // The HwndSource exists only once SourceInitialized has fired, so the hook is added
            // here rather than in the constructor.
            var source = (PresentationSource.FromVisual(this) as HwndSource);
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // A left-button press on the caption is marked handled, so the title bar cannot
                // drag the window; presses elsewhere pass through.
                case WM_NCLBUTTONDOWN:
                    // 判断WParam是不是HTcaption
                    if (wParam.ToInt32() == HTCAPTION)
                    {
                        handled = true;
                        return IntPtr.Zero;
                    }
                    else
                    {
                        break;
                    }

                // Double-clicks anywhere in the non-client area are swallowed, so a title-bar
                // double-click does not maximize or restore the window.
                case WM_NCLBUTTONDBLCLK:
                    handled = true;
                    return IntPtr.Zero;

                default:
                    break;
            }
            // Returning zero without setting handled leaves every other message to default
            // processing.
            return IntPtr.Zero;
        }

        public void OnFinish()
        {
            _logger.Info("USG OnFinish");
        }
        public void OnRealTimeImage(RenderTargetBitmap bitmapSource)
        {
            _logger.Info("USG OnRealTimeImage");
        }

        public void OnRealTimeTrimmedImage(BitmapSource bitmapSource, double scale)
        {
            _logger.Info("USG OnRealTimeTrimmedImage");
        }

        public void OnSaveDcm(string dcmPath, string patientjson)
        {
            _logger.Info($"USG OnSaveDcm {dcmPath}");
            _logger.Info(patientjson ?? "");
        }

        public void OnSaveImage(string imagePath, string patientjson)
        {
            _logger.Info($"USG OnSaveImage {imagePath}");
            _logger.Info(patientjson ?? "");
            // The move happens only when a workspace is set and the path carries the "ImagePath:"
            // marker; otherwise the file stays where the page saved it.
            if (!string.IsNullOrEmpty(_payload?.WorkspaceLocation) && !string.IsNullOrEmpty(imagePath) && imagePath.StartsWith("ImagePath:"))
            {
                // Substring(10) drops the 10-character "ImagePath:" prefix. Files are named to the
                // second; a numeric suffix is added when that name is already taken.
                File.Move(imagePath.Substring(10), WorkspaceTarget(".jpg"));
            }
        }

        /// <summary>
        /// The workspace file named to the second, with a numeric suffix when that name is taken.
        /// </summary>
        private string WorkspaceTarget(string extension)
        {
            var stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            var target = Path.Combine(_payload.WorkspaceLocation, stamp + extension);
            // If stamp.jpg exists, the loop tries stamp_1.jpg, then stamp_2.jpg, and so on until
            // it finds a free name.
            for (int i = 1; File.Exists(target); i++)
            {
                target = Path.Combine(_payload.WorkspaceLocation, stamp + "_" + i + extension);
            }
            return target;
        }

        public void OnSaveReport(string reportPath, string patientjson)
        {
            _logger.Info($"USG OnSaveReport {reportPath}");
            _logger.Info(patientjson ?? "");
        }

        public void OnSaveVideo(string videoPath, string patientjson)
        {
            _logger.Info($"USG OnSaveVideo {videoPath}");
            _logger.Info(patientjson ?? "");
            // The move needs both a workspace and the "OnSaveVideo:" marker; without them the
            // video is only logged.
            if (!string.IsNullOrEmpty(_payload?.WorkspaceLocation) && !string.IsNullOrEmpty(videoPath) && videoPath.StartsWith("OnSaveVideo:"))
            {
                // Substring(12) drops the 12-character "OnSaveVideo:" prefix; videos are named as
                // images are.
                File.Move(videoPath.Substring(12), WorkspaceTarget(".mp4"));
            }
        }

        public void OnWifiConnecting()
        {
            _logger.Info("USG OnWifiConnecting");
        }
    }

    /// <summary>
    /// Holds the patient data parsed by BootStrapper.TryParsePatient; any property left null is
    /// written as JSON null.
    /// </summary>
    public class USPayload
    {
        public string Name { get; set; }
        public string PatientID { get; set; }
        public int? Gender { get; set; }
        public DateTime? Birth { get; set; }
        /// <summary>
        /// 如果指定这个,会把图片搬移到指定目录
        /// </summary>
        public string WorkspaceLocation { get; set; }
        /// <summary>
        /// Produces indented JObject text with the keys Patient_Name, Patient_ID, Patient_Gender
        /// and Patient_Birth; the constructor passes it to WirelessUSGSetting and BootStrapper
        /// writes it to the log.
        /// </summary>
        public string ToPatientJson()
        {
            // Birth is written as yyyy/MM/dd, or JSON null when not given; so is Gender.
            return (new JObject() {
                { "Patient_Name", Name },
                { "Patient_ID", PatientID},
                { "Patient_Gender", Gender},
                { "Patient_Birth", Birth?.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture)}
            }).ToString();
        }
    }
}
