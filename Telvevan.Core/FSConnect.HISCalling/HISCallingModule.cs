using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FSConnect.HISCalling
{
    /// <summary>
    /// The hospital information system (HIS): its orders for the worklist, and its queue display on which
    /// patients are called.
    /// </summary>
    public class HISCallingModule : ModuleBase
    {
        public override void Load(IServiceRegister register, StartupEnvironment environment)
        {
            register.Register<HISCallingService, HISCallingService>();
            register.Register<IHISCallingService, HISCallingService>();
        }

        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(HISCallingModule).Assembly,
            Routes = new[]
            {
                new Route
                {
                    Name = "HISCalling_Queue",
                    RouteTemplate = "api/hiscalling/queue",
                    Defaults = new { controller = "HISCalling", action = "Queue" }
                }
            }
        };
    }

    /// <summary>
    /// Talks to the HIS at the setting "HIS.Url": GET worklist?code= answers its orders (worklist entries with
    /// their patient) under a patient's or an order's number, POST calling queues a call.
    /// </summary>
    public class HISCallingService : IHISCallingService
    {
        private readonly IWebClient _web;
        private readonly IConfiguration _config;

        public HISCallingService(IWebClient web, IConfiguration config)
        {
            _web = web;
            _config = config;
        }

        private string Url(string path) => _config.GetStringValue("HIS.Url")?.TrimEnd('/') + "/" + path;

        public async Task<IEnumerable<Worklist>> QueryWorklists(string code)
        {
            var response = await _web.Get<Worklist[]>(Url("worklist?code=" + Uri.EscapeDataString(code ?? "")));
            if (response.HasError)
                throw new HttpRequestException(response.Error);
            return response.Value ?? Enumerable.Empty<Worklist>();
        }

        public async Task<bool> Queue(CallingItem item)
        {
            var response = await _web.Post<bool>(Url("calling"), ServiceProxy.Json(item));
            return !response.HasError && response.Value;
        }
    }

    public class HISCallingController : ApiController
    {
        private readonly IHISCallingService _calling;

        public HISCallingController(IHISCallingService calling)
        {
            _calling = calling;
        }

        [HttpPost]
        public async Task<IHttpActionResult> Queue([FromBody] CallingItem item) => Json(await _calling.Queue(item));
    }
}
