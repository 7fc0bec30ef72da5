/*
 * Hosts the report page in a CefSharp browser inside a window obtained through GetInstance. The
 * constructor loads one of two local HTML pages according to the language preference and hands the
 * browser to ReportUntil. It exposes a JsEvent object to page scripts as jsObj and subscribes
 * CloseWindow to ReportUntil's close event, so a finished save closes the window. Closing raises
 * ClosePatientWindowEventHandler and tries to kill the static process. The registry helpers set
 * Internet Explorer emulation values for this executable.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace ZalteTro_CS.View
{
    /// <summary>
    /// ReportWindow1.xaml 的交互逻辑
    /// </summary>
    [ComVisible(true)]
    public partial class ReportWindow1 : Window
    {
        public static Process process;
        /// <summary>
        /// Holds the dispatcher of the most recently constructed window, readable without a window
        /// reference.
        /// </summary>
        public static System.Windows.Threading.Dispatcher ReportDispatcher = null;
        public static bool textGetFocus = false;
        public static TextBox textBox = new TextBox();
       
       
        
        private static ReportWindow1 instance = null;
      
        


        /// <summary>
        /// Writes per-user FeatureControl values keyed by this executable's file name: the
        /// emulation mode mapped from ieVersion and the clip-children flag. In design mode it
        /// returns without writing anything.
        /// </summary>
        private static void SetWebBrowserFeatures(int ieVersion)
        {
            // don't change the registry if running in-proc inside Visual Studio
            if (LicenseManager.UsageMode != LicenseUsageMode.Runtime)
                return;

            var appName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            uint BrowserEmulationVersion = GeoEmulationModee(ieVersion);
            const string featureControlRegKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\";
            Microsoft.Win32.Registry.SetValue(featureControlRegKey + "FEATURE_BROWSER_EMULATION", appName, BrowserEmulationVersion, Microsoft.Win32.RegistryValueKind.DWord);
            Microsoft.Win32.Registry.SetValue(featureControlRegKey + "FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION", appName, 1, Microsoft.Win32.RegistryValueKind.DWord);
        }
        #region 扩展IE浏览器版本


        private static int GetBrowserVersion()
        {
            int browserVersion = 0;
            using (var ieKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer",
                Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                System.Security.AccessControl.RegistryRights.QueryValues))
            {
                var version = ieKey.GetValue("svcVersion");
                if (null == version)
                {
                    version = ieKey.GetValue("Version");
                    if (null == version)
                        throw new ApplicationException("Microsoft Internet Explorer is required!");
                }
                // Only the major part is parsed, so "7.2.1" gives 7. A non-numeric part leaves 0,
                // which then fails the check below.
                int.TryParse(version.ToString().Split('.')[0], out browserVersion);
            }

            if (browserVersion < 7)
            {
                throw new ApplicationException("不支持的浏览器版本!");
            }

            return browserVersion;
        }

        private static uint GeoEmulationModee(int browserVersion)
        {
            uint mode = 11000; // Internet Explorer 11. Webpages containing standards-based !DOCTYPE directives are displayed in IE11 Standards mode. 
            // Unlisted versions, including anything above 11, fall through to the 11000 default.
            switch (browserVersion)
            {
                case 7:
                    mode = 7000; // Webpages containing standards-based !DOCTYPE directives are displayed in IE7 Standards mode. 
                    break;
                case 8:
                    mode = 8000; // Webpages containing standards-based !DOCTYPE directives are displayed in IE8 mode.
                    break;
                case 9:
                    mode = 9000; // Internet Explorer 9. Webpages containing standards-based !DOCTYPE directives are displayed in IE9 mode.                    
                    break;
                case 10:
                    mode = 10000; // Internet Explorer 10.
                    break;
                case 11:
                    mode = 11000; // Internet Explorer 11
                    break;
            }

            return mode;
        }

        #endregion
        public delegate void ClosePatientWindowDelegate();

        public event ClosePatientWindowDelegate ClosePatientWindowEventHandler;

        /// <summary>
        /// Returns the shared window, creating it on the first call or after the previous one closed.
        /// </summary>
        public static ReportWindow1 GetInstance()
        {
            // The Closed handler clears the field only if the closing window is still the cached
            // one, so the next GetInstance builds a fresh window.
            if (instance == null)
            {
                instance = new ReportWindow1();
                instance.Closed += (s, e) => { if (instance == s) instance = null; };
            }
            return instance;
        }




        public ReportWindow1()
        {


            InitializeComponent();
            ReportDispatcher = this.Dispatcher;
            // Value 2 loads report_en.html and every other number loads report.html. A non-numeric
            // preference makes int.Parse throw.
            if (int.Parse(ZalteTro.ZalteTro.USPreferences.GetInstance().GetString("language", "2")) == 2)
            {
                Browser.Address = Environment.CurrentDirectory + "\\report_en.html";
            }
            else
            {
                Browser.Address = Environment.CurrentDirectory + "\\report.html";
            }
            

            ReportUntil.setmWebView(Browser);
            // Legacy binding must be enabled before RegisterJsObject, which belongs to that
            // binding model.
            CefSharpSettings.LegacyJavascriptBindingEnabled = true;
            JsEvent jsEvent = new JsEvent();
            //注册一个回调对象，在js
            Browser.RegisterJsObject("jsObj", jsEvent,new BindingOptions { CamelCaseJavascriptNames = false});
            // The handler is added to the shared ReportUntil instance, so ReportUntil.saveReport
            // ends by closing this window.
            ReportUntil.getInstance().CloseWindowEventHandler += new ReportUntil.CloseWindowDelegate(CloseWindow);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
          
        }



        public void CloseWindow()
        {
            try
            {
                // Close runs on this window's dispatcher thread, and Invoke blocks the caller
                // until it completes. Any exception is shown in a dialog.
                this.Dispatcher.Invoke(() => { Close(); });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ClosePatientWindowEventHandler?.Invoke();
            // process is static and may be unset or already exited. Any exception from Kill is
            // ignored.
            try { 
            process.Kill();
            }
            catch (Exception e2) { }
        }

        private void Browser_TouchUp(object sender, TouchEventArgs e)
        {
            // Set on every touch release over the browser and never cleared in this class.
            textGetFocus = true;
        }
    }
}
