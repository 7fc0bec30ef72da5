/*
 * Code-behind for the patient picker control: it builds the XAML content and then hands itself to
 * the injected view model through Init.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// PatientPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class PatientPickerView : UserControl, IView
    {
        public PatientPickerView(PatientPickerViewModel vm)
        {
            InitializeComponent();

            vm.Init(this);
        }
    }
}
