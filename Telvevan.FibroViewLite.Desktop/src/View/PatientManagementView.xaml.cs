/*
 * Code-behind for the patient list control: it keeps the injected PatientManagementViewModel and
 * forwards two UI events to it, pager page changes to PageIndexChangedCommand, and a click on a
 * Patient-tagged TextBlock to selection followed by EditCommand.
 */
using Telvevan.Core.Data;
using Telvevan.Core.Messaging;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// PatientManagementView.xaml 的交互逻辑
    /// </summary>
    public partial class PatientManagementView : UserControl,IView
    {
        /// <summary>
        /// Kept so the event handlers below can reach the view model after construction.
        /// </summary>
        private PatientManagementViewModel _vm;
        public PatientManagementView(PatientManagementViewModel vm)
        {
            InitializeComponent();
            _vm = vm;
            vm.Init(this);
        }

        private void MessagesPager_PageIndexChanged(object sender, PageIndexChangedEventArgs e)
        {
            // Page changes are dropped while the command is null.
            if (_vm.PageIndexChangedCommand != null)
            {
                _vm.PageIndexChangedCommand.Execute(e);
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Patient comes from the clicked TextBlock's Tag; a non-Patient tag gives null,
            // which is still assigned and passed on.
            var patient = (e.Source as TextBlock).Tag as Patient;
            // Selection is set first, so EditCommand sees the clicked patient as selected.
            this._vm.SelectedPatient = patient;
            this._vm.EditCommand.Execute(patient);
        }
    }
}
