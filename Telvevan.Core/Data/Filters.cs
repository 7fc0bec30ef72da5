using System;

namespace Telvevan.Core.Data
{
    /// <summary>Search of exams by name, patient code and exam UID (each a substring, empty ones ignored).</summary>
    public class ExamFilter
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string ExamUID { get; set; }
    }

    /// <summary>Search of patients by name and code for paged queries.</summary>
    public class PatientFilter
    {
        public string PatientName { get; set; }
        public string PatientCode { get; set; }
    }

    public class TimeRange
    {
        public DateTimeOffset? From { get; set; }
        public DateTimeOffset? To { get; set; }
    }

    /// <summary>A named period of the worklist.</summary>
    public class WorklistFilter
    {
        public string Label { get; set; }
        public TimeRange TimeRange { get; set; }
    }

    /// <summary>Number of exams on one day.</summary>
    public class ExamStatistic
    {
        public DateTime ExamDate { get; set; }
        public int ExamCount { get; set; }
    }

    /// <summary>The values of an exam that the history chart of a patient shows.</summary>
    public class ExamBasic
    {
        public string ExamUID { get; set; }
        public string PatientId { get; set; }
        public DateTimeOffset? Date { get; set; }
        /// <summary>The enhanced CAP mean for enhanced exams, else the CAP median.</summary>
        public int? CAP { get; set; }
        /// <summary>Median stiffness in tenths of kPa.</summary>
        public int? StiffnessMedianValue { get; set; }
        public string WorklistUid { get; set; }
        public ExamType? ExamType { get; set; }

        /// <summary>Median stiffness in kPa.</summary>
        public double? StiffnessMedian => StiffnessMedianValue / 10.0;
    }
}
