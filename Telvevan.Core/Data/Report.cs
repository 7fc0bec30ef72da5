using System;
using Dapper.Contrib.Extensions;

namespace Telvevan.Core.Data
{
    /// <summary>A published exam report (table fsconnect_report); the file itself lies in the report folder.</summary>
    [Table("fsconnect_report")]
    public class Report
    {
        [Key]
        public int ID { get; set; }
        public string ExamId { get; set; }
        public string PatientId { get; set; }
        /// <summary>File extension with its dot, e.g. ".pdf".</summary>
        public string Format { get; set; }
        public string Path { get; set; }
        public ReportStatus? Status { get; set; }
        public DateTimeOffset? CreatedAt { get; set; }
        public bool? IsDeleted { get; set; }

        /// <summary>The report file as sent by the desktop; not stored in the table.</summary>
        [Write(false)]
        public byte[] ReportBinary { get; set; }

        [Write(false)]
        public Exam Exam { get; set; }

        [Write(false)]
        public Patient Patient { get; set; }

        /// <summary>A new unique name for the report file.</summary>
        public string NewHashId() => Guid.NewGuid().ToString("N");
    }
}
