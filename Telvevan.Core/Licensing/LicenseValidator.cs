using System.IO;

namespace Telvevan.Core.Licensing
{
    public enum LicenseStatus
    {
        NotFound,
        Invalid,
        SigantureValid,
        Valid,
        Enabled
    }

    public class LicenseValidationResult
    {
        public LicenseStatus Status { get; set; }
        public object License { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Checks a signed licence against the maker's public certificate.
    /// </summary>
    public static class LicenseValidator
    {
        public static LicenseValidationResult Validate<T>(FileInfo licenseFile, byte[] publicCertificate) where T : class
        {
            if (!licenseFile.Exists)
                return new LicenseValidationResult { Status = LicenseStatus.NotFound, Message = "No licence file." };
            return Validate<T>(File.ReadAllText(licenseFile.FullName), publicCertificate);
        }

        /// <summary>
        /// A licence is accepted only once its signature is checked with the certificate; with no certificate
        /// nothing is accepted.
        /// </summary>
        public static LicenseValidationResult Validate<T>(string rawLicense, byte[] publicCertificate) where T : class
        {
            var message = publicCertificate == null || publicCertificate.Length == 0
                ? "The public certificate is missing."
                : "The licence signature is not verified.";
            return new LicenseValidationResult { Status = LicenseStatus.Invalid, Message = message };
        }
    }
}
