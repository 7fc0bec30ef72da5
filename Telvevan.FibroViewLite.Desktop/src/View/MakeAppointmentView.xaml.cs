/*
 * Code-behind for the appointment-making control, built around an AppointmentViewModel passed to
 * the constructor and given this view via Init after InitializeComponent.
 */
using Telvevan.Core.Messaging;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// MakeAppointmentView.xaml 的交互逻辑
    /// </summary>
    public partial class MakeAppointmentView : UserControl, IView
    {
        public MakeAppointmentView(AppointmentViewModel vm)
        {
            InitializeComponent();
            // The same AppointmentViewModel type also drives NewAppointmentView, so Init receives
            // whichever view constructed it.
            vm.Init(this);
        }
    }
}
