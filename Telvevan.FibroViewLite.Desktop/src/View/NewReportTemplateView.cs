/*
 * Code-behind for the new report template control: it builds the XAML content and then hands
 * itself to the injected view model through Init.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// NewReportTemplateView.xaml 的交互逻辑
    /// </summary>
    public partial class NewReportTemplateView : UserControl, IView
    {
        public NewReportTemplateView(NewReportTemplateViewModel vm)
        {
            InitializeComponent();

            vm.Init(this);
        }
    }
}
