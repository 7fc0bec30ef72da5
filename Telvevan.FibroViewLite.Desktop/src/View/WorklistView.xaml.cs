/*
 * Worklist screen built around a Telerik schedule view. It replaces the schedule's built-in
 * appointment dialog with the view model's appointment commands. It also turns check box touches
 * into Click events, opens worklist editing when a text block is clicked, and focuses tbPatientUid
 * once it has loaded. The constructor stores the view model and gives it the view through Init,
 * and every handler reaches the view model through that field.
 */
using System;
using Telerik.Windows.Controls;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.FibroViewLite.Client;
using System.Windows.Controls;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.View
{
    /// <summary>
    /// Interaction logic for WorklistView.xaml
    /// </summary>
    public partial class WorklistView : UserControl, Core.Presentation.IView
    {
		#region Variables Declaration
        private WorklistViewModel _vm;
		#endregion
        
        #region Constructors
        public WorklistView(WorklistViewModel vm)
        {
            InitializeComponent();
            this._vm = vm;
            vm.Init(this);
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Runs for each dialog the schedule view opens; only appointment dialogs are handled here,
        /// and any other dialog opens as usual.
        /// </summary>
        private void RadScheduleView_ShowDialog(object sender, ShowDialogEventArgs e)
        {
            var dialog = e.DialogViewModel as AppointmentDialogViewModel;
            if (dialog != null)
            {
                var apmt = dialog.Occurrence?.Appointment;
                // A start date before today only shows a warning. A null appointment compares as
                // false and falls to the else branch, where the cast gives null and no command
                // runs.
                if (apmt?.Start.Date < DateTime.Today)
                {
                   _vm?.ShowNotification(Core.Presentation.NotificationType.Warning, "只能预约今天及以后的检查.");
                }
                else
                {
                    var newApmt = apmt as ExamAppointment;
                    if (newApmt != null)
                    {
                        //Test if existing appointment else create new one
                        if (newApmt.Worklist == null)
                        {
                            //New Appointment Dialog
                            _vm?.NewAppointmentCommand?.Execute(newApmt.Copy());
                        }
                        else
                        {
                            //Existing Appointment => generate copy and copy worklist
                            var copy = new ExamAppointment() { Worklist = newApmt.Worklist };
                            // The copy keeps the original Worklist and takes the other values
                            // through CopyFrom, so the command receives a new object rather than
                            // the one shown in the schedule.
                            copy.CopyFrom(newApmt);
                            _vm?.MakeAppointmentCommand?.Execute(copy);
                        }
                    }
                }
                // Cancelling suppresses the schedule view's own dialog in every appointment-dialog
                // case, including the warning path.
                e.Cancel = true;
            }
        }

        private void CheckBox_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            e.Handled = true;
            (sender as CheckBox).RaiseEvent(new RoutedEventArgs(CheckBox.ClickEvent));
        }
        #endregion

        private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends the view model's currently selected worklist to the edit command.
            _vm?.EditWorklistCommand.Execute(_vm.SelectedWorklist);
        }

        private void RadWatermarkTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at ApplicationIdle priority so that it runs after higher-priority
            // dispatcher work, such as layout and rendering, has finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbPatientUid.Focus();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }
    }

}
