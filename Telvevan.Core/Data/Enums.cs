using System.ComponentModel;

namespace Telvevan.Core.Data
{
    // Where the service and the desktop use different names for one value, both names are declared with one value.

    public enum Gender
    {
        [Description("Unspecified")] UnSpecified = 0,
        [Description("Male")] Male = 1,
        [Description("Male")] M = Male,
        [Description("Female")] Female = 2,
        [Description("Female")] F = Female,
    }

    /// <summary>Exam type as the FibroScan writes it in its QR code (parsed by name).</summary>
    public enum ExamType
    {
        Liver = 0,
        Spleen = 1,
        SP = Spleen,
    }

    public enum ReportStatus
    {
        NoReport = 0,
        /// <summary>Published by the service; the desktop shows it as a report under validation.</summary>
        Published = 1,
        ValidationInProgress = Published,
        Recalled = 2,
        Exported = 3,
    }

    public enum WorklistStatus
    {
        New = 0,
        /// <summary>Booked (arrival is marked by Active): the desktop creates it as Pending and lists and schedules it as In.</summary>
        Scheduled = 1,
        Schedule = Scheduled,
        Pending = Scheduled,
        In = Scheduled,
        /// <summary>The exam is done and waits for its report.</summary>
        Done = 4,
        Completed = Done,
        ReportWaiting = Done,
        /// <summary>The report is published.</summary>
        Reported = 5,
        ReportReady = Reported,
        ReportRecalled = 6,
        Canceled = 7,
        Cancelled = Canceled,
    }

    public enum PatientType
    {
        Unknown = 0,
        OutPatient = 1,
        InPatient = 2,
        CheckUp = 3,
    }

    /// <summary>Which fields of a worklist an update may create and write.</summary>
    [System.Flags]
    public enum UpdateType
    {
        None = 0,
        CreateOrUpdate = 1,
        Writable = 2,
    }

    /// <summary>Workspace folder a file monitor watches.</summary>
    public enum ExamMonitorType
    {
        Monitoring = 0,
        Content = 1,
        Backup = 2,
        Report = 3,
    }

    /// <summary>Database engine, from config key Server.Db.Type.</summary>
    public enum DbType
    {
        SQLite = 0,
        MySql = 1,
    }
}
