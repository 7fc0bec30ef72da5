/*
 * Carries device commands from clients to the message hub. The module registers a single POST
 * route, api/connectivity/command. ConnectivityController.Command broadcasts each command it
 * receives to the hub's clients under the name "Command" and answers true. CommandServiceProxy is
 * the client side: it posts the command as JSON to that same route.
 */
using System.Threading.Tasks;
using System.Web.Http;
using Telvevan.Core;
using Telvevan.Core.Messaging;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;

namespace FibroScanConnect.Connectivity
{
    /// <summary>
    /// Connects the service with its devices and clients: commands are handed on to the clients of the
    /// message hub.
    /// </summary>
    public class ConnectivityModule : ModuleBase
    {
        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(ConnectivityModule).Assembly,
            Routes = new[]
            {
                new Route
                {
                    Name = "Connectivity_Command",
                    RouteTemplate = "api/connectivity/command",
                    Defaults = new { controller = "Connectivity", action = "Command" }
                }
            }
        };
    }

    public class ConnectivityController : ApiController
    {
        private readonly IMessageHubProxy _hub;

        public ConnectivityController(IMessageHubProxy hub)
        {
            _hub = hub;
        }

        [HttpPost]
        public async Task<IHttpActionResult> Command([FromBody] FsConnectCommand command)
        {
            // The answer true is returned only after the broadcast task completes; an exception
            // from Broadcast propagates out of the action instead.
            await _hub.Broadcast("Command", command);
            return Json(true);
        }
    }
}

namespace Telvevan.FibroViewLite.Connectivity
{
    /// <summary>
    /// Sends commands through the service's connectivity module.
    /// </summary>
    public class CommandServiceProxy : ServiceProxy, ICommandService
    {
        public CommandServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        /// <summary>
        /// The bool answer is discarded. The task completes once the service has answered, and
        /// fails with HttpRequestException on an error response.
        /// </summary>
        public Task Send(FsConnectCommand command) => Post<bool>("api/connectivity/command", command);
    }
}
