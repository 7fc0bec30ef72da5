/*
 * Maps one row of the patient table through Dapper.Contrib, keyed by ID, and adds values computed
 * for display: a full name, the gender's description and an age in whole years.
 */
using System;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Helpers;

namespace Telvevan.Core.Data
{
    /// <summary>A patient (table fsconnect_patient).</summary>
    [Table("fsconnect_patient")]
    public class Patient
    {
        [Key]
        public int ID { get; set; }
        public string Code { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Gender? Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public double? Height { get; set; }
        public double? Weight { get; set; }
        public string Contact { get; set; }
        public string Doctor { get; set; }
        public string AeraCode { get; set; }
        public string HospitalCardNo { get; set; }
        public string CheckupPatientNo { get; set; }
        public string ESCloudID { get; set; }
        public string ESPass { get; set; }
        public string DsPatientUid { get; set; }
        public string DicomPatientUid { get; set; }
        public string LongDataField { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTimeOffset? Ts { get; set; }

        /// <summary>
        /// Family name comes first, and the spare space is trimmed when one part is missing: "Li"
        /// and "Wei" give "Li Wei", and a null LastName with "Wei" gives "Wei".
        /// </summary>
        public string FullName => (LastName + " " + FirstName).Trim();

        public string DisplayGender => GetDisplayGender();

        /// <summary>The [Description] of the gender, or null when none is set.</summary>
        public string GetDisplayGender() => Gender?.GetDescription();

        /// <summary>Age in whole years on today's date, or null without a birth date.</summary>
        public string GetAge()
        {
            if (!DateOfBirth.HasValue) return null;
            var birth = DateOfBirth.Value.LocalDateTime.Date;
            var now = DateTime.UtcNow.Date;
            var age = now.Year - birth.Year;
            // A year is taken off when this year's birthday has not come yet. Born on 15 June and
            // checked on 10 June of a year 44 later, this gives 43.
            if (now.Month < birth.Month || (now.Month == birth.Month && now.Day < birth.Day))
                age -= 1;
            return age.ToString();
        }

        /// <summary>
        /// A shallow copy: changing a property on the copy does not change the original, but both
        /// start out referring to the same string values.
        /// </summary>
        public Patient Clone() => (Patient)MemberwiseClone();
    }
}
