/*
 * Hosts the activation screen; the constructor builds the markup and then hands this control to
 * the injected view model through Init.
 */
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for ActivationView.xaml
    /// </summary>
    public partial class ActivationView : UserControl, IView
    {
        public ActivationView(ActivationViewModel vm)
        {
            InitializeComponent();
            // Called after InitializeComponent, so the view model gets a view whose markup is
            // already built.
            vm.Init(this);
        }
    }
}
