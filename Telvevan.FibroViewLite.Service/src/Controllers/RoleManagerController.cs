/*
 * Exposes HTTP endpoints for listing, creating, renaming and deleting roles, each restricted by
 * the LoginCheck attribute to the service and administrator logins. Reads load every role row
 * through Dapper.Contrib and then filter, page or check them in memory. Each write action opens a
 * transaction from the injected context, does its check and write on that transaction's
 * connection, then commits or rolls back. Every write action disposes the transaction and its
 * connection in finally. Results and failures are wrapped with the base class's Success and Error
 * helpers.
 */
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Data;
using Telvevan.FibroViewLite.Service;
using Telvevan.FibroViewLite.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace Telvevan.FibroViewLite.Controllers
{
    public class RoleManagerController:ApiControllerBase
    {
        /// <summary>
        /// Injected database context shared by all actions; the write actions start their
        /// transactions from it and the read actions use its repositories' connections.
        /// </summary>
        IDbContext _dbContext = null;
        public RoleManagerController(IServiceContainer serviceContainer, IDbContext dbCxt)
            : base(serviceContainer)
        {
            this._dbContext = dbCxt;
        }


#region 角色管理 Manager

        /// <summary>
        /// 获取分页
        /// </summary>
        [HttpPost]
        [Route("api/RoleManager/GetPage")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetPage(PageRequestViewModel pageRequest)
        {
            if (pageRequest == null)
            {
                return this.Error("请求数据错误");
            }

            try
            {               
                // Loads the whole role table; AsQueryable over the loaded list means the filters
                // and paging below run in memory, not as SQL.
                var all = (await this._dbContext.RoleRepo.Connection.GetAllAsync<Role>()).AsQueryable();               
                if (pageRequest.Search.Count > 0)
                {
                    foreach (var item in pageRequest.Search)
                    {
                        // Only a "Name" key, in any letter case, filters; other keys are ignored,
                        // and several Name entries stack as AND conditions.
                        if (string.Equals(item.Key, "Name", StringComparison.OrdinalIgnoreCase))
                        {
                            // IndexOf(string) is a case-sensitive, culture-aware substring test,
                            // so "adm" matches "Sysadmin" but not "ADMIN"; an empty value matches
                            // every role because IndexOf returns 0.
                            all = all.Where(x => x.Name.IndexOf(item.Value) > -1);                            
                        }
                    }
                }
                // The administrator role is always left out of the paged list, whatever the
                // search.
                all = all.Where(x => x.Code != "administrator");
                int dataCount = 0, totalPage = 0;
                // ForPage is given page size and index and fills the total row count and page
                // count through the ref variables.
                var pageRes = all.ForPage(pageRequest.PageSize, pageRequest.PageIndex, ref dataCount, ref totalPage).ToList();
                List<RoleViewModel> viewModelList = new List<RoleViewModel>();
                foreach (var item in pageRes)
                {
                    // Dates are formatted with a 24-hour clock and no time zone, as year-month-day
                    // hours:minutes:seconds.
                    RoleViewModel viewModel = new RoleViewModel()
                    {
                        ID = item.ID,
                        Name = item.Name,
                        Code = item.Code,                                              
                        CreateTime = item.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        UpdateTime = item.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),                      
                    };                   
                    viewModelList.Add(viewModel);
                }
                // The incoming request object is reused as the response, carrying the totals and
                // the mapped rows back to the caller.
                pageRequest.TotalCount = dataCount;
                pageRequest.TotalPage = totalPage;
                pageRequest.Data = viewModelList;

                return this.Success("获取成功", pageRequest);
            }
            catch (Exception ex)
            {
                // Any exception, including from the query or paging, becomes an error response
                // carrying its message.
                return this.Error(ex.Message, ex);
            }
            finally
            {

            }
        }


        /// <summary>
        /// 获取全部角色
        /// </summary>
        [HttpGet]
        [HttpPost]
        [Route("api/RoleManager/GetAll")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetAll()
        {

            try
            {               
                // Unlike GetPage, this returns the raw Role entities and includes the
                // administrator role.
                var all = (await this._dbContext.RoleRepo.Connection.GetAllAsync<Role>()).ToList();                
                return this.Success("获取成功", all);
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
            finally
            {
            }

        }


        /// <summary>
        /// 添加角色
        /// </summary>
        [HttpPost]
        [Route("api/RoleManager/Add")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Add(RoleViewModel viewModel)
        {
            if (viewModel == null)
            {
                return this.Error("请求数据错误");
            }

            IDbTransaction transaction = null;
            IDbConnection connection = null;

            try
            {
                // The connection is taken from the transaction so the duplicate check and the
                // insert run on the same connection and transaction.
                transaction = this._dbContext.BeginTransaction();
                connection = transaction.Connection;
                var all = (await connection.GetAllAsync<Role>(transaction)).AsQueryable();

                // Code must be unique; the comparison is exact and case-sensitive, so "Admin" and
                // "admin" count as different codes.
                if (all.Any(x => x.Code == viewModel.Code))
                {
                    // Returning here skips Commit; the finally block still disposes the
                    // transaction and connection.
                    return this.Error("此角色编码已存在");
                }

                // ID is left unset for the database to assign; both timestamps take the same local
                // server time.
                var roleModel = new Telvevan.Core.Data.Role()
                {
                    Code = viewModel.Code,
                    Name = viewModel.Name,                
                    CreateTime = DateTime.Now,
                    UpdateTime = DateTime.Now,
                };

               
                // Dapper.Contrib's InsertAsync returns the generated key for a single entity, so a
                // positive value means a row was created.
                var rst = await connection.InsertAsync(roleModel, transaction);

                if (rst > 0)
                {
                    transaction.Commit();
                    return this.Success("添加成功");
                }
                else
                {
                    transaction.Rollback();
                    return this.Error("添加失败");
                }
            }
            catch (Exception ex)
            {

                // The null-conditional call covers an exception thrown by BeginTransaction itself,
                // before a transaction exists.
                transaction?.Rollback();
                return this.Error(ex.Message, ex);
            }
            finally
            {
                // Runs on every path, including the early returns, so the transaction and its
                // connection are always released.
                if (transaction != null)
                {
                    transaction.Dispose();
                }

                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }


        /// <summary>
        /// 修改
        /// </summary>
        [HttpPost]
        [Route("api/RoleManager/Edit")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Edit(RoleViewModel viewModel)
        {
            if (viewModel == null)
            {
                return this.Error("请求数据错误");
            }

            IDbTransaction transaction = null;
            IDbConnection connection = null;

            try
            {
                transaction = this._dbContext.BeginTransaction();
                connection = transaction.Connection;

                var users = (await this._dbContext.UserRepo.Connection.GetAllAsync<User>()).AsQueryable();


                // The role is looked up by the posted ID; a missing row ends the request before
                // anything is written.
                var model = (await this._dbContext.RoleRepo.FindAllAsync(x => x.ID == viewModel.ID)).FirstOrDefault();
                if (model == null)
                {
                    return this.Error("角色不存在");
                }
                // Only Name and UpdateTime change; Code can't be edited here, which is why no
                // uniqueness check is repeated.
                model.Name = viewModel.Name;              
                model.UpdateTime = DateTime.Now;

                // UpdateAsync returns true when a row matching the entity's key was updated.
                var rst = await connection.UpdateAsync(model, transaction);

                if (rst)
                {
                    transaction.Commit();
                    return this.Success("修改成功");
                }
                else
                {
                    transaction.Rollback();
                    return this.Error("修改失败");
                }
            }
            catch (Exception ex)
            {
                transaction?.Rollback();
                return this.Error(ex.Message, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }

                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }


        /// <summary>
        /// 删除
        /// </summary>
        [HttpGet]
        [Route("api/RoleManager/Remove")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async System.Threading.Tasks.Task<IHttpActionResult> Remove(string id)
        {
            int roleID = 0;
            // The id must be a 32-bit integer string: "12" becomes 12, while "", "abc" or a value
            // beyond Int32 range is rejected.
            if (string.IsNullOrEmpty(id) || !Int32.TryParse(id, out roleID))
            {
                return this.Error("请求数据错误");
            }

            IDbTransaction transaction = null;
            IDbConnection connection = null;

            try
            {
                transaction = this._dbContext.BeginTransaction();
                connection = transaction.Connection;
             
                var role = (await this._dbContext.RoleRepo.FindAllAsync(x => x.ID == roleID)).FirstOrDefault();

                if (role == null)
                {
                    return this.Error("数据不存在");
                }

                // The two built-in roles can't be deleted; the code comparison is exact, so a role
                // coded "Service" is not protected.
                if (role.Code == "service")
                {
                    return this.Error("不允许删除默认Service角色.");
                }

                if (role.Code == "administrator")
                {
                    return  this.Error("不允许删除默认Administrator角色.");
                }

                // DeleteAsync removes the row by the entity's key and returns true if one was
                // deleted, inside the same transaction as the checks.
                var rst = await connection.DeleteAsync(role, transaction);

                if (rst)
                {
                    transaction.Commit();
                    return this.Success("删除成功");
                }
                else
                {
                    transaction.Rollback();
                    return this.Error("删除失败");
                }
            }
            catch (Exception ex)
            {

                transaction?.Rollback();
                return this.Error(ex.Message, ex);
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }

                if (connection != null)
                {
                    connection.Dispose();
                }
            }
        }



#endregion
    }
}
