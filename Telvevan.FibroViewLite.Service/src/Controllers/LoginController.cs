/*
 * Handles account sign-in, sign-out, current-user lookup and password reset for web callers and
 * desktop callers, and keeps the signed-in user in the OWIN session. SignIn checks the account,
 * the password hash, the role and the activation state in that order, and only then writes the
 * user fields into the session. GetLoginUser later reads them back. The two Desktop endpoints read
 * the raw JSON body, turn it into a view model and hand it to SignIn or ResetPassword.
 * ResetPassword changes the stored hash inside a database transaction and accepts either the old
 * password or the license recovery code.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.Core.Helpers;
using Telvevan.FibroViewLite;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Connectivity;
using Telvevan.FibroViewLite.DS;
using Telvevan.FibroViewLite.Middlewares;
using Telvevan.FibroViewLite.ViewModels;
using Newtonsoft.Json;
using Dapper.Contrib.Extensions;
using Telvevan.Core.Data.Sqlite;
using Telvevan.QRCode;
using Telvevan.FibroViewLite.Service;

namespace Telvevan.FibroViewLite.Controllers
{
    /// <summary>
    /// Login controller
    /// </summary>
    public class LoginController : ApiControllerBase
    {
        /// <summary>
        /// Supplies the activation info. Both SignIn and ResetPassword read it before touching the
        /// session or the user row.
        /// </summary>
        private IServiceManager _serviceManager;

        /// <summary>
        /// Gives access to the user and role repositories and opens the transaction used by
        /// ResetPassword.
        /// </summary>
        private IDbContext _dbContext;

        /// <summary>
        /// Creates a new instance of the <see cref="LoginController"/>
        /// </summary>
        /// <param name="serviceContainer">An <see cref="IServiceContainer"/> hosted by current server workspace</param>
        public LoginController(IServiceContainer serviceContainer, IDbContext dbCxt, IServiceManager serviceManager) : 
            base(serviceContainer)
        {
            _dbContext = dbCxt;
            _serviceManager = serviceManager;
        }

        /// <summary>
        /// Web端 用户登陆
        /// <para>示例：{ "Account": "user01", "Password": "1234" }</para>
        /// <para>返回示例：{ "StatusId": 1, "Message": "登陆成功", "Data": {"ID":2,"Account":"user01","Name":"User","RoleCode":"administrator","ExtendID":"","SessionID":"cc7ad4bd-0607-40d5-9363-468aa6341f70","RoleName":"Administrator","CreateTime":"","UpdateTime":""}}</para>
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/Login/SignIn")]
        public async Task<IHttpActionResult> SignIn(LoginOnViewModel viewModel)
        {            
            // An empty field, an unknown account and a wrong password all return the same message,
            // so the response does not show which check failed.
            if (string.IsNullOrEmpty(viewModel?.Account) || string.IsNullOrEmpty(viewModel.Password))
            {
                return Error("用户名或密码错误");
            }

            try
            {
                var users = await _dbContext.UserRepo.FindAllAsync(x => x.Account == viewModel.Account);
                var user = users.FirstOrDefault();
                if (user == null)
                {
                    return Error("用户名或密码错误");
                }

                // The plain password is checked against the stored hash and is never compared
                // directly. The same call is used for the old password in ResetPassword.
                if (!PasswordHash.ValidatePassword(viewModel.Password, user.Password))
                {
                    return Error("用户名或密码错误");
                }

                //从桌面直连程序非admin或常规用户，跳过此验证
                if (!viewModel.IgnoreRoleCheck && user.RoleCode != "administrator" && user.RoleCode != "service")
                {
                    return Error("Permission Denied.");                    
                }

                //验证激活码
                var activationInfo = await _serviceManager.GetActivationInfoAsync();
                // Sign-in needs activation info that is present, activated and has a License. All
                // three missing cases return the same error.
                if (activationInfo != null)
                {
                    if (!activationInfo.IsActivated || activationInfo.License == null)
                    {
                        return Error("非法License");
                    }                    
                }
                else
                {
                    return Error("非法License");
                }

                // The session is written only after every check has passed. GetLoginUser later
                // reads the "UserID" key stored here.
                var session = Request.GetOwinContext().GetSession();
                session["UserID"] = user.ID;
                session["Account"] = user.Account;
                session["Name"] = user.Name;
                session["RoleCode"] = user.RoleCode;
                // RoleName comes from the first role whose Code equals the user's RoleCode, and it
                // is null when no such role exists.
                var roles = await _dbContext.RoleRepo.FindAllAsync(x => x.Code == user.RoleCode);
                var result = new
                {
                    ID = user.ID,
                    Account = user.Account,
                    Name = user.Name,
                    RoleCode = user.RoleCode,
                    ExtendID = user.ExtendID ,
                    SessionID = session.SessionID,
                    RoleName = roles.FirstOrDefault()?.Name ,
                    CreateTime = user.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    UpdateTime = user.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss")
                };
                return Success("登录成功", result);
            }
            catch (Exception ex)
            {
                // Any exception from the repositories or the session is returned as an error
                // result instead of being rethrown.
                return Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// 从桌面直连程序获取测量数据导出、登录session
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/Login/SignInDesktop")]
        public async Task<IHttpActionResult> SignInDesktop()
        {
            try
            {
                // The body is read as raw text instead of being bound by Web API, so an empty body
                // can be rejected here with its own message.
                var json = await Request.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(json))
                {
                    return Error("参数错误");
                }
                // TypeNameHandling.None means no type names in the JSON are used when the view
                // model is built.
                var setting = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    TypeNameHandling = TypeNameHandling.None
                };
                // If the body is the JSON literal null, viewModel is null, the next call throws,
                // and the catch below returns the error.
                var viewModel = JsonConvert.DeserializeObject<LoginOnViewModel>(json, setting);

                // The flag is set before SignIn is called, so SignIn's role check sees it.
                viewModel.SetRoleCheckOrNot(true);
                var signInResult = await SignIn(viewModel);
                var session = Request.GetOwinContext().GetSession();
                // The session lifetime is set to 2 minutes after SignIn has run, whether sign-in
                // succeeded or not. The result from SignIn is passed back unchanged.
                session.ExpireMinute = 2;//会话保持
                return signInResult;
            }
            catch (Exception ex)
            {
                return Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// 获取登录用户
        /// </summary>
        /// <returns></returns>
        [HttpGet, HttpPost, Route("api/Login/GetLoginUser")]
        public async Task<IHttpActionResult> GetLoginUser()
        {
            try
            {
                var ctx = Request.GetOwinContext();
                var session = ctx.GetSession();
                // With no "UserID" in the session, or no matching user row, the call still
                // succeeds but returns null data.
                if (session["UserID"] != null)
                {
                    var userID = Convert.ToInt32(session["UserID"]);
                    var users = await _dbContext.UserRepo.FindAllAsync(x => x.ID == userID);
                    var user = users.FirstOrDefault();
                    if (user != null)
                    {
                        var roles = await _dbContext.RoleRepo.FindAllAsync(x => x.Code == user.RoleCode);
                        var result = new LoginUserViewModel()
                        {
                            ID = user.ID,
                            Account = user.Account,
                            Name = user.Name,
                            RoleCode = user.RoleCode,
                            RoleName = roles.FirstOrDefault()?.Name,                            
                            CreateTime = user.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            UpdateTime = user.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        return Success("获取成功", result);
                    }
                }

                return Success("获取成功", null);
            }
            catch (Exception ex)
            {
                return Error(ex.Message, ex);
            }
        }
        /// <summary>
        /// 重置用户密码
        /// </summary>
        /// <param name="viewModel">视图模型</param>
        /// <returns></returns>
        [HttpPost, Route("api/Login/ResetPassword")]
        public async Task<IHttpActionResult> ResetPassword(ResetPasswordViewModel viewModel)
        {
            IDbTransaction transaction = null;
            IDbConnection connection = null;
            try
            {
                var recoveryCode = string.Empty;
                // Unlike SignIn, null activation info does not stop a reset. It only leaves
                // recoveryCode empty, so the reset then depends on the old password alone.
                var activationInfo = await _serviceManager.GetActivationInfoAsync();
                if (activationInfo != null)
                {
                    if (!activationInfo.IsActivated || activationInfo.License == null)
                    {
                        return Error("License " + activationInfo.StatusText);
                    }
                    recoveryCode = activationInfo.License.RecoveryCode;
                }
                // The transaction is begun before the user lookup. An early return below leaves it
                // uncommitted, and the finally block disposes it.
                transaction = _dbContext.BeginTransaction();
                connection = transaction.Connection;
                var users = await _dbContext.UserRepo.FindAllAsync(x => x.Account == viewModel.Account);
                var user = users.FirstOrDefault();
                if (user == null)
                {
                    return Error("用户不存在");
                }
                var matchOld = PasswordHash.ValidatePassword(viewModel.OldPassword, user.Password);
                // An empty recovery code never matches. Otherwise the comparison is exact and
                // case-sensitive. For example, with a recovery code "ABC", an OldPassword of "abc"
                // does not match.
                var matchRecoveryCode = !string.IsNullOrEmpty(recoveryCode) && string.Equals(viewModel.OldPassword, recoveryCode);
                if (!matchOld && !matchRecoveryCode)
                {
                    return Error("用户名或密码错误");
                }
                // The new password is stored only as a fresh hash. UpdateTime is set at the same
                // moment, so it records when the reset happened.
                user.Password = PasswordHash.CreateHash(viewModel.Password);
                user.UpdateTime = DateTime.Now;
                // The update runs on the transaction's connection and returns false when no row
                // was changed. That case rolls back and reports failure.
                var ret = await connection.UpdateAsync(user, transaction);
                if (ret)
                {
                    transaction.Commit();
                    return Success("修改成功");
                }

                transaction.Rollback();
                return Error("修改失败");
                
            }
            catch (Exception ex)
            {
                // Rollback runs only when a transaction was begun. An exception thrown before
                // BeginTransaction leaves transaction null.
                transaction?.Rollback();
                return Error(ex.Message, ex);
            }
            finally
            {
                // The connection and the transaction are disposed on every exit path, including
                // the early returns above.
                connection?.Dispose();
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// 从桌面直连程序重置用户密码
        /// </summary>
        /// <returns></returns>
        [HttpPost, Route("api/Login/ResetPasswordDesktop")]
        public async Task<IHttpActionResult> ResetPasswordDesktop()
        {
            try
            {
                var json = await Request.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(json))
                {
                    return Error("参数错误");
                }
                var setting = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    TypeNameHandling = TypeNameHandling.None
                };
                // Same deserialization settings as SignInDesktop. ResetPassword then does all the
                // checks itself.
                var viewModel = JsonConvert.DeserializeObject<ResetPasswordViewModel>(json, setting);                
                return await ResetPassword(viewModel);
            }
            catch (Exception ex)
            {
                return Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// 退出登陆
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("api/Login/SignOut")]
        public IHttpActionResult SignOut()
        {
            try
            {
                // Clears the whole session, so the user keys written by SignIn are gone.
                Request.GetOwinContext().ClearSession();
                return Success("退出成功");
            }
            catch (Exception ex)
            {
                return Error(ex.Message, ex);
            }
        }
    }
}
