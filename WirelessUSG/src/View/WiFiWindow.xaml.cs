using ManagedWifi;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;

namespace ZalteTro_CS.View
{
    /// <summary>
    /// The WiFi networks in range, the probe's network first among them; choosing one and Select
    /// joins it, and a probe's network makes its probe the one used.
    /// </summary>
    public partial class WiFiWindow : Window
    {
        private readonly WifiAdapter wifi = new WifiAdapter();
        private readonly ObservableCollection<TeltadorWiFi> networks = new ObservableCollection<TeltadorWiFi>();

        public WiFiWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.Settings;
            ChannelLabel.Content = Properties.Resources.WiFiChannel;
            btnSelect.Content = Properties.Resources.Select;
            btnClose.Content = Properties.Resources.Close;
            NetworkList.ItemsSource = networks;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            USProbe probe = USManager.GetInstance(null).GetCurrentProbe();
            StateLabel.Content = probe != null ? Properties.Resources.ConnectedToDevice + ": " + probe.probeSSID : Properties.Resources.WiFiDisconnect;
            // False sorts before true, so the probe's network comes first. OrderBy is stable, so
            // the rest keep scan order, and with no probe nothing moves.
            foreach (string ssid in wifi.ScanNetworks().OrderBy(ssid => probe == null || ssid != probe.probeSSID))
            {
                networks.Add(new TeltadorWiFi() { SSID = ssid, IsSelected = probe != null && ssid == probe.probeSSID, Connecting = Visibility.Hidden });
            }
        }

        private void NetworkList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (TeltadorWiFi network in networks)
            {
                // Select reads IsSelected, not SelectedItem, so the probe's network counts as
                // chosen before any click. This keeps only the clicked row flagged.
                network.IsSelected = network == NetworkList.SelectedItem;
            }
        }

        private async void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            TeltadorWiFi network = networks.FirstOrDefault(n => n.IsSelected);
            if (network == null)
            {
                return;
            }
            network.Connecting = Visibility.Visible;
            // Stays disabled until the attempt ends, so only one connect runs at a time.
            btnSelect.IsEnabled = false;
            WirelessUSGCallbackManager.GetInstance().OnWifiConnecting();
            // The connect runs off the UI thread. The await resumes on it, so the lines below may
            // touch controls.
            bool connected = await Task.Run(() => USManager.GetInstance(null).ConnectNetwork(network.SSID));
            network.Connecting = Visibility.Hidden;
            btnSelect.IsEnabled = true;
            StateLabel.Content = connected ? Properties.Resources.ConnectedToDevice + ": " + network.SSID : Properties.Resources.WifiConnectFailed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
