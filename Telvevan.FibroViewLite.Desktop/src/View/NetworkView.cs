/*
 * Code-behind for the network control: it builds the XAML content and then hands itself to the
 * injected view model through Init.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// NetworkView.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkView : UserControl, IView
    {
        public NetworkView(NetworkViewModel vm)
        {
            InitializeComponent();

            vm.Init(this);
        }
    }
}
