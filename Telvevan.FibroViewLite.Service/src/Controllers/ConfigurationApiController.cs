/*
 * Exposes the service's configuration store over HTTP: GET actions read every setting or a single
 * key, and POST actions write either a whole dictionary or one typed value. Each write runs the
 * same sequence: update the store, save it, then ask the plugin manager on a background task to
 * run its configuration-changed handlers. One more GET returns the UNC path of the local share
 * named Monitoring, but only when the product flags include FibroScan. Every action runs its body
 * through the inherited TaskTry wrapper.
 */
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Constants;
using Telvevan.Core.Messaging;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Plugin;
using static Telvevan.FibroViewLite.NetShare;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using System.Linq;
using System.Security.Principal;
using System.Net.NetworkInformation;

namespace Telvevan.FibroViewLite.Controllers
{
    public class ConfigurationApiController : ApiControllerBase
    {
        /// <summary>
        /// Used only by RaiseEvent, to tell plugins that settings have changed.
        /// </summary>
        private IPluginManager _pluginManager;
        public ConfigurationApiController(IServiceContainer serviceContainer, IPluginManager pluginManager) : base(serviceContainer)
        {
            _pluginManager = pluginManager;
        }
        /// <summary>
        /// Returns the whole configuration value, serialized as it is held by the store.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> GetAll() => await TaskTry(() => Json(_config.Value));

        /// <summary>
        /// Reads the key as object, so the JSON keeps the stored value's runtime type.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> Get(string key) => await TaskTry(() => Json(_config.GetValue<object>(key)));
        [HttpGet]
        public async Task<IHttpActionResult> GetShareFolderInfomation()
        {
            return await TaskTry(() =>
            {
                // FibroScan is tested as one flag among others, so combined product values also
                // qualify.
                var productAttribute = _config.GetEnumValue<ProductAttribute>("ProductAttribute");
                if (productAttribute.HasFlag(ProductAttribute.FibroScan))
                {
                    // A null share list becomes empty, which leads to NotFound. The share name is
                    // matched case-insensitively, so "monitoring" also counts.
                    var share = (NetShare.GetShares(Environment.MachineName, 0) ?? Enumerable.Empty<ShareInfo>()).FirstOrDefault(s => s.NetName.Equals("Monitoring", StringComparison.InvariantCultureIgnoreCase));
                    if (share != null)
                    {
                        var trustee = share.Trustees?.FirstOrDefault(t => t.Permission == SharePermission.ReadWrite || t.Permission == SharePermission.FullControl);
                        // The path uses the share's stored name: on machine WS01 this gives
                        // \\WS01\Monitoring.
                        return Json(new
                        {
                            Name = $"\\\\{Environment.MachineName}\\{share.NetName}"
                        });
                    }
                }
                // Reached when the FibroScan flag is absent or no matching share exists.
                return NotFound();
            });
        }

        /// <summary>
        /// Applies every entry of the posted dictionary in one call, and the id parameter is not
        /// read. The reply echoes the posted dictionary rather than re-reading the store.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Set(string id, [FromBody] IDictionary<string, object> value)
        {
            return await TaskTry(() =>
            {
                _config.Set(value);
                _config.Save();
                RaiseEvent();
                return Json(value);
            });
        }

        [HttpPost]
        public async Task<IHttpActionResult> SetString(string key, [FromBody] string value)
        {
            return await TaskTry(() =>
            {
                // Saving before raising the event means plugins that re-read settings find them
                // already persisted. The reply re-reads the key, so it shows the value as the
                // store holds it.
                _config.SetValue(key, value);
                _config.Save();
                RaiseEvent();
                return Json(_config.GetValue<object>(key));
            });
        }

        [HttpPost]
        public async Task<IHttpActionResult> SetDouble(string key, [FromBody] double value)
        {
            return await TaskTry(() =>
            {
                _config.SetValue(key, value);
                _config.Save();
                RaiseEvent();
                return Json(_config.GetValue<object>(key));
            });
        }

        [HttpPost]
        public async Task<IHttpActionResult> SetInt(string key, [FromBody] int value)
        {
            return await TaskTry(() =>
            {
                _config.SetValue(key, value);
                _config.Save();
                RaiseEvent();
                return Json(_config.GetValue<object>(key));
            });
        }

        [HttpPost]
        public async Task<IHttpActionResult> SetBool(string key, [FromBody] bool value)
        {
            return await TaskTry(() =>
            {
                _config.SetValue(key, value);
                _config.Save();
                RaiseEvent();
                return Json(_config.GetValue<object>(key));
            });
        }

        /// <summary>
        /// The task is started but not awaited. The HTTP reply does not wait for plugins, and
        /// plugin exceptions do not reach the request.
        /// </summary>
        private void RaiseEvent()
        {
            Task.Factory.StartNew(() => _pluginManager.ExecuteEventType(PluginEventType.ConfigurationChanged, null, null, null));
        }
    }
}
