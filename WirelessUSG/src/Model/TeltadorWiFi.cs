/*
 * Bindable entry for one Wi-Fi network in a list, holding its SSID, whether it is selected, and
 * the visibility of its connecting indicator.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalteTro_CS.Model
{
    public class TeltadorWiFi:INotifyPropertyChanged
    {
        private string ssid;
        private bool isSelected;
        private Visibility connecting;
        /// <summary>
        /// Each setter raises this even when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public string SSID
        {
            get => ssid;
            set
            {
                ssid = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SSID"));
            }
        }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
        /// <summary>
        /// Visibility is stored directly, so views can bind it without a converter.
        /// </summary>
        public Visibility Connecting
        {
            get => connecting;
            set
            {
                connecting = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Connecting"));
            }
        }
    }
}
