/*
 * Holds one process-wide instance that relays save, image, Wi-Fi and finish notifications to a
 * single registered observer. GetInstance creates the instance lazily under a lock.
 * RegisteObserver replaces any earlier observer, so only the last one registered is notified. Each
 * forwarding method wraps its call in a catch-all, so the caller carries on if the observer throws
 * or if no observer is registered.
 */
using System;
using System.Windows.Media.Imaging;

namespace ZalteTro_CS
{
    /// <summary>  
    /// 单例模式:WirelessUSG对外回调管理.  
    /// </summary>  
    internal sealed class WirelessUSGCallbackManager
    {
        protected static WirelessUSGCallbackManager instance = null;

        protected static object _lock = new object();

        private IWirelessUSGCallbackObserver wirelessUSGCallbackObserver;

        public bool EnableOnImageReceived = false;

        public bool EnableOnTrimmedImageReceived = false;


        public static WirelessUSGCallbackManager GetInstance()
        {
            // The outer check skips the lock once the instance exists; the inner check stops a
            // second thread that waited on the lock from creating another instance.
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new WirelessUSGCallbackManager();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Protected so callers outside the class go through GetInstance.
        /// </summary>
        protected WirelessUSGCallbackManager()
        {

        }

        public void RegisteObserver(IWirelessUSGCallbackObserver observer)
        {
            this.wirelessUSGCallbackObserver = observer;
        }

        /// <summary>
        /// The argument is not compared: whichever observer is registered is cleared.
        /// </summary>
        public void DeregisteObserver(IWirelessUSGCallbackObserver observer)
        {
            this.wirelessUSGCallbackObserver = null;
        }

        public void OnSaveImage(string imagePath, string patient)
        {
            try
            {
                // With no observer registered this throws NullReferenceException, which the catch
                // turns into a silent no-op; the same holds for every forwarding method below.
                wirelessUSGCallbackObserver.OnSaveImage(imagePath, patient);
            }
            catch (System.Exception) { };
        }
        public void OnSaveVideo(string videoPath, string patient)
        {
            try
            {
                wirelessUSGCallbackObserver.OnSaveVideo(videoPath, patient);
            }
            catch (System.Exception) { };
        }

        public void OnSaveReport(string reportPath, string patient)
        {
            try
            {
                wirelessUSGCallbackObserver.OnSaveReport(reportPath, patient);
            }
            catch (System.Exception) { };
        }

        public void OnSaveDcm(string DcmPath, string patient)
        {
            try
            {
                wirelessUSGCallbackObserver.OnSaveDcm(DcmPath, patient);
            }
            catch (System.Exception) { };
        }

        public void OnImageReceived(RenderTargetBitmap bitmapSource)
        {
            try
            {
                wirelessUSGCallbackObserver.OnRealTimeImage(bitmapSource);
            }
            catch (System.Exception) { };
        }

        public void OnTrimmedImageReceived(BitmapSource bitmapSource, double scale)
        {
            try
            {
                wirelessUSGCallbackObserver.OnRealTimeTrimmedImage(bitmapSource, scale);
            }
            catch (System.Exception) { };
        }

        public void OnWifiConnecting()
        {
            try
            {
                wirelessUSGCallbackObserver.OnWifiConnecting();
            }
            catch (System.Exception) { };
        }

        public void OnFinished()
        {
            try
            {
                wirelessUSGCallbackObserver.OnFinish();
            }
            catch (System.Exception) { };
        }
    }
}
