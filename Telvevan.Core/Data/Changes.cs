using System;

namespace Telvevan.Core.Data
{
    /// <summary>What happened to an exam, as the service notifies it to its clients and plugins.</summary>
    public class ExamChange
    {
        // The service and the desktop name the same change differently; such names share a value.
        public enum ExamChangeType
        {
            Added = 0,
            Created = Added,
            NewExam = Added,
            Updated = 1,
            NewMeasuremnts = Updated,
            Deleted = 2,
            PatientAssigned = 3,
            Assigned = PatientAssigned,
            ReportPublished = 4,
            Published = ReportPublished,
        }

        public ExamChangeType Type { get; set; }
        public Exam Exam { get; set; }
        public string ExamUID { get; set; }
        public int? PatientId { get; set; }
        /// <summary>Viewer link of a published report, e.g. "/reportviewer?reportId=42".</summary>
        public string ReportUrl { get; set; }
    }

    public class ExamEventArgs : EventArgs
    {
        public ExamChange ExamChange { get; set; }
    }

    /// <summary>What happened to a worklist entry.</summary>
    public class WorklistChange
    {
        public enum WorklistChangedType
        {
            New = 0,
            Arrived = 1,
            Received = 2,
            Deleted = 3,
            UnWorklist = 4,
            ActiveChanged = 5,
            ReportReleased = 6,
            ReportReady = ReportReleased,
            ReportRecalled = 7,
        }

        public WorklistChangedType Type { get; set; }
        public string UID { get; set; }
    }

    public class WorklistEventArgs : EventArgs
    {
        public WorklistChange Change { get; set; }
    }
}
