/*
 * Provides diagnostic endpoints. One echoes its query parameters back as JSON. Another checks
 * whether a share named Monitoring exists on the local machine, and whether an FTP directory
 * listing succeeds with the credentials kept in the FTP upload plugin settings. Each of the two
 * checks is reported as the string "OK" or "NotOK".
 */
using Telvevan.Core;
using Telvevan.Core.ApiService;
using static Telvevan.FibroViewLite.NetShare;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net;

namespace Telvevan.FibroViewLite.Controllers
{
    public class EchoParameterController : ApiControllerBase
    {
        public EchoParameterController(IServiceContainer serviceContainer) : base(serviceContainer){ }

        /// <summary>
        /// The iv parameter is optional and echoes as an empty string when omitted.
        /// </summary>
        [HttpGet]
        public async Task<IHttpActionResult> Get(string version, string content, string iv="")
        {
            return await TaskTry(() => Json(new { version, content, iv }));
        }

        [HttpGet]
        public async Task<IHttpActionResult> Check()
        {
            return await TaskTry(() =>
            {
                // Unlike the configuration controller, this match is case-sensitive.
                bool result = GetShares().Any(s => s.NetName == "Monitoring");
                var ftpServer = _config.GetStringValue("Plugin.FTPUpload.Server");
                var username = _config.GetStringValue("Plugin.FTPUpload.Username");
                var password = _config.GetStringValue("Plugin.FTPUpload.Password");
                var domain = _config.GetStringValue("Plugin.FTPUpload.Domain");
                // A non-empty domain is prefixed to the user name, so domain LAB with user op
                // gives LAB\op. The error text is discarded.
                bool ftpCheck = IsValidFTPConnection(ftpServer, string.IsNullOrEmpty(domain) ? username : $"{domain}\\{username}", password, out _);
                return Json(new
                {
                    sharedFolder = result ? "OK" : "NotOK",
                    ftp = ftpCheck ? "OK" : "NotOK"
                });

            });
        }

        private IEnumerable<ShareInfo> GetShares()
        {
            // Queries by the name localhost, not by the machine name.
            var serverName = "localhost";
            return NetShare.GetShares(serverName, 0) ?? Enumerable.Empty<ShareInfo>();
        }

        /// <summary>
        /// Success means the server answered a directory-list request with these credentials. Only
        /// WebException becomes false with its message, and any other exception propagates to the
        /// caller.
        /// </summary>
        private static bool IsValidFTPConnection(string url, string user, string password, out string error)
        {
            error = string.Empty;

            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);

                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(user, password);

                // The response is disposed at once: only whether it could be obtained matters.
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                error = ex.Message;
                return false;
            }
            return true;
        }
    }
}
