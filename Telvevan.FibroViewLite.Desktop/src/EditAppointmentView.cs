namespace Telvevan.FibroViewLite.Desktop
{
    /// <summary>
    /// How the appointment dialog (AppointmentViewModel) is opened for an existing worklist entry.
    /// </summary>
    public static class EditAppointmentView
    {
        public enum OperationType
        {
            /// <summary>A new appointment for a patient whose exam is done.</summary>
            Recheck = 1,
            /// <summary>The entry's fields are edited.</summary>
            Amend = 2,
            /// <summary>The patient arrives without a device: the entry is edited to choose one.</summary>
            AmendForEmitter = 3,
        }
    }
}
