using System;
using System.IO;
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
    }

    public class ActivationEventArgs : EventArgs
    {
        public ActivationInfo ActivationInfo { get; set; }
    }

    /// <summary>
    /// Tells whether the product is activated by a licence.
    /// </summary>
    public interface IServiceManager
    {
        event EventHandler<ActivationEventArgs> Activated;

        Task<ActivationInfo> GetActivationInfoAsync();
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
    }
}
