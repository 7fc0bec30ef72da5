using System.ComponentModel;
using System.Windows;
using ZalteTro.ZalteTro;

namespace ZalteTro_CS.Model
{
    /// <summary>
    /// Display settings shared by the page and the viewers: whether the patient and image
    /// information are shown, how strong the information is drawn, how many frames the clip keeps,
    /// and the folder (under WirelessUSG) where images, videos and reports are saved.
    /// </summary>
    public class Preset : INotifyPropertyChanged
    {
        public const string KEY_IMAGE_MAX_AMOUNT = "IMAGE_MAX_AMOUNT";
        public const string KEY_INFO_VISIBLE = "INFO_VISIBLE";

        private static Preset instance;

        /// <summary>
        /// Set by WirelessUSGSetting.SetDefaultPath; empty saves straight into WirelessUSG.
        /// </summary>
        public static string DefaultPath = "";

        private Visibility patientVisible = Visibility.Visible;
        private Visibility infoVisible = Visibility.Visible;
        private double stackpanelOpacity = 1.0;
        private int imageMaxAmount;

        public event PropertyChangedEventHandler PropertyChanged;

        private Preset()
        {
            USPreferences preferences = USPreferences.GetInstance();
            imageMaxAmount = preferences.GetInt(KEY_IMAGE_MAX_AMOUNT, 100);
            infoVisible = preferences.GetBoolean(KEY_INFO_VISIBLE, true) ? Visibility.Visible : Visibility.Hidden;
        }

        public static Preset GetInstance()
        {
            if (instance == null)
            {
                instance = new Preset();
            }
            return instance;
        }

        public Visibility PatientVisible
        {
            get => patientVisible;
            set
            {
                patientVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PatientVisible"));
            }
        }

        public Visibility InfoVisible
        {
            get => infoVisible;
            set
            {
                infoVisible = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InfoVisible"));
            }
        }

        public double StackpanelOpacity
        {
            get => stackpanelOpacity;
            set
            {
                stackpanelOpacity = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StackpanelOpacity"));
            }
        }

        /// <summary>
        /// Frames kept for replay; the oldest is dropped beyond it.
        /// </summary>
        public int ImageMaxAmount
        {
            get => imageMaxAmount;
            set
            {
                imageMaxAmount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ImageMaxAmount"));
            }
        }
    }
}
