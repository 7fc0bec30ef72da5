/*
 * Code-behind for an exam info control whose constructor only loads its XAML layout and attaches
 * no view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// DashboardExamInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class DashboardExamInfoView : UserControl
    {
        public DashboardExamInfoView()
        {
            InitializeComponent();
        }
    }
}
