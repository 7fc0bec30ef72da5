/*
 * Fills the settings window from the stored preferences and the shared Preset. On OK it writes the
 * chosen replay frame count, information visibility and language back to both, saves the
 * preferences and shows a message, adding a restart note when the language changed. Cancel closes
 * without storing anything.
 */
using System.Windows;
using System.Windows.Controls;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;

namespace ZalteTro_CS
{
    /// <summary>
    /// Settings: the language (preference "language": 0 simplified Chinese, 1 traditional Chinese,
    /// 2 English, read when the page starts), the number of frames kept for replay and whether the
    /// image information is shown.
    /// </summary>
    public partial class PresetWindow1 : Window
    {
        public PresetWindow1()
        {
            InitializeComponent();
            Title = Properties.Resources.Settings;
            LanguageLabel.Content = Properties.Resources.Language;
            ReplayFramesLabel.Content = Properties.Resources.ReplayFrames;
            ShowInformationLabel.Content = Properties.Resources.ShowInformation;
            RadioButtonOn.Content = Properties.Resources.On;
            RadioButtonOff.Content = Properties.Resources.Off;
            btnOK.Content = Properties.Resources.OK;
            btnCancel.Content = Properties.Resources.Cancel;

            // The combobox index is used as the stored language number, so its items must stay in
            // the order 0, 1, 2 given in the class comment.
            LanguageCombobox.SelectedIndex = int.Parse(USPreferences.GetInstance().GetString("language", "0"));
            // Selects the item whose text equals the current count, e.g. "100" by default; if none
            // matches, nothing is selected and OK keeps the old count.
            foreach (ComboBoxItem item in ReplayFramesCombobox.Items)
            {
                if ((string)item.Content == Preset.GetInstance().ImageMaxAmount.ToString())
                {
                    ReplayFramesCombobox.SelectedItem = item;
                }
            }
            RadioButtonOn.IsChecked = Preset.GetInstance().InfoVisible == Visibility.Visible;
            RadioButtonOff.IsChecked = !RadioButtonOn.IsChecked;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            USPreferences preferences = USPreferences.GetInstance();
            Preset preset = Preset.GetInstance();
            if (ReplayFramesCombobox.SelectedItem != null)
            {
                // The item text is parsed as the count, so every item's content must be digits.
                preset.ImageMaxAmount = int.Parse((string)((ComboBoxItem)ReplayFramesCombobox.SelectedItem).Content);
                preferences.PutInt(Preset.KEY_IMAGE_MAX_AMOUNT, preset.ImageMaxAmount);
            }
            preset.InfoVisible = RadioButtonOn.IsChecked == true ? Visibility.Visible : Visibility.Hidden;
            preferences.PutBoolean(Preset.KEY_INFO_VISIBLE, RadioButtonOn.IsChecked == true);
            // The old language is read before the next line overwrites it; swapping the two lines
            // would always report no change.
            bool languageChanged = LanguageCombobox.SelectedIndex != int.Parse(preferences.GetString("language", "0"));
            preferences.PutInt("language", LanguageCombobox.SelectedIndex);
            preferences.Save();
            MessageBox.Show(languageChanged ? Properties.Resources.SaveSuccess + "\r\n" + Properties.Resources.RestartAndReconnect : Properties.Resources.SaveSuccess, Properties.Resources.Tips);
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
