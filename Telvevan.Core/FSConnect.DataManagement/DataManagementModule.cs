/*
 * Wires the worklist into the service. Load registers WorklistService for IWorklistService, and
 * ApiRegistration exposes WorklistController under one route whose action segment picks the
 * method. The controller turns each HTTP request into arguments for the service and returns the
 * service's result as JSON. The database context hands out Dapper repositories for worklists,
 * devices and dictionaries over one provider. WorklistRange and WorklistEvent are the request
 * bodies that carry periods, statuses, times and device serial numbers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using MicroOrm.Dapper.Repositories;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FSConnect.DataManagement
{
    /// <summary>
    /// The worklist: its service, which the service's own controllers take too, and its routes
    /// api/worklist/{method of IWorklistService}/{uid}.
    /// </summary>
    public class DataManagementModule : ModuleBase
    {
        /// <summary>
        /// Whatever asks the register for IWorklistService, the controller included, receives a
        /// WorklistService.
        /// </summary>
        public override void Load(IServiceRegister register, StartupEnvironment environment)
        {
            register.Register<IWorklistService, WorklistService>();
        }

        /// <summary>
        /// A new registration is built on each read of this property. The route sends e.g.
        /// api/worklist/Cancel/abc to WorklistController.Cancel with uid "abc". uid may be left out
        /// for methods that take their data from the body.
        /// </summary>
        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(DataManagementModule).Assembly,
            Routes = new[]
            {
                new Route
                {
                    Name = "DataManagement_Worklist",
                    RouteTemplate = "api/worklist/{action}/{uid}",
                    Defaults = new { controller = "Worklist", uid = RouteParameter.Optional }
                }
            }
        };
    }

    /// <summary>
    /// The database of the data-management module.
    /// </summary>
    public interface IDataManagementDBContext : IDbContext
    {
        IDapperRepository<Worklist> WorklistRepo { get; }
        IDapperRepository<Device> DeviceRepo { get; }
        IDapperRepository<Dictionary> DictionaryRepo { get; }
        IDapperRepository<DictionaryItem> DictionaryItemRepo { get; }
    }

    public class DataManagementDBContext : DbContext, IDataManagementDBContext
    {
        public DataManagementDBContext(IDBProvider provider) : base(provider)
        {
        }

        public IDapperRepository<Worklist> WorklistRepo => Repository<Worklist>();
        public IDapperRepository<Device> DeviceRepo => Repository<Device>();
        public IDapperRepository<Dictionary> DictionaryRepo => Repository<Dictionary>();
        public IDapperRepository<DictionaryItem> DictionaryItemRepo => Repository<DictionaryItem>();
    }

    /// <summary>
    /// A period of the worklist, and the statuses asked for (all when none).
    /// </summary>
    public class WorklistRange
    {
        /// <summary>
        /// Either end may be null. GetByRange then leaves that side open, while GetByRangeTimeBegin
        /// uses DateTime.MinValue or DateTime.MaxValue in its place.
        /// </summary>
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        /// <summary>
        /// Numeric WorklistStatus values. Null or empty keeps every status.
        /// </summary>
        public int[] Statuses { get; set; }
    }

    /// <summary>
    /// An arrival or appointment: its time and the device's serial number.
    /// </summary>
    public class WorklistEvent
    {
        /// <summary>
        /// For an appointment, only the UTC instant of this time is passed on; for an arrival, it
        /// is passed with its offset.
        /// </summary>
        public DateTimeOffset Time { get; set; }
        public bool Arrived { get; set; }
        /// <summary>
        /// On arrival, a null or empty serial number keeps the stored target device, but an
        /// appointment stores it exactly as given.
        /// </summary>
        public string SerialNumber { get; set; }
    }

    public class WorklistController : ApiController
    {
        private readonly IWorklistService _worklists;

        public WorklistController(IWorklistService worklists)
        {
            _worklists = worklists;
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetById(string uid) => Json(await _worklists.GetById(uid));

        /// <summary>
        /// The body is a predicate written by <see cref="ExpressionSerializer"/>.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Query(HttpRequestMessage request) =>
            Json(await _worklists.Query(ExpressionSerializer.Deserialize<Worklist>(await request.Content.ReadAsStringAsync())));

        /// <summary>
        /// Both bounds are optional and filter on the creation timestamp Ts.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> GetByRange([FromBody] WorklistRange range) =>
            Json(await _worklists.GetByRange(range.From, range.To, range.Statuses));

        /// <summary>
        /// Filters on TimeBegin, and a missing bound becomes the earliest or latest DateTime, so
        /// both ends are always compared.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> GetByRangeTimeBegin([FromBody] WorklistRange range) =>
            Json(await _worklists.GetByRangeTimeBegin(range.From ?? DateTime.MinValue, range.To ?? DateTime.MaxValue, range.Statuses));

        [HttpGet]
        public async Task<IHttpActionResult> QueryHIS(string uid) => Json(await _worklists.QueryHIS(uid));

        [HttpPost]
        public async Task<IHttpActionResult> PatientArrived(string uid, [FromBody] WorklistEvent arrival) =>
            Json(await _worklists.PatientArrived(uid, arrival.Time, arrival.Arrived, arrival.SerialNumber));

        /// <summary>
        /// Replies false for a missing or deleted entry, or one that is no longer new or scheduled.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Cancel(string uid) => Json(await _worklists.Cancel(uid));

        [HttpPost]
        public async Task<IHttpActionResult> RecheckVerify(string uid) => Json(await _worklists.RecheckVerify(uid));

        /// <summary>
        /// UtcDateTime drops the offset, and the service then labels the value as UTC.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> MakeAppointment(string uid, [FromBody] WorklistEvent appointment) =>
            Json(await _worklists.MakeAppointment(uid, appointment.Time.UtcDateTime, appointment.SerialNumber));

        /// <summary>
        /// A missing Uid is generated, and the reply is the stored entry with its patient joined.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Create([FromBody] Worklist worklist) => Json(await _worklists.Create(worklist));

        /// <summary>
        /// Every column is written from the body, nulls included, whereas CreateOrUpdate keeps the
        /// stored value wherever the body has null.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Update([FromBody] Worklist worklist) => Json(await _worklists.Update(worklist));

        /// <summary>
        /// api/worklist/createorupdate?worklistUpdate=CreateOrUpdate&amp;patientUpdate=Writable, the entries in the body.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> CreateOrUpdate([FromBody] Worklist[] worklists, UpdateType worklistUpdate, UpdateType patientUpdate) =>
            Json(await _worklists.CreateOrUpdate(worklists, worklistUpdate, patientUpdate));
    }
}
