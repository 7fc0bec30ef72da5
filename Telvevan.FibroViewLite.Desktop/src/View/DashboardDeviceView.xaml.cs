/*
 * Code-behind for a device dashboard control; its constructor only builds the XAML-defined layout,
 * and no view model is attached in code here.
 */
using Telvevan.Core.Messaging;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// DashboardDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class DashboardDeviceView : UserControl
    {
        public DashboardDeviceView()
        {
            InitializeComponent();
        }
    }
}
