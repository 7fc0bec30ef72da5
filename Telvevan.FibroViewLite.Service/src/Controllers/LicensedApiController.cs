using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.Core.Helpers;
using Telvevan.Core.Licensing;
using Telvevan.Core.Licensing.License;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Controllers
{
    /// <summary>
    /// Controller to handle setting and getting license directly
    /// </summary>
    public class LicensedApiController : ApiControllerBase
    {
        /// <summary>
        /// Static, so one cached result is shared by every controller instance and request for the
        /// life of the process, and SetLicense replaces it for all of them.
        /// </summary>
        private static LicenseValidationResult _license;

        private readonly IServerWorkspace _workspace;

        private readonly string _licPath;

        /// <summary>
        /// Creates new instance of the <see cref="LicensedApiController"/>
        /// </summary>
        /// <param name="container">An <see cref="IServiceContainer"/>instance</param>
        public LicensedApiController(IServiceContainer container) : base(container)
        {
            _workspace = container.Resolve<IServerWorkspace>();
            _licPath = Path.Combine(_workspace.ConfigRoot.FullName, "License.lic");
        }

        /// <summary>
        /// Gets license from disk
        /// </summary>
        /// <returns>License validation result</returns>
        protected LicenseValidationResult GetLicense()
        {
            // The license file is validated again on every call until a result with a valid
            // signature is cached. After that, the cached result is returned and the file is not
            // read.
            if (_license?.Status != LicenseStatus.SigantureValid)
            {
                var embededPublicCert = GetEmbededPublicCert();
                _license = LicenseValidator.Validate<FibroViewLiteLicense>(new FileInfo(_licPath), embededPublicCert);
            }
            return _license;
        }

        /// <summary>
        /// Reads the raw license text from disk
        /// </summary>
        /// <returns>Raw license string, or null when no license file exists</returns>
        protected string GetRawLicense()
        {
            if (!File.Exists(_licPath))
            {
                return null;
            }
            return File.ReadAllText(_licPath);
        }
        
        /// <summary>
        /// Sets license and writes in to disk
        /// </summary>
        /// <param name="rawLicense">Raw license string</param>
        /// <returns>License validation result as result</returns>
        protected LicenseValidationResult SetLicense(string rawLicense)
        {
            var rawText = rawLicense;
            var embededPublicCert = GetEmbededPublicCert();
            var result = LicenseValidator.Validate<FibroViewLiteLicense>(rawText, embededPublicCert);
            // Only a result with a valid signature is written to disk and cached. Any other result
            // is returned to the caller with the file and cache left unchanged.
            if (result?.Status == LicenseStatus.SigantureValid)
            {
                if (File.Exists(_licPath))
                {
                    // The suffix is local time as two-digit year, month, day, hour, minute and
                    // second. Two saves in the same second give the same name, and File.Copy
                    // throws because it does not overwrite.
                    var bakFile = string.Format("{0}.{1:yyMMddHHmmss}.bak", _licPath, DateTime.Now);
                    File.Copy(_licPath, bakFile);
                }
                File.WriteAllText(_licPath, rawText);
                _license = result;
            }
            return result;
        }


        internal static byte[] GetEmbededPublicCert()
        {
            // The certificate comes from the resources of the assembly that defines WebApp, not
            // from the config folder.
            var assembly = Assembly.GetAssembly(typeof(WebApp));
            return ResourceHelper.GetEmbededResourceAsBytes("telvevan_fibroviewlite_public_cert.cer", assembly);
        }
    }
}
