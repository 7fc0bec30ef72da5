/*
 * Maps one FibroScan exam row for Dapper. It stores the device's raw numbers and exposes read-only
 * conversions to kPa and to a birth date. Patient and Worklist are never written; the repository
 * fills them through left joins on PatientId and WorklistUid. Clone copies the row for changes
 * made without touching the original.
 */
using System;
using Dapper.Contrib.Extensions;
using MicroOrm.Dapper.Repositories.Attributes.Joins;

namespace Telvevan.Core.Data
{
    /// <summary>One FibroScan exam (table exam), keyed by the device's exam UID.</summary>
    [Table("exam")]
    public class Exam
    {
        /// <summary>Origin of <see cref="DateOfBirthValue"/>, which counts days from it.</summary>
        public static DateTime _2000 = new DateTime(2000, 1, 1);

        /// <summary>
        /// ExplicitKey tells Dapper.Contrib that the caller supplies ExamUID on insert instead of
        /// the database generating it.
        /// </summary>
        [ExplicitKey]
        public string ExamUID { get; set; }
        public string ESUID { get; set; }
        public string Source { get; set; }
        public DateTimeOffset? Date { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public bool? IsDeleted { get; set; }
        public string DeviceSerialNumber { get; set; }
        public string DeviceModel { get; set; }
        public string InstitutionName { get; set; }
        public ExamType? ExamType { get; set; }
        public ReportStatus? ReportStatus { get; set; }
        public string Comments { get; set; }

        public string PatientId { get; set; }
        public string WorklistUid { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Gender? Gender { get; set; }
        /// <summary>
        /// Days counted from _2000, so 366 gives 2001-01-01 because 2000 is a leap year. Negative
        /// values give dates before 2000.
        /// </summary>
        public int? DateOfBirthValue { get; set; }
        public int? Height { get; set; }
        public int? Weight { get; set; }
        public string ContactNumber { get; set; }

        public string Operator { get; set; }
        public string ReferringPhysician { get; set; }
        public string Indication { get; set; }
        public string ApplyDept { get; set; }
        public string ExamDept { get; set; }
        public string BedCode { get; set; }
        public string InPatientCode { get; set; }
        public string OutPatientCode { get; set; }

        public int? NumberOfMeasureTotal { get; set; }
        public int? NumberOfMeasureValid { get; set; }
        public string ProbeCalibrationStatus { get; set; }
        /// <summary>Median stiffness in tenths of kPa, as the device sends it.</summary>
        public int? StiffnessMedianValue { get; set; }
        /// <summary>
        /// Also tenths of kPa: StiffnessIQR turns 12 into 1.2. Lifted division keeps null as null,
        /// and the same holds for StiffnessMedian, where 73 becomes 7.3.
        /// </summary>
        public int? StiffnessIQRValue { get; set; }
        public double? ShearWaveSpeedMedian { get; set; }
        public int? CAPMedian { get; set; }
        public int? CAPIQR { get; set; }
        public bool? IsEnhancedAlgorithm { get; set; }
        public int? EnhancedCapMean { get; set; }
        public int? EnhancedCapSD { get; set; }
        public int? EnhancedCapProgress { get; set; }
        public bool? HasBModeCaptured { get; set; }
        public int? Ast { get; set; }
        public DateTimeOffset? AstDate { get; set; }
        public double? Fast { get; set; }
        public DateTimeOffset? FastDate { get; set; }
        /// <summary>Report images chosen on the desktop, joined by ';'.</summary>
        public string USImages { get; set; }

        /// <summary>Median stiffness in kPa.</summary>
        public double? StiffnessMedian => StiffnessMedianValue / 10.0;

        /// <summary>Stiffness IQR in kPa.</summary>
        public double? StiffnessIQR => StiffnessIQRValue / 10.0;

        /// <summary>
        /// Null when no day count is stored. Otherwise the count is added to 2000-01-01.
        /// </summary>
        public DateTime? DateOfBirth => DateOfBirthValue.HasValue ? _2000.AddDays(DateOfBirthValue.Value) : (DateTime?)null;

        /// <summary>
        /// Write(false) keeps the joined patient out of inserts and updates. LeftJoin lets the
        /// repository fill it from fsconnect_patient rows whose ID equals PatientId, leaving it
        /// null when none match.
        /// </summary>
        [Write(false)]
        [LeftJoin("fsconnect_patient", nameof(PatientId), nameof(Data.Patient.ID))]
        public Patient Patient { get; set; }

        /// <summary>
        /// Same join rule for the worklist, matched on Uid.
        /// </summary>
        [Write(false)]
        [LeftJoin("fsconnect_worklist", nameof(WorklistUid), nameof(Data.Worklist.Uid))]
        public Worklist Worklist { get; set; }

        /// <summary>
        /// The copy is shallow: the clone shares the same Patient and Worklist objects, while
        /// changes to its own scalar properties leave the original unchanged.
        /// </summary>
        public Exam Clone() => (Exam)MemberwiseClone();
    }
}
