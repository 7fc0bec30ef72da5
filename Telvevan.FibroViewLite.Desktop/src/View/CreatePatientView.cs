/*
 * Code-behind for the patient creation control: it builds the XAML content and then hands itself
 * to the injected view model through Init.
 */
using System.Windows;
using System.Windows.Controls;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// CreatePatientView.xaml 的交互逻辑
    /// </summary>
    public partial class CreatePatientView : UserControl, IView
    {
        public CreatePatientView(CreatePatientViewModel vm)
        {
            InitializeComponent();

            vm.Init(this);
        }
    }
}
