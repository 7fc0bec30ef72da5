/*
 * Code-behind for a statistics control that, once loaded, passes itself to the
 * DashboardStatisticViewModel found in its DataContext so that view model can initialise against
 * this view.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// DashboardStatisticView.xaml 的交互逻辑
    /// </summary>
    public partial class DashboardStatisticView : UserControl, IView
    {
        public DashboardStatisticView()
        {
            InitializeComponent();
            // Init waits for Loaded rather than the constructor, because the DataContext may not
            // be available until the control joins the tree.
            this.Loaded += DashboardView_Loaded;
        }


        private void DashboardView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as DashboardStatisticViewModel;

            // A missing or differently typed DataContext leaves the view uninitialised without
            // error.
            if (vm != null)
            {
                vm.Init(this);
            }            
        }
    }
}
