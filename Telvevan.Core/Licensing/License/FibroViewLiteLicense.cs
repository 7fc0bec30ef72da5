namespace Telvevan.Core.Licensing.License
{
    /// <summary>
    /// What a FibroViewLite licence grants.
    /// </summary>
    public class FibroViewLiteLicense
    {
        public string IssueTo { get; set; }

        /// <summary>
        /// A version, or a <see cref="LicensePayload"/> in JSON.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Serial numbers of the licensed devices, comma separated; empty allows all.
        /// </summary>
        public string FibroScanDevices { get; set; }

        public string[] Modules { get; set; }

        public string RecoveryCode { get; set; }
    }
}
