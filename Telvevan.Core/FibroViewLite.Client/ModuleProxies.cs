/*
 * Client-side versions of the worklist, device, dictionary, dictionary-item and HIS-calling
 * interfaces, each turning a call into an HTTP request through the Get and Post it inherits from
 * ServiceProxy, with a path relative to the service. Query methods send their predicate as plain
 * text made by ExpressionSerializer.Serialize, which the service's controllers read back with
 * Deserialize. The other calls send an anonymous object, the entity itself or null as the body.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;

namespace Telvevan.FibroViewLite.Client
{
    /// <summary>
    /// The worklist of the service's data-management module: api/worklist/{method}/{uid}.
    /// </summary>
    public class WorklistServiceProxy : ServiceProxy, IWorklistService
    {
        public WorklistServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        /// <summary>
        /// Escapes the UID so it stays one path segment: Path("GetById", "a/b") gives
        /// "api/worklist/GetById/a%2Fb", and Path("Create") gives "api/worklist/Create" with no
        /// trailing slash.
        /// </summary>
        private static string Path(string method, string uid = null) =>
            $"api/worklist/{method}" + (uid == null ? "" : "/" + Uri.EscapeDataString(uid));

        public Task<Worklist> GetById(string uid) => Get<Worklist>(Path("GetById", uid));

        /// <summary>
        /// The await is needed because a Task&lt;Worklist[]&gt; cannot be returned as a
        /// Task&lt;IEnumerable&lt;Worklist&gt;&gt;, since Task is not covariant. Awaiting lets the
        /// array convert on return.
        /// </summary>
        public async Task<IEnumerable<Worklist>> Query(Expression<Func<Worklist, bool>> predicate, bool force = false) =>
            await Post<Worklist[]>(Path("Query"), new StringContent(ExpressionSerializer.Serialize(predicate)));

        /// <summary>
        /// A null bound goes as a null From or To, which the interface reads as an open bound.
        /// </summary>
        public async Task<IEnumerable<Worklist>> GetByRange(DateTime? fromUtc, DateTime? toUtc, int[] statuses) =>
            await Post<Worklist[]>(Path("GetByRange"), new { From = fromUtc, To = toUtc, Statuses = statuses });

        public async Task<IEnumerable<Worklist>> GetByRangeTimeBegin(DateTime fromUtc, DateTime toUtc, int[] statuses = null) =>
            await Post<Worklist[]>(Path("GetByRangeTimeBegin"), new { From = fromUtc, To = toUtc, Statuses = statuses });

        public async Task<IEnumerable<Worklist>> QueryHIS(string uid) => await Get<Worklist[]>(Path("QueryHIS", uid));

        public Task<bool> PatientArrived(string uid, DateTimeOffset time, bool arrived, string serialNumber) =>
            Post<bool>(Path("PatientArrived", uid), new { Time = time, Arrived = arrived, SerialNumber = serialNumber });

        /// <summary>
        /// With no body object, the UID in the path alone names the entry.
        /// </summary>
        public Task<bool> Cancel(string uid) => Post<bool>(Path("Cancel", uid), null);

        public Task<bool> RecheckVerify(string uid) => Post<bool>(Path("RecheckVerify", uid), null);

        /// <summary>
        /// SpecifyKind marks the time as UTC without shifting it, so the DateTimeOffset gets offset
        /// zero: an unspecified 08:30 goes as 08:30+00:00 rather than with the machine's local
        /// offset.
        /// </summary>
        public Task<bool> MakeAppointment(string uid, DateTime timeUtc, string serialNumber) =>
            Post<bool>(Path("MakeAppointment", uid),
                new { Time = new DateTimeOffset(DateTime.SpecifyKind(timeUtc, DateTimeKind.Utc)), SerialNumber = serialNumber });

        public Task<Worklist> Create(Worklist worklist) => Post<Worklist>(Path("Create"), worklist);

        public Task<bool> Update(Worklist worklist) => Post<bool>(Path("Update"), worklist);

        /// <summary>
        /// The update types go as their numeric enum values in the query string and the entries as
        /// the body, so one request carries the whole batch.
        /// </summary>
        public Task<bool> CreateOrUpdate(IEnumerable<Worklist> worklists, UpdateType worklistUpdate, UpdateType patientUpdate) =>
            Post<bool>(Path("CreateOrUpdate") + $"?worklistUpdate={(int)worklistUpdate}&patientUpdate={(int)patientUpdate}", worklists);
    }

    /// <summary>
    /// The devices the service knows: api/device/getall.
    /// </summary>
    public class DeviceServiceProxy : ServiceProxy, IDeviceService
    {
        public DeviceServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<IEnumerable<Device>> GetAll() => await Get<Device[]>("api/device/getall");
    }

    /// <summary>
    /// The dictionaries with their items: api/dictionary/query.
    /// </summary>
    public class DictionaryServiceProxy : ServiceProxy, IDictionaryService
    {
        public DictionaryServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        /// <summary>
        /// The service's DictionaryController reads this body as raw text and deserializes it back
        /// into the predicate. Its answer holds each dictionary with its Items already filled.
        /// </summary>
        public async Task<IEnumerable<Dictionary>> Query(Expression<Func<Dictionary, bool>> predicate, bool force = false) =>
            await Post<Dictionary[]>("api/dictionary/query", new StringContent(ExpressionSerializer.Serialize(predicate)));
    }

    /// <summary>
    /// The items of the dictionaries: api/dictionaryitem/query.
    /// </summary>
    public class DictionaryItemServiceProxy : ServiceProxy, IDictionaryItemService
    {
        public DictionaryItemServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<IEnumerable<DictionaryItem>> Query(Expression<Func<DictionaryItem, bool>> predicate, bool force = false) =>
            await Post<DictionaryItem[]>("api/dictionaryitem/query", new StringContent(ExpressionSerializer.Serialize(predicate)));
    }

    /// <summary>
    /// Calls of patients, handed by the service to the HIS's queue: api/hiscalling/queue.
    /// </summary>
    public class HISCallingServiceProxy : ServiceProxy, IHISCallingService
    {
        public HISCallingServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        /// <summary>
        /// The item is the body that HISCallingController.Queue binds with FromBody. The service
        /// answers false when the HIS reported an error.
        /// </summary>
        public Task<bool> Queue(CallingItem item) => Post<bool>("api/hiscalling/queue", item);
    }
}
