/*
 * Serves anonymous HTTP endpoints for a liveness check, assembly metadata and license handling,
 * and each action turns any exception into the inherited Error result. License reads and writes go
 * through members inherited from LicensedApiController. When a posted license comes back valid,
 * SetLicense fires the WebLicense plugin event. If the license's Version text is a JSON payload,
 * it also copies institution and feature-permission values into the configuration resolved in the
 * constructor and saves it.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Reflection;
using Telvevan.Core;
using Telvevan.Core.Licensing;
using Telvevan.Core.Licensing.License;
using Telvevan.FibroViewLite.DS;
using System.Resources;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.Core.Data;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace Telvevan.FibroViewLite.Controllers
{
    /// <summary>
    /// GetLicense, GetRawLicense, SetLicense(string), Error and _log are called here without being
    /// defined, so they come from LicensedApiController.
    /// </summary>
    public class AppApiController : LicensedApiController
    {
        IPluginManager _pluginManager;
        private Core.IConfiguration _config;
        public AppApiController(IServiceContainer serviceContainer,IPluginManager pluginManager) : base(serviceContainer)
        {
            _pluginManager = pluginManager;
            // The configuration is resolved once per controller instance and shared by every
            // SetValue and Save call in SetLicense.
            _config = serviceContainer.Resolve<Core.IConfiguration>();
        }

        /// <summary>
        /// Accepts both GET and POST with no authentication and always answers with the same text,
        /// so a client can use it as a reachability probe.
        /// </summary>
        [HttpGet]
        [HttpPost]
        [AllowAnonymous]
        public IHttpActionResult Ping()
        {
            return Ok("Welcome"); 
        }

        [HttpGet]
        [AllowAnonymous]
        public IHttpActionResult GetAppInfo()
        {
            try
            {
                // Metadata comes from the assembly that defines WebApp, whichever assembly holds
                // this controller.
                var assembly = Assembly.GetAssembly(typeof(WebApp));
                // A missing attribute yields a null field through ?. instead of throwing;
                // AllowedFeatures is always an empty array here.
                var info = new
                {
                    AsmTitle = GetAssemblyAttribute<AssemblyTitleAttribute>(assembly)?.Title,
                    AsmDescription = GetAssemblyAttribute<AssemblyDescriptionAttribute>(assembly)?.Description,
                    Manufacturer = GetAssemblyAttribute<AssemblyCompanyAttribute>(assembly)?.Company,
                    ProductName = GetAssemblyAttribute<AssemblyProductAttribute>(assembly)?.Product,
                    AsmCopyright = GetAssemblyAttribute<AssemblyCopyrightAttribute>(assembly)?.Copyright,
                    AsmTrademark = GetAssemblyAttribute<AssemblyTrademarkAttribute>(assembly)?.Trademark,
                    AsmVersion = assembly.GetName().Version.ToString(),
                    AsmFileVersion = GetAssemblyAttribute<AssemblyFileVersionAttribute>(assembly)?.Version,
                    AsmCulture = GetAssemblyAttribute<NeutralResourcesLanguageAttribute>(assembly)?.CultureName,
                    AllowedFeatures = new string[0]
                };

                return Json(info);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {

            }
        }

        [HttpGet]
        [AllowAnonymous]
        public IHttpActionResult GetLicenseRaw()
        {
            try
            {
                // Whatever the inherited GetRawLicense returns is wrapped in Ok unchanged.
                var rawLicense = GetRawLicense();

                return Ok(rawLicense);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {
            }
        }

        [HttpGet]
        [AllowAnonymous]
        public async Task<IHttpActionResult> GetLicenseInfo()
        {
            try
            {
                var result = GetLicense();

                return Json(result);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {
            }
        }

        [HttpPost]
        [AllowAnonymous]
        public async Task<IHttpActionResult> SetLicense()
        {
            try
            {
                // The whole body is read as one plain string, the encrypted license text, rather
                // than bound as JSON.
                var encryptedLicense = await Request?.Content?.ReadAsStringAsync();

                // The string argument selects the inherited SetLicense overload, not this
                // parameterless action.
                var result = SetLicense(encryptedLicense);
                // Only a non-null, valid result causes side effects; an invalid result is still
                // returned to the client at the end.
                if (result != null && result.Status == LicenseStatus.Valid)
                {
                    // The plugin task is not awaited, so the response does not wait for plugins.
                    _pluginManager.ExecuteEventType(PluginEventType.WebLicense, null).Forget();
                    if (result.License is FibroViewLiteLicense license)
                    {
                        // A Version that starts with "{" is treated as a JSON payload; a plain
                        // version string skips all configuration changes.
                        if (!string.IsNullOrEmpty(license.Version) && license.Version.StartsWith("{"))
                        {
                            // The inner try keeps a malformed payload from failing the request;
                            // the license result is still returned.
                            try
                            {
                                var v = Newtonsoft.Json.JsonConvert.DeserializeObject<LicensePayload>(license.Version);

                                if (v != null)
                                {
                                    // Empty institution values leave the values already stored
                                    // untouched.
                                    if (!string.IsNullOrEmpty(v.InstitutionName))
                                        _config.SetValue("Reporting.Standard.InstitutionName", v.InstitutionName);
                                    if (!string.IsNullOrEmpty(v.InstitutionId))
                                        _config.SetValue("Reporting.Standard.InstitutionId", v.InstitutionId);

                                    // The Can flag always follows the license, but EnableScores is
                                    // only forced off. Payload EnableScores=false stores false in
                                    // both keys; true stores CanEnableScores=true and leaves
                                    // EnableScores as it was. EnableUSView below works the same
                                    // way.
                                    _config.SetValue("CanEnableScores", v.EnableScores);
                                    if (!v.EnableScores)
                                    {
                                        _config.SetValue("EnableScores", v.EnableScores);
                                    }

                                    _config.SetValue("CanEnableUSView", v.EnableUSView);
                                    if (!v.EnableUSView)
                                    {
                                        _config.SetValue("EnableUSView", v.EnableUSView);
                                    }
                                    // Persists the values set above in one call after all SetValue
                                    // calls.
                                    _config.Save();
                                }
                            }
                            catch (Exception e)
                            {
                                _log.Error(e);
                            }
                        }
                    }
                }
                return Json(result);
            }
            catch (Exception e)
            {
                return Error(e);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Returns the first matching attribute on the assembly, or null when there is none, which
        /// GetAppInfo relies on for its ?. accesses.
        /// </summary>
        static T GetAssemblyAttribute<T>(Assembly assembly) where T : Attribute
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), true);
            if ((attributes == null) || (attributes.Length == 0))
            {
                return null;
            }

            return (T)attributes[0];
        }
    }
}
