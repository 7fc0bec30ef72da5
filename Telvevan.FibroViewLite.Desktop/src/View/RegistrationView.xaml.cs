/*
 * Registration screen that builds its XAML content, keeps the injected view model and hands itself
 * to it through Init so the view model can attach.
 */
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for RegistrationView.xaml
    /// </summary>
    public partial class RegistrationView : UserControl, Core.Presentation.IView
    {
        private RegistrationViewModel _vm;

        public RegistrationView(RegistrationViewModel vm)
        {
            InitializeComponent();
            this._vm = vm;
            vm.Init(this);
        }
    }
}
