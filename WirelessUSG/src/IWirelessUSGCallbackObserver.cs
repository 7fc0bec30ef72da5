using System.Windows.Media.Imaging;

namespace ZalteTro_CS
{
    /// <summary>
    /// What a host program hears from the scanner (WirelessUSGSetting.RegisterCallback). Paths
    /// come with a prefix ("ImagePath:", "OnSaveVideo:", "OnSaveReport:") and the patient as JSON.
    /// </summary>
    public interface IWirelessUSGCallbackObserver
    {
        void OnSaveImage(string imagePath, string patientjson);
        void OnSaveVideo(string videoPath, string patientjson);
        void OnSaveReport(string reportPath, string patientjson);
        void OnSaveDcm(string dcmPath, string patientjson);
        void OnRealTimeImage(RenderTargetBitmap bitmapSource);
        void OnRealTimeTrimmedImage(BitmapSource bitmapSource, double scale);
        void OnWifiConnecting();
        void OnFinish();
    }
}
