/*
 * Code-behind for the login control; the constructor takes a LoginViewModel and hands it this view
 * through Init once the layout is initialised.
 */
using System.Windows;
using System.Windows.Controls;

using Telvevan.FibroViewLite.Desktop.View;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.Core.Presentation;
using System.Windows.Media.Effects;
using Telvevan.Core.Messaging;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// LoginView.xaml 的交互逻辑
    /// </summary>
    public partial class LoginView : UserControl, IView
    {
        public LoginView(LoginViewModel vm)
        {
            InitializeComponent();
            // No field keeps vm, so this view cannot call back into the view model itself.
            vm.Init(this);
        }
    }
}
