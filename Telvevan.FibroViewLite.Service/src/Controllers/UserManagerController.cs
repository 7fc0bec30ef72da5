/*
 * Web API actions over the User table. Each one validates the request, reads or writes users
 * through the injected data context (repository queries, plus Dapper.Contrib calls on its
 * connection), and answers with Success or Error. Any exception inside becomes an Error carrying
 * its message. Add and Edit both require the posted RoleCode to name an existing role, and Add
 * also refuses an account that is already taken. Edit leaves the stored hash alone, while Add and
 * ResetPassword hash a new password once CheckPassword accepts it.
 */
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.Core.Helpers;
using Telvevan.FibroViewLite.Data;
using Telvevan.FibroViewLite.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace Telvevan.FibroViewLite.Controllers
{
    /// <summary>
    /// User maintenance endpoints (api/UserManager/*), behind the same login check as the roles, answering
    /// through Success or Error. Passwords are stored as PasswordHash hashes and never sent back; as the
    /// administrator role is kept out of the role pages, its users are neither listed nor removed here.
    /// </summary>
    public class UserManagerController : ApiControllerBase
    {
        /// <summary>
        /// Gives both repository queries (FindAllAsync) and the raw connection used for the
        /// Dapper.Contrib calls.
        /// </summary>
        IDbContext _dbContext = null;
        public UserManagerController(IServiceContainer serviceContainer, IDbContext dbCxt)
            : base(serviceContainer)
        {
            this._dbContext = dbCxt;
        }

        /// <summary>
        /// 获取分页: the Search keys Account and Name match parts of those fields.
        /// </summary>
        [HttpPost]
        [Route("api/UserManager/GetPage")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async Task<IHttpActionResult> GetPage(PageRequestViewModel pageRequest)
        {
            // A missing or unreadable body is refused before any query runs.
            if (pageRequest == null)
            {
                return this.Error("请求数据错误");
            }

            try
            {
                // Roles are loaded once so that RoleName can be filled below without a query per
                // user. A user whose RoleCode matches no role gets a null RoleName.
                var roles = (await this._dbContext.RoleRepo.Connection.GetAllAsync<Role>()).ToList();
                // The whole table is loaded and then filtered in memory. Administrator rows are
                // dropped before paging, so they are not counted in TotalCount either.
                var all = (await this._dbContext.UserRepo.Connection.GetAllAsync<User>()).AsQueryable()
                    .Where(x => x.RoleCode != "administrator");
                // A null Search counts as empty, unknown keys are ignored, and several filters
                // combine as AND. Example: Account "ad" with Name "Li" keeps users whose account
                // contains "ad" and whose name contains "Li", compared case-sensitively.
                foreach (var item in pageRequest.Search ?? new Dictionary<string, string>())
                {
                    if (string.Equals(item.Key, "Account", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each foreach iteration has its own item variable, so every deferred
                        // filter keeps its own search value.
                        all = all.Where(x => x.Account.IndexOf(item.Value) > -1);
                    }
                    else if (string.Equals(item.Key, "Name", StringComparison.OrdinalIgnoreCase))
                    {
                        // A null name is treated as empty. It matches only an empty search value,
                        // which in turn matches every user.
                        all = all.Where(x => (x.Name ?? "").IndexOf(item.Value) > -1);
                    }
                }
                int dataCount = 0, totalPage = 0;
                // ForPage counts the rows and returns one page. Example: 23 users with PageSize 10
                // give 3 pages, and a PageIndex of 5 is clamped to 2, returning the last three
                // users.
                var pageRes = all.ForPage(pageRequest.PageSize, pageRequest.PageIndex, ref dataCount, ref totalPage).ToList();
                // The request object is returned with its totals and data filled in.
                pageRequest.TotalCount = dataCount;
                pageRequest.TotalPage = totalPage;
                // The view model has no password field, so hashes never leave the service.
                pageRequest.Data = pageRes.Select(x => new UserViewModel()
                {
                    ID = x.ID,
                    Account = x.Account,
                    Name = x.Name,
                    RoleCode = x.RoleCode,
                    RoleName = roles.FirstOrDefault(r => r.Code == x.RoleCode)?.Name,
                    ExtendID = x.ExtendID,
                    CreateTime = x.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    UpdateTime = x.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                }).ToList();

                return this.Success("获取成功", pageRequest);
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        [HttpPost]
        [Route("api/UserManager/Add")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async Task<IHttpActionResult> Add(UserViewModel viewModel)
        {
            // A null body or an empty account is refused first. Because of that, CheckPassword
            // only runs with a non-null view model.
            var refused = string.IsNullOrEmpty(viewModel?.Account) ? "请求数据错误" : CheckPassword(viewModel);
            if (refused != null)
            {
                return this.Error(refused);
            }

            try
            {
                // The account must match exactly to count as taken.
                if ((await this._dbContext.UserRepo.FindAllAsync(x => x.Account == viewModel.Account)).Any())
                {
                    return this.Error("此账号已存在");
                }
                if (!(await this._dbContext.RoleRepo.FindAllAsync(x => x.Code == viewModel.RoleCode)).Any())
                {
                    return this.Error("角色不存在");
                }

                // Only the hash is stored. CreateTime and UpdateTime both start at the time of the
                // request.
                var user = new User()
                {
                    Account = viewModel.Account,
                    Name = viewModel.Name,
                    Password = PasswordHash.CreateHash(viewModel.Password),
                    RoleCode = viewModel.RoleCode,
                    ExtendID = viewModel.ExtendID,
                    CreateTime = DateTime.Now,
                    UpdateTime = DateTime.Now,
                };
                // Dapper.Contrib's InsertAsync returns the new row's key, so a positive value
                // means the row was written.
                var rst = await this._dbContext.UserRepo.Connection.InsertAsync(user);
                return rst > 0 ? this.Success("添加成功") : this.Error("添加失败");
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 修改: Name, RoleCode and ExtendID change; the Account and the password are kept.
        /// </summary>
        [HttpPost]
        [Route("api/UserManager/Edit")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async Task<IHttpActionResult> Edit(UserViewModel viewModel)
        {
            if (viewModel == null)
            {
                return this.Error("请求数据错误");
            }

            try
            {
                // The user is found by ID. Account and Password are not touched by this edit.
                var model = (await this._dbContext.UserRepo.FindAllAsync(x => x.ID == viewModel.ID)).FirstOrDefault();
                if (model == null)
                {
                    return this.Error("用户不存在");
                }
                if (!(await this._dbContext.RoleRepo.FindAllAsync(x => x.Code == viewModel.RoleCode)).Any())
                {
                    return this.Error("角色不存在");
                }

                model.Name = viewModel.Name;
                model.RoleCode = viewModel.RoleCode;
                model.ExtendID = viewModel.ExtendID;
                model.UpdateTime = DateTime.Now;
                // UpdateAsync returns true when the row was updated.
                var rst = await this._dbContext.UserRepo.Connection.UpdateAsync(model);
                return rst ? this.Success("修改成功") : this.Error("修改失败");
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 删除
        /// </summary>
        [HttpGet]
        [Route("api/UserManager/Remove")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async Task<IHttpActionResult> Remove(string id)
        {
            int userID = 0;
            // The id must parse as an integer. An empty string or "abc" is refused without a
            // query.
            if (string.IsNullOrEmpty(id) || !Int32.TryParse(id, out userID))
            {
                return this.Error("请求数据错误");
            }

            try
            {
                var user = (await this._dbContext.UserRepo.FindAllAsync(x => x.ID == userID)).FirstOrDefault();
                if (user == null)
                {
                    return this.Error("数据不存在");
                }
                // This refusal holds even for a caller who knows the ID of a user that GetPage
                // hides.
                if (user.RoleCode == "administrator")
                {
                    return this.Error("不允许删除Administrator用户.");
                }

                var rst = await this._dbContext.UserRepo.Connection.DeleteAsync(user);
                return rst ? this.Success("删除成功") : this.Error("删除失败");
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 重置密码: sets the user's password to Password, confirmed by Password2.
        /// </summary>
        [HttpPost]
        [Route("api/UserManager/ResetPassword")]
        [FibroViewLite.Validation.LoginCheck("service", "administrator")]
        public async Task<IHttpActionResult> ResetPassword(UserViewModel viewModel)
        {
            // Only ID and the two passwords are needed. The old password is not asked for.
            var refused = viewModel == null ? "请求数据错误" : CheckPassword(viewModel);
            if (refused != null)
            {
                return this.Error(refused);
            }

            try
            {
                var model = (await this._dbContext.UserRepo.FindAllAsync(x => x.ID == viewModel.ID)).FirstOrDefault();
                if (model == null)
                {
                    return this.Error("用户不存在");
                }

                // The new hash replaces the old one outright.
                model.Password = PasswordHash.CreateHash(viewModel.Password);
                model.UpdateTime = DateTime.Now;
                var rst = await this._dbContext.UserRepo.Connection.UpdateAsync(model);
                return rst ? this.Success("重置成功") : this.Error("重置失败");
            }
            catch (Exception ex)
            {
                return this.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns null when the password is accepted, or else the message to send back. The empty
        /// check comes first. Example: "" and "" fail as empty, and "abc" with "abd" fails as a
        /// mismatch.
        /// </summary>
        private static string CheckPassword(UserViewModel viewModel)
        {
            if (string.IsNullOrEmpty(viewModel.Password))
            {
                return "密码不能为空";
            }
            return viewModel.Password == viewModel.Password2 ? null : "两次输入的密码不一致";
        }
    }
}
