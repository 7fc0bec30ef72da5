/*
 * Code-behind for the new-appointment control, which shares the AppointmentViewModel type with
 * MakeAppointmentView and passes itself to it through Init after loading its XAML.
 */
using Telvevan.Core.Messaging;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    public partial class NewAppointmentView : UserControl, IView
    {
        public NewAppointmentView(AppointmentViewModel vm)
        {
            InitializeComponent();
            vm.Init(this);
        }
    }
}
