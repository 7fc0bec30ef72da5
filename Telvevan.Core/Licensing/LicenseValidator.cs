using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Telvevan.Core.Licensing
{
    public enum LicenseStatus
    {
        NotFound,
        Invalid,

        /// <summary>
        /// The signature is the maker's: the licence is valid and what it grants is enabled. Callers test it under
        /// each of these names (to save it, to apply it, to open the data), which mean the same.
        /// </summary>
        SigantureValid,
        Valid = SigantureValid,
        Enabled = SigantureValid
    }

    /// <summary>
    /// The outcome of a check. Its JSON reads as an <see cref="ActivationInfo"/> too (IsActivated, License,
    /// Message, StatusText), as the desktop reads the service's answers.
    /// </summary>
    public class LicenseValidationResult
    {
        public LicenseStatus Status { get; set; }
        public object License { get; set; }
        public string Message { get; set; }
        public bool IsActivated => Status == LicenseStatus.Enabled && License != null;
        public string StatusText => Status.ToString();
    }

    /// <summary>
    /// Checks a signed licence against the maker's public certificate.
    /// <para>A licence (the file License.lic, or the text posted to the service) is two Base64 texts joined by a
    /// dot, white space anywhere ignored:</para>
    /// <code>Base64(licence as UTF-8 JSON) "." Base64(signature)</code>
    /// <para>The JSON holds the licence's fields (for FibroViewLite: IssueTo, Version, FibroScanDevices, Modules,
    /// RecoveryCode). The signature is RSA, PKCS#1 v1.5 with SHA-256, over the JSON's bytes, checked with the public
    /// key of the certificate (X.509). No certificate, no signature or one that does not match refuses the licence.</para>
    /// </summary>
    public static class LicenseValidator
    {
        public static LicenseValidationResult Validate<T>(FileInfo licenseFile, byte[] publicCertificate) where T : class
        {
            if (!licenseFile.Exists)
                return new LicenseValidationResult { Status = LicenseStatus.NotFound, Message = "No licence file." };
            return Validate<T>(File.ReadAllText(licenseFile.FullName), publicCertificate);
        }

        public static LicenseValidationResult Validate<T>(string rawLicense, byte[] publicCertificate) where T : class
        {
            if (publicCertificate == null || publicCertificate.Length == 0)
                return Refused(LicenseStatus.Invalid, "The public certificate is missing.");
            if (string.IsNullOrWhiteSpace(rawLicense))
                return Refused(LicenseStatus.NotFound, "No licence.");
            var parts = Regex.Replace(rawLicense, @"\s", "").Split('.');
            if (parts.Length != 2)
                return Refused(LicenseStatus.Invalid, "The licence is not signed.");
            try
            {
                var payload = Convert.FromBase64String(parts[0]);
                var signature = Convert.FromBase64String(parts[1]);
                using (var certificate = new X509Certificate2(publicCertificate))
                using (var key = certificate.GetRSAPublicKey())
                {
                    if (key == null || !key.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return Refused(LicenseStatus.Invalid, "The licence's signature does not match the certificate.");
                }
                var license = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(payload));
                if (license == null)
                    return Refused(LicenseStatus.Invalid, "The licence is empty.");
                return new LicenseValidationResult { Status = LicenseStatus.Valid, License = license, Message = "The licence is valid." };
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException)
            {
                return Refused(LicenseStatus.Invalid, "The licence cannot be read: " + e.Message);
            }
        }

        private static LicenseValidationResult Refused(LicenseStatus status, string message)
        {
            return new LicenseValidationResult { Status = status, Message = message };
        }
    }
}
