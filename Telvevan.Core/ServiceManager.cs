using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Telvevan.Core.Licensing;
using Telvevan.Core.Licensing.License;

namespace Telvevan.Core
{
    /// <summary>
    /// Settings a licence carries in its Version, as JSON.
    /// </summary>
    public class LicensePayload
    {
        public string InstitutionName { get; set; }
        public string InstitutionId { get; set; }
        public bool EnableScores { get; set; }
        public bool EnableUSView { get; set; }
    }

    public class ActivationInfo
    {
        public bool IsActivated { get; set; }
        public FibroViewLiteLicense License { get; set; }
        public string Message { get; set; }
        public string StatusText { get; set; }

        /// <summary>
        /// True when the licence covers the device: its FibroScanDevices list the serial number, or list none.
        /// </summary>
        public bool IsDeviceLicensed(string serialNumber)
        {
            var devices = License?.FibroScanDevices;
            return IsActivated && License != null && (string.IsNullOrWhiteSpace(devices) ||
                devices.Split(',', ';', '|').Any(d => string.Equals(d.Trim(), serialNumber?.Trim(), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class ActivationEventArgs : EventArgs
    {
        public ActivationInfo ActivationInfo { get; set; }
    }

    /// <summary>
    /// Tells whether the product is activated by a licence; on the desktop, also the connection to the service
    /// (Telvevan.FibroViewLite.Client.ClientServiceManager).
    /// </summary>
    public interface IServiceManager
    {
        event EventHandler<ActivationEventArgs> Activated;
        event EventHandler ServiceConnected;
        event EventHandler ServiceDisconnected;

        bool IsConnected { get; }

        Task<ActivationInfo> GetActivationInfoAsync();

        /// <summary>
        /// Hands a licence text to the service; the answer tells whether it activated it.
        /// </summary>
        Task<ActivationInfo> ApplyLicense(string rawLicense);

        /// <summary>
        /// True when the URL answers.
        /// </summary>
        Task<bool> PingAsync(string url);

        /// <summary>
        /// Connects to the service at the URL (http://host:port/) and keeps the connection.
        /// </summary>
        Task Connect(string url);

        /// <summary>
        /// The URL of the connected service, without a closing '/'.
        /// </summary>
        string GetServiceEndpoint();
    }

    /// <summary>
    /// The service's activation: the licence {ConfigRoot}/License.lic checked against the maker's public
    /// certificate; with no licence that passes, the service is not activated.
    /// </summary>
    public class ServiceManager : IServiceManager
    {
        private readonly IServerWorkspace _workspace;
        private readonly byte[] _publicCertificate;
        private string _announcedLicense = JsonConvert.SerializeObject(null);

        public ServiceManager(IServerWorkspace workspace, byte[] publicCertificate)
        {
            _workspace = workspace;
            _publicCertificate = publicCertificate;
        }

        /// <summary>
        /// Raised when the licence found differs from the one last announced (a licence comes, changes or goes).
        /// </summary>
        public event EventHandler<ActivationEventArgs> Activated;

        public Task<ActivationInfo> GetActivationInfoAsync()
        {
            var file = new FileInfo(Path.Combine(_workspace.ConfigRoot.FullName, "License.lic"));
            var result = LicenseValidator.Validate<FibroViewLiteLicense>(file, _publicCertificate);
            var info = new ActivationInfo
            {
                IsActivated = result.IsActivated,
                License = result.License as FibroViewLiteLicense,
                Message = result.Message,
                StatusText = result.StatusText
            };
            var license = JsonConvert.SerializeObject(info.License);
            if (license != Interlocked.Exchange(ref _announcedLicense, license))
                Activated?.Invoke(this, new ActivationEventArgs { ActivationInfo = info });
            return Task.FromResult(info);
        }

        // The desktop's side of the interface: the service is its own end, always there, and connects nowhere.
        public bool IsConnected => true;
        event EventHandler IServiceManager.ServiceConnected { add { } remove { } }
        event EventHandler IServiceManager.ServiceDisconnected { add { } remove { } }
        Task IServiceManager.Connect(string url) => throw new NotSupportedException("The service connects to no service.");
        Task<bool> IServiceManager.PingAsync(string url) => throw new NotSupportedException("The service connects to no service.");
        string IServiceManager.GetServiceEndpoint() => throw new NotSupportedException("The service connects to no service.");
        Task<ActivationInfo> IServiceManager.ApplyLicense(string rawLicense) =>
            throw new NotSupportedException("The service takes licences at its route setlicense.");
    }
}
