/*
 * Maps one row of the worklist table. The row is keyed by a Uid string that the caller supplies
 * rather than the database, and it links to the patient's row through PatientId.
 */
using System;
using Dapper.Contrib.Extensions;
using MicroOrm.Dapper.Repositories.Attributes.Joins;

namespace Telvevan.Core.Data
{
    /// <summary>An appointment or HIS order for an exam (table fsconnect_worklist).</summary>
    [Table("fsconnect_worklist")]
    public class Worklist
    {
        /// <summary>
        /// With ExplicitKey, Dapper.Contrib writes this value on insert and uses it to find the row
        /// on update, so it must be set before InsertAsync runs.
        /// </summary>
        [ExplicitKey]
        public string Uid { get; set; }
        public int? PatientId { get; set; }
        public string ExamUid { get; set; }
        public WorklistStatus? Status { get; set; }
        public bool? Active { get; set; }
        public bool? IsArrived { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTimeOffset? Ts { get; set; }
        public DateTimeOffset? TimeBegin { get; set; }
        public DateTimeOffset? TimeArrival { get; set; }
        public DateTimeOffset? TimeEnd { get; set; }
        /// <summary>Serial numbers of the devices the exam may run on.</summary>
        public string TargetDevice { get; set; }
        public int? PatientType { get; set; }
        public string ExamTypeCode { get; set; }
        public string ExamTypeName { get; set; }
        public string ApplyDeptCode { get; set; }
        public string ApplyDeptName { get; set; }
        public string ApplyDocName { get; set; }
        public string ApplyDocNo { get; set; }
        public string OpDeptCode { get; set; }
        public string OpDeptName { get; set; }
        public string OperatorName { get; set; }
        public string OperatorNo { get; set; }
        public string BedNo { get; set; }
        public string InPatientNo { get; set; }
        public string OutPatientNo { get; set; }
        public string CheckupPatientNo { get; set; }
        public string CheckinNo { get; set; }
        public string Comment { get; set; }
        public string DataField1 { get; set; }
        public string DataField2 { get; set; }
        public string EmrMessageId { get; set; }
        public string EsCloudWorklistId { get; set; }
        public string MessageId { get; set; }
        public string Indication { get; set; }
        public string Origin { get; set; }
        public string SendingApplication { get; set; }

        /// <summary>
        /// Write(false) keeps the patient out of inserts and updates of the worklist table.
        /// LeftJoin lets MicroOrm.Dapper.Repositories fill the patient from fsconnect_patient,
        /// where PatientId equals the patient's ID, when a query asks for that join.
        /// </summary>
        [Write(false)]
        [LeftJoin("fsconnect_patient", nameof(PatientId), nameof(Data.Patient.ID))]
        public Patient Patient { get; set; }
    }
}
