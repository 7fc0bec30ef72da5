/*
 * Bridges the report web page and the desktop app through one shared instance and a static browser
 * reference. loadImage sends the last captured frame to the page as base64 inside a loadRawImage
 * message. saveReport decodes the page's data-URL image and writes it as a timestamped JPEG. It
 * then notifies the callback manager with the path and patient JSON and raises
 * CloseWindowEventHandler.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZalteTro_CS.View
{
    class ReportUntil
    {
      
        public bool BindingCloseWindowEventHandler = false;
        /// <summary>
        /// loadImage and run dereference this static browser, so setmWebView must be called before
        /// either.
        /// </summary>
        static ChromiumWebBrowser mWebView = null;
        static ReportUntil instance = null;
        /// <summary>
        /// Holds the last message built by loadImage, which run resends. Before any loadImage it is
        /// null, and concatenation turns that into an empty script argument.
        /// </summary>
        private String json;
        public delegate void CloseWindowDelegate();

        public event CloseWindowDelegate CloseWindowEventHandler;

        private ReportUntil() { }
        public static ReportUntil getInstance()
        {
            if (instance == null)
            {
                instance = new ReportUntil();
            }
            return instance;
        }



        public static void setmWebView(ChromiumWebBrowser mWebView)
        {
            ReportUntil.mWebView = mWebView;
        }

        public void loadImage()
        {
            // No frame has been captured yet: the page shows no image.
            if (MainWindow.ReportImageBytes == null) return;
            String base64 = bitmapToBase64(MainWindow.ReportImageBytes);
            String[] data = {base64};
            json = JSONComm.makeJSONWithFunction("loadRawImage", data);
            mWebView.GetBrowser().MainFrame.EvaluateScriptAsync("loadMTForJSWithJson('" + json + "')", "about:blank");


        }
        public void run()
        {
         
            mWebView.GetBrowser().MainFrame.EvaluateScriptAsync("javascript:loadMTForJSWithJson('" + json + "')", "about:blank");
        }

        public void saveReport(String base64)
        {
            byte[] bitData = base64ToBitmap(base64);


            Bitmap bmp = null;

            try
            {
                MemoryStream ms = new MemoryStream(bitData);
                // Copying into a second Bitmap detaches the image from the stream, which GDI+
                // otherwise needs open for the bitmap's lifetime, so the stream can then be
                // closed.
                Bitmap bitmap = new Bitmap(ms);
                bmp = new Bitmap(bitmap);
                bitmap.Dispose();
                ms.Close();
            }
            catch (Exception e)
            {
            }
            String path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\WirelessUSG\\" + Model.Preset.DefaultPath;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }


            string reportName = "Report";
            // The language preference, default "2", picks the file-name prefix. Any other number
            // keeps "Report", and a non-numeric value makes int.Parse throw.
            if (int.Parse(ZalteTro.ZalteTro.USPreferences.GetInstance().GetString("language", "2")) == 2)
            {
                reportName = "Report";
            }
            else if (int.Parse(ZalteTro.ZalteTro.USPreferences.GetInstance().GetString("language", "2")) == 1)
            {
                reportName = "報告";
            }
            else if (int.Parse(ZalteTro.ZalteTro.USPreferences.GetInstance().GetString("language", "2")) == 0)
            {
                reportName = "报告";
            }


            // Names are the prefix plus yyyyMMdd-HHmmss, so two saves within the same second
            // target the same file.
            String reportPath = path + "\\" + reportName + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".jpg";
            // A decode failure leaves bmp null: the directory may already exist, but no file is
            // saved, no callback fires and the window stays open.
            if (bmp == null) return;
            bmp.Save(reportPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            WirelessUSGCallbackManager.GetInstance().OnSaveReport("OnSaveReport:" + reportPath, Model.Patient.GetInstance().GetPatientJson());
            CloseWindowEventHandler?.Invoke();

           
            


        }


        public static String bitmapToBase64(byte[] bytes)
        {

            return Convert.ToBase64String(bytes);
        }



        public static byte[] base64ToBitmap(String base64Data)
        {
            String split = "base64,";
            // Keeps only the text after the first "base64," marker, whose length is 7, so
            // "data:image/png;base64,AAAA" yields "AAAA".
            char[] arr = base64Data.Substring(base64Data.IndexOf(split) + 7).ToCharArray();
            return Convert.FromBase64CharArray(arr, 0, arr.Length);

        }
    }
}
