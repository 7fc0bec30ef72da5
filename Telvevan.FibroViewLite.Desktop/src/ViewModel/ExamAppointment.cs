/*
 * Extends the schedule view's appointment type so each calendar entry also carries a worklist
 * record.
 */
using Telerik.Windows.Controls.ScheduleView;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ExamAppointment : Appointment
    {
        /// <summary>
        /// 用于承载当天App的实体
        /// </summary>
        public Telvevan.Core.Data.Worklist Worklist { get; set; }
    }
}
