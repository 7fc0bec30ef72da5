/*
 * Code-behind for the patient editing control: the view model arrives through the constructor and
 * receives this view via Init once the XAML elements exist.
 */
using System.Windows;
using System.Windows.Controls;

using Telvevan.FibroViewLite.Desktop.View;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.Core.Messaging;
using Telvevan.Core.Presentation;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// EditPatientView.xaml 的交互逻辑
    /// </summary>
    public partial class EditPatientView : UserControl, IView
    {
        public EditPatientView(EditPatientViewModel vm)
        {
            InitializeComponent();
            // Init follows InitializeComponent, so named elements already exist when the view
            // model gets the view.
            vm.Init(this);
        }
    }
}
