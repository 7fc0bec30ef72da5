/*
 * Serves create, read, update and delete operations over patient records through Dapper and the
 * shared database context. Most reads go through the patient repository. The paginated query
 * instead builds SQL from one filter fragment that is shared by a count query and a page query.
 * Two delete paths exist. DeleteById marks the patient and the rows linked to it as deleted inside
 * one transaction, and Delete removes only the patient row. Soft-deleted rows are left out by
 * GetAll and by the paginated query, but not by Query, GetById, GetByIds or GetByCode. Every
 * action catches its exceptions and returns them through Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Dapper;
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Data.Sqlite;
using Telvevan.Core.Pagination;
using Telvevan.FibroViewLite.Service;
using Newtonsoft.Json;

namespace Telvevan.FibroViewLite.Controllers
{
    /// <summary>
    /// API Controller for Patient
    /// </summary>
    public class PatientApiController : ApiControllerBase
    {
        /// <summary>
        /// The only data source for this controller. Its repositories and their connections are
        /// used both for expression queries and for raw SQL.
        /// </summary>
        private IDbContext _dbContext;

        /// <summary>
        /// Creates new instance of the <see cref="PatientApiController"/>
        /// </summary>
        /// <param name="serviceContainer">An <see cref="IServiceContainer"/> hosted by current serice workspace</param>
        public PatientApiController(IServiceContainer serviceContainer, IDbContext dbCxt) : base(serviceContainer)
        {
            // The context is injected as a constructor argument and is not resolved from the
            // service container.
            _dbContext = dbCxt;
        }

        /// <summary>
        /// 条件查询病人
        /// <para>示例：[{ ID = 0, FirstName = "John", LastName = "Lennon 34"},{ ID = 0, FirstName = "张", LastName = "三" }]</para>
        /// </summary>
        /// <param name="request">请求的http content 是一个序列化过的 Expression类型</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IHttpActionResult> Query(HttpRequestMessage request)
        {
            try
            {
                // The request body is a serialized expression. GetExpression turns it into a
                // Patient predicate that the repository then runs as given.
                var jsonFilter = await request.Content.ReadAsStringAsync();
                var expression = GetExpression<Patient>(jsonFilter);
                var result = await _dbContext.PatientRepo.FindAllAsync(expression);
                // result?.Count() enumerates the result once for the log line before it is
                // serialized.
                _log.Debug($@"PatientApi Query [{expression}][{result?.Count()} patients found]");
                return Json(result);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 条件查询病人
        /// <para>示例：{"filter":{ "PatientName": "", "PatientCode": ""},"pageSize":10,"pageIndex":1}</para>
        /// </summary>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="filter">过滤条件</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IHttpActionResult> QueryPatientsWithPagination([FromUri] int pageSize, [FromUri] int pageIndex, [FromBody] PatientFilter filter)
        {
            try
            {
                _log.Debug($@"PatientApi QueryPatientsWithPagination [{filter?.PatientName},pageSize: {pageSize},pageIndex: {pageIndex},filter: {filter}]");
                // Both queries share filterSql, so the count and the page always apply the same
                // conditions.
                var selectSql = "select * ";
                var countSql = "select count(1) ";
                // Rows whose isdeleted is NULL count as not deleted, the same rule GetAll uses.
                var filterSql = "from fsconnect_patient where (isdeleted is null or isdeleted = 0)";
                var parameters = new DynamicParameters();

                //构造过滤条件                
                if (filter != null)
                {
                    var whereClause = new List<string>();
                    if (!string.IsNullOrEmpty(filter.PatientName))
                    {
                        whereClause.Add("(firstname like @PatientName or lastname like @PatientName)");
                        // Filter values are passed as parameters and wrapped for a contains match.
                        // For example, PatientName "Li" becomes "%Li%" and matches a first name or
                        // a last name containing "Li".
                        parameters.Add("PatientName", "%" + filter.PatientName + "%");
                    }
                    if (!string.IsNullOrEmpty(filter.PatientCode))
                    {
                        whereClause.Add("code like @PatientCode");
                        parameters.Add("PatientCode", "%" + filter.PatientCode + "%");
                    }

                    if(whereClause.Count > 0)
                    {
                        // Conditions are joined with "and". For example, with both a name and a
                        // code, the tail of the SQL is "... and (firstname like @PatientName or
                        // lastname like @PatientName) and code like @PatientCode".
                        filterSql = filterSql + " and " + string.Join(" and ", whereClause);
                    }
                }

                //构造count sql
                var totalCount = Convert.ToInt32(_dbContext.ChannelMessageRepo.Connection.ExecuteScalar(countSql + filterSql, parameters));

                //构造paging sql
                string pagingSql;
                // The ordered base query, together with totalCount, pageSize and pageIndex, yields
                // the paging SQL through the out parameter and a result object whose Data is
                // filled in below. Ordering by ID keeps the pages stable from one call to the
                // next.
                var result = PaginationExtension.GetPagedSql<Patient>(selectSql + filterSql + " order by ID", 
                    totalCount, pageSize, pageIndex, out pagingSql);

                //执行
                result.Data = await _dbContext.ChannelMessageRepo.Connection.QueryAsync<Patient>(pagingSql, parameters);

                return Json(result);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 通过ID删除病人
        /// <para>示例：//patient/DeleteById/1</para>
        /// </summary>
        /// <param name="id">病人ID</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IHttpActionResult> DeleteById(int id)
        {
            try
            {
                _log.Debug($@"PatientApi DeleteById [{id}]");
                // The four updates run as one batch in a ReadCommitted transaction, so the patient
                // and its exams, worklist entries and reports are marked deleted together.
                using (var transaction = _dbContext.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        var cmd = "";
                        cmd += $"update fsconnect_patient set isdeleted=1 where ID={id};";
                        cmd += $"update exam set isdeleted=1 where PatientId={id};";
                        cmd += $"update fsconnect_worklist set isdeleted=1 where PatientId={id};";
                        cmd += $"update fsconnect_report set isdeleted=1 where PatientId={id};";
                        await transaction.Connection.ExecuteAsync(cmd, transaction: transaction);
                        _log.Debug($@"PatientApi DeleteById [{id}] success]");
                        transaction.Commit();
                        return Json(true);
                    }
                    catch (Exception)
                    {
                        // An inner failure rolls back and rethrows, and the outer catch turns it
                        // into an error result.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 通过ID查询病人
        /// <para>示例：//Patient/GetById/1</para>
        /// </summary>
        /// <param name="id">病人ID</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IHttpActionResult> GetById(string id)
        {
            try
            {
                int intId;
                // A value that does not parse as an int throws "Invalid ID", which the catch
                // returns as an error.
                if(int.TryParse(id, out intId))
                {
                    _log.Debug($@"PatientApi GetById [{id}]");
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Looks up by ID only, so a soft-deleted patient is still returned.
                        var result = await _dbContext.PatientRepo.FindAllAsync(p => p.ID == intId);
                        _log.Debug($@"PatientApi GetById [{id}][{result?.Count()} patients found]");
                        return Json(result);
                    }
                    _log.Debug($@"PatientApi GetById [{id}][id is empty or not in correct format]");
                    return Json(new Patient[0]);
                }
                throw new Exception("Invalid ID");
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 通过IDs查询病人
        /// <para>示例：//Patient/GetByIds/[1,2,3]</para>
        /// </summary>
        /// <param name="ids">病人ID</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IHttpActionResult> GetByIds([FromBody] IEnumerable<int> ids)
        {
            try
            {
                // Dapper expands the IN @ids list parameter into one parameter for each element.
                // isdeleted is not filtered here.
                var result = await _dbContext.PatientRepo.Connection.QueryAsync<Patient>("select * from fsconnect_patient where ID IN @ids", new { ids = ids});
                _log.Debug($@"PatientApi GetByIds [{ids}][{result?.Count()} patients found]");
                return Json(result);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 通过病人编号查询病人
        /// <para>示例：//Patient/GetByCode/1</para>
        /// </summary>
        /// <param name="code">病人编号</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IHttpActionResult> GetByCode(string code)
        {
            try
            {
                if (!string.IsNullOrEmpty(code))
                {
                    // Exact match on Code. An empty or null code returns an empty array without
                    // querying.
                    var result = await _dbContext.PatientRepo.FindAllAsync(p => p.Code == code);
                    _log.Debug($@"PatientApi GetByCode [{code}][{result?.Count()} patients found]");
                    return Json(result);
                }
                return Json(new Patient[0]);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 查询所有病人
        /// <para>示例：//Patient/GetAll</para>
        /// </summary>
        /// <returns></returns>
        [HttpGet]        
        public async Task<IHttpActionResult> GetAll()
        {
            try
            {
                // Treats false and null IsDeleted alike as "not deleted".
                var result = await _dbContext.PatientRepo.FindAllAsync(x => x.IsDeleted == false || x.IsDeleted == null);
                _log.Debug($@"PatientApi GetAll [{result?.Count()} patients found]");
                return Json(result);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 修改病人
        /// <para>示例：//Patient/Update</para>
        /// </summary>
        /// <param name="patient">病人</param>
        /// <returns></returns>
        [HttpPost]        
        public async Task<IHttpActionResult> Update([FromBody] Patient patient)
        {
            try
            {
                // Ts is set to the current UTC time before the row is written. The returned bool
                // shows whether the update changed a row.
                patient.Ts = DateTimeOffset.UtcNow;
                var ret = await _dbContext.PatientRepo.Connection.UpdateAsync(patient);                
                _log.Debug($@"PatientApi Updated [{ret}]");
                return Json(ret);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 创建病人
        /// <para>示例：//Patient/Create</para>
        /// </summary>
        /// <param name="patient">病人</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IHttpActionResult> Create([FromBody] Patient patient)
        {
            try
            {                
                patient.Ts = DateTimeOffset.UtcNow;
                // A missing DsPatientUid is filled with a new GUID string. A value supplied by the
                // caller is kept.
                if (string.IsNullOrEmpty(patient.DsPatientUid))
                {
                    patient.DsPatientUid = Guid.NewGuid().ToString();
                }
                var result = await _dbContext.PatientRepo.Connection.InsertAsync(patient);
                _log.Debug($@"PatientApi Created [{result}]");

                // InsertAsync returns the new row's ID. A positive value triggers a reload, so the
                // response carries the stored row. Otherwise an empty object is returned.
                if (result > 0)
                {
                    var patients = await _dbContext.PatientRepo.FindAllAsync(p=>p.ID == result);
                    return Json((patients ?? Enumerable.Empty<Patient>()).SingleOrDefault());                    
                }
                return Json(new { });
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }

        /// <summary>
        /// 删除病人
        /// <para>示例：//Patient/Delete/1</para>
        /// </summary>
        /// <param name="id">病人ID</param>
        /// <returns></returns>
        [HttpDelete]        
        public async Task<IHttpActionResult> Delete(int id)
        {
            try
            {
                // Removes the patient row itself, unlike DeleteById, and leaves linked exams,
                // worklist entries and reports untouched. The result is the affected row count,
                // which is 0 when the ID does not exist.
                var result = await _dbContext.PatientRepo.Connection.ExecuteAsync("delete from fsconnect_patient where id=@id", new { id = id });                
                return Json(result);
            }
            catch (Exception ex)
            {
                return Error(ex);
            }
        }
    }
}
