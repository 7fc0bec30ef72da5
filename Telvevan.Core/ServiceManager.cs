using System;
using System.Threading.Tasks;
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
    /// The service's activation: with no validated licence the service is not activated.
    /// </summary>
    public class ServiceManager : IServiceManager
    {
        public event EventHandler<ActivationEventArgs> Activated;

        public Task<ActivationInfo> GetActivationInfoAsync()
        {
            return Task.FromResult(new ActivationInfo { IsActivated = false, StatusText = "Not activated" });
        }
    }
}
