/*
 * Defines two MessagePack layouts for patient, exam and measurement fields. Each MessagePackMember
 * number fixes a member's position in the encoded data, so data written with one class reads back
 * correctly only with that class, and renumbering a member breaks data already encoded. Both
 * classes agree on positions 0 to 17; after that EsQRCodeV3 inserts three enhanced CAP values and
 * an IsEnhancedAlgorithm flag, so the shared later members carry different numbers.
 */
using MsgPack.Serialization;


namespace Telvevan.FibroViewLite.Service
{
    /// <summary>
    /// Holds 31 members numbered 0 to 30 with no gaps; a new member must take an unused number.
    /// </summary>
    public class EsQRCodeV3
    {
        [MessagePackMember(0)]
        public string FirstName { get; set; }

        [MessagePackMember(1)]
        public string LastName { get; set; }

        [MessagePackMember(2)]
        public int? BirthDate { get; set; }

        [MessagePackMember(3)]
        public char? Gender { get; set; }

        [MessagePackMember(4)]
        public string Code { get; set; }

        [MessagePackMember(5)]
        public string StudyCode { get; set; }

        [MessagePackMember(6)]
        public string PatientCode { get; set; }

        [MessagePackMember(7)]
        public string ExamUID { get; set; }

        [MessagePackMember(8)]
        public int? Height { get; set; }

        [MessagePackMember(9)]
        public int? Weight { get; set; }

        [MessagePackMember(10)]
        public string Indication { get; set; }

        [MessagePackMember(11)]
        public string Operator { get; set; }

        [MessagePackMember(12)]
        public string RefPhysician { get; set; }

        [MessagePackMember(13)]
        public string ExamType { get; set; }

        [MessagePackMember(14)]
        public int? StiffMedian { get; set; }

        [MessagePackMember(15)]
        public int? StiffIQR { get; set; }

        [MessagePackMember(16)]
        public int? CapMedian { get; set; }

        [MessagePackMember(17)]
        public int? CapIQR { get; set; }

        /// <summary>
        /// Positions 18 to 20 hold the enhanced CAP values here, while EsQRCode puts SwSpeedMedian
        /// at 18, so reading one layout's data with the other class fills the wrong properties.
        /// </summary>
        [MessagePackMember(18)]
        public int? EnhancedCapMean { get; set; }

        [MessagePackMember(19)]
        public int? EnhancedCapSD { get; set; }

        [MessagePackMember(20)]
        public int? EnhancedCapProgress { get; set; }

        [MessagePackMember(21)]
        public int? SwSpeedMedian { get; set; }

        [MessagePackMember(22)]
        public int? TotalMeasureNum { get; set; }

        [MessagePackMember(23)]
        public int? ValidMeasureNum { get; set; }

        /// <summary>
        /// DeviceModel is the only non-nullable member in either class, so it cannot represent
        /// absence: an unset value is the char default, not null.
        /// </summary>
        [MessagePackMember(24)]
        public char DeviceModel { get; set; }

        [MessagePackMember(25)]
        public string Inistitution { get; set; }

        [MessagePackMember(26)]
        public bool? IsDataAnonymous { get; set; }

        [MessagePackMember(27)]
        public bool? IsCapEnabled { get; set; }

        /// <summary>
        /// IsEnhancedAlgorithm has no counterpart in EsQRCode, which is why IsProbleCalibrated is
        /// 29 here and 25 there.
        /// </summary>
        [MessagePackMember(28)]
        public bool? IsEnhancedAlgorithm { get; set; }

        [MessagePackMember(29)]
        public bool? IsProbleCalibrated { get; set; }

        [MessagePackMember(30)]
        public string SoftwareVersion { get; set; }
    }

    /// <summary>
    /// Holds 27 members numbered 0 to 26; from 18 on it carries the same fields as EsQRCodeV3 minus
    /// the four enhanced ones, each moved to a lower number.
    /// </summary>
    public class EsQRCode
    {
        [MessagePackMember(0)]
        public string FirstName { get; set; }

        [MessagePackMember(1)]
        public string LastName { get; set; }

        [MessagePackMember(2)]
        public int? BirthDate { get; set; }

        [MessagePackMember(3)]
        public char? Gender { get; set; }

        [MessagePackMember(4)]
        public string Code { get; set; }

        [MessagePackMember(5)]
        public string StudyCode { get; set; }

        [MessagePackMember(6)]
        public string PatientCode { get; set; }

        [MessagePackMember(7)]
        public string ExamUID { get; set; }

        [MessagePackMember(8)]
        public int? Height { get; set; }

        [MessagePackMember(9)]
        public int? Weight { get; set; }

        [MessagePackMember(10)]
        public string Indication { get; set; }

        [MessagePackMember(11)]
        public string Operator { get; set; }

        [MessagePackMember(12)]
        public string RefPhysician { get; set; }

        [MessagePackMember(13)]
        public string ExamType { get; set; }

        [MessagePackMember(14)]
        public int? StiffMedian { get; set; }

        [MessagePackMember(15)]
        public int? StiffIQR { get; set; }

        [MessagePackMember(16)]
        public int? CapMedian { get; set; }

        [MessagePackMember(17)]
        public int? CapIQR { get; set; }

        [MessagePackMember(18)]
        public int? SwSpeedMedian { get; set; }

        [MessagePackMember(19)]
        public int? TotalMeasureNum { get; set; }

        [MessagePackMember(20)]
        public int? ValidMeasureNum { get; set; }

        [MessagePackMember(21)]
        public char DeviceModel { get; set; }

        [MessagePackMember(22)]
        public string Inistitution { get; set; }

        [MessagePackMember(23)]
        public bool? IsDataAnonymous { get; set; }

        [MessagePackMember(24)]
        public bool? IsCapEnabled { get; set; }

        [MessagePackMember(25)]
        public bool? IsProbleCalibrated { get; set; }

        [MessagePackMember(26)]
        public string SoftwareVersion { get; set; }
    }

}
