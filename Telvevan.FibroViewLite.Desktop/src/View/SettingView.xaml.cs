/*
 * Settings screen that builds its XAML and then binds itself to the injected view model through
 * Init, and turns touches on check boxes into Click events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for SettingView.xaml
    /// </summary>
    public partial class SettingView : UserControl, Core.Presentation.IView
    {
        public SettingView(SettingViewModel viewmodel)
        {
            this.InitializeComponent();
            viewmodel.Init(this);
        }

        /// <summary>
        /// Marks the touch handled so it stops routing further, then raises the Click routed event
        /// on the check box so its Click handlers run on touch.
        /// </summary>
        private void CheckBox_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            (sender as CheckBox).RaiseEvent(new RoutedEventArgs(CheckBox.ClickEvent));
        }
    }
}
