/*
 * Serves the dictionaries and their items to the desktop over HTTP. A POST to either route reaches
 * DictionaryController. The controller reads the whole body as text, turns it back into a
 * predicate with ExpressionSerializer.Deserialize and hands it to DictionaryService, and the
 * result goes back as JSON. Both service interfaces are registered with the one DictionaryService
 * class. That class reads the two tables through IDataManagementDBContext and fills each
 * dictionary's Items before returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Modularity;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.DataManagement;

namespace Telvevan.FSConnect.DictionaryManagement
{
    /// <summary>
    /// The lists of values the desktop picks from (tables fsconnect_dictionary, fsconnect_dictionaryitem):
    /// routes api/dictionary/query and api/dictionaryitem/query, each with a predicate written by
    /// <see cref="ExpressionSerializer"/> as its body.
    /// </summary>
    public class DictionaryManagementModule : ModuleBase
    {
        public override void Load(IServiceRegister register, StartupEnvironment environment)
        {
            // Both interfaces map to DictionaryService, so the controller's two constructor
            // arguments are served by the same class.
            register.Register<IDictionaryService, DictionaryService>();
            register.Register<IDictionaryItemService, DictionaryService>();
        }

        /// <summary>
        /// Both routes go to DictionaryController and differ only in the action, Query or
        /// QueryItems.
        /// </summary>
        public override ApiRegistration ApiRegistration => new ApiRegistration
        {
            Assembly = typeof(DictionaryManagementModule).Assembly,
            Routes = new[]
            {
                new Route { Name = "Dictionary_Query", RouteTemplate = "api/dictionary/query", Defaults = new { controller = "Dictionary", action = "Query" } },
                new Route { Name = "DictionaryItem_Query", RouteTemplate = "api/dictionaryitem/query", Defaults = new { controller = "Dictionary", action = "QueryItems" } }
            }
        };
    }

    public class DictionaryService : IDictionaryService, IDictionaryItemService
    {
        private readonly IDataManagementDBContext _db;

        public DictionaryService(IDataManagementDBContext db)
        {
            _db = db;
        }

        public async Task<IEnumerable<Dictionary>> Query(Expression<Func<Dictionary, bool>> predicate, bool force = false)
        {
            // The matches are materialized first so that the loop below can give each dictionary
            // its items.
            var dictionaries = (await _db.DictionaryRepo.FindAllAsync(predicate)).ToList();
            // Each dictionary costs one item query. The lambda compares
            // DictionaryItem.DictionaryID, so it binds to the item overload below, and three
            // matching dictionaries mean three more repository calls.
            foreach (var dictionary in dictionaries)
                dictionary.Items = (await Query(i => i.DictionaryID == dictionary.ID)).ToList();
            return dictionaries;
        }

        public Task<IEnumerable<DictionaryItem>> Query(Expression<Func<DictionaryItem, bool>> predicate, bool force = false) =>
            _db.DictionaryItemRepo.FindAllAsync(predicate);
    }

    public class DictionaryController : ApiController
    {
        private readonly IDictionaryService _dictionaries;
        private readonly IDictionaryItemService _items;

        public DictionaryController(IDictionaryService dictionaries, IDictionaryItemService items)
        {
            _dictionaries = dictionaries;
            _items = items;
        }

        /// <summary>
        /// The body must be the predicate text exactly as ExpressionSerializer.Serialize wrote it,
        /// as DictionaryServiceProxy sends it. It is read as a raw string rather than bound from
        /// JSON.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Query(HttpRequestMessage request) =>
            Json(await _dictionaries.Query(ExpressionSerializer.Deserialize<Dictionary>(await request.Content.ReadAsStringAsync())));

        [HttpPost]
        public async Task<IHttpActionResult> QueryItems(HttpRequestMessage request) =>
            Json(await _items.Query(ExpressionSerializer.Deserialize<DictionaryItem>(await request.Content.ReadAsStringAsync())));
    }
}
