using System;
using System.IO;
using System.Linq;
using System.Web.Http;
using Telvevan.Core;
using Telvevan.Core.Modularity;
using Telvevan.FSConnect.ServerManagementModule.Http;

namespace Telvevan.FSConnect.ServerManagementModule
{
    /// <summary>
    /// The server's state for the desktop: the disk of the workspace at api/servermanagement/diskinfo (the
    /// desktop's setting OtherSetting.Server.DiskUrl).
    /// </summary>
    public class ServerManagementModule : ModuleBase
    {
        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(ServerManagementModule).Assembly,
            Routes = new[]
            {
                new Route
                {
                    Name = "ServerManagement",
                    RouteTemplate = "api/servermanagement/{action}",
                    Defaults = new { controller = "ServerManagement" }
                }
            }
        };
    }

    public class ServerManagementController : ApiController
    {
        private readonly IServerWorkspace _workspace;

        public ServerManagementController(IServerWorkspace workspace)
        {
            _workspace = workspace;
        }

        /// <summary>
        /// The drive that holds the workspace's database: its name, free and total space, and the part used in percent.
        /// </summary>
        [HttpPost]
        public IHttpActionResult DiskInfo()
        {
            var path = _workspace.DatabaseRoot.FullName;
            var drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && path.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .First();
            const double GB = 1024 * 1024 * 1024;
            return Json(new DiskInfo
            {
                DiskName = drive.Name,
                DiskSpace = $"{drive.AvailableFreeSpace / GB:0.0} GB free of {drive.TotalSize / GB:0.0} GB",
                Percentage = Math.Round(100.0 * (drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize, 1)
            });
        }
    }
}

namespace Telvevan.FSConnect.ServerManagementModule.Http
{
    public class DiskInfo
    {
        public string DiskName { get; set; }
        public string DiskSpace { get; set; }
        /// <summary>Part of the disk in use, 0 to 100.</summary>
        public double Percentage { get; set; }
    }
}
