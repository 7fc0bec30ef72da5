/*
 * Code-behind for the quick worklist creation control: it builds the XAML content and then hands
 * itself to the injected view model through Init.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// QuickCreateWorklistView.xaml 的交互逻辑
    /// </summary>
    public partial class QuickCreateWorklistView : UserControl, IView
    {
        public QuickCreateWorklistView(QuickCreateWorklistViewModel vm)
        {
            InitializeComponent();

            vm.Init(this);
        }
    }
}
