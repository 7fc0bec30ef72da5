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
        private IServiceManager _serviceManager;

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
            if (string.IsNullOrEmpty(viewModel?.Account) || string.IsNullOrEmpty(viewModel.Password))
            {
                return Error("用户名或密码错误");
            }

            try
            {
                var x0 = await _dbContext.UserRepo.FindAllAsync(x => x.Account == viewModel.Account);
                var exist = x0.FirstOrDefault();
                if (exist == null)
                {
                    return Error("用户名或密码错误");
                }

                if (!PasswordHash.ValidatePassword(viewModel.Password, exist.Password))
                {
                    return Error("用户名或密码错误");
                }

                //从桌面直连程序非admin或常规用户，跳过此验证
                if (!viewModel.IgnoreRoleCheck && exist.RoleCode != "administrator" && exist.RoleCode != "service")
                {
                    return Error("Permission Denied.");                    
                }

                //验证激活码
                var activationInfo = await _serviceManager.GetActivationInfoAsync();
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

                var session = Request.GetOwinContext().GetSession();
                session["UserID"] = exist.ID;
                session["Account"] = exist.Account;
                session["Name"] = exist.Name;
                session["RoleCode"] = exist.RoleCode;
                var x01 = await _dbContext.RoleRepo.FindAllAsync(x => x.Code == exist.RoleCode);
                var result = new
                {
                    ID = exist.ID,
                    Account = exist.Account,
                    Name = exist.Name,
                    RoleCode = exist.RoleCode,
                    ExtendID = exist.ExtendID ,
                    SessionID = session.SessionID,
                    RoleName = x01.FirstOrDefault()?.Name ,
                    CreateTime = exist.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    UpdateTime = exist.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss")
                };
                return Success("登录成功", result);
            }
            catch (Exception ex)
            {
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
                var jrm = await Request.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(jrm))
                {
                    return Error("参数错误");
                }
                var setting = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    TypeNameHandling = TypeNameHandling.None
                };
                var viewModel = JsonConvert.DeserializeObject<LoginOnViewModel>(jrm, setting);

                viewModel.SetRoleCheckOrNot(true);
                var listResult = await SignIn(viewModel);
                var session = Request.GetOwinContext().GetSession();
                session.ExpireMinute = 2;//会话保持
                return listResult;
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
                if (session["UserID"] != null)
                {
                    var userID = Convert.ToInt32(session["UserID"]);
                    var x1 = await _dbContext.UserRepo.FindAllAsync(x => x.ID == userID);
                    var exist = x1.FirstOrDefault();
                    if (exist != null)
                    {
                        var x2 = await _dbContext.RoleRepo.FindAllAsync(x => x.Code == exist.RoleCode);
                        var result = new LoginUserViewModel()
                        {
                            ID = exist.ID,
                            Account = exist.Account,
                            Name = exist.Name,
                            RoleCode = exist.RoleCode,
                            RoleName = x2.FirstOrDefault()?.Name,                            
                            CreateTime = exist.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            UpdateTime = exist.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss")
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
                var activationInfo = await _serviceManager.GetActivationInfoAsync();
                if (activationInfo != null)
                {
                    if (!activationInfo.IsActivated || activationInfo.License == null)
                    {
                        return Error("License " + activationInfo.StatusText);
                    }
                    recoveryCode = activationInfo.License.RecoveryCode;
                }
                transaction = _dbContext.BeginTransaction();
                connection = transaction.Connection;
                var x0 = await _dbContext.UserRepo.FindAllAsync(x => x.Account == viewModel.Account);
                var exist = x0.FirstOrDefault();
                if (exist == null)
                {
                    return Error("用户不存在");
                }
                var matchOld = PasswordHash.ValidatePassword(viewModel.OldPassword, exist.Password);
                var matchRecoveryCode = !string.IsNullOrEmpty(recoveryCode) && string.Equals(viewModel.OldPassword, recoveryCode);
                if (!matchOld && !matchRecoveryCode)
                {
                    return Error("用户名或密码错误");
                }
                exist.Password = PasswordHash.CreateHash(viewModel.Password);
                exist.UpdateTime = DateTime.Now;
                var ret = await connection.UpdateAsync(exist, transaction);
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
                transaction?.Rollback();
                return Error(ex.Message, ex);
            }
            finally
            {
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
                var jrm = await Request.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(jrm))
                {
                    return Error("参数错误");
                }
                var setting = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.DateTimeOffset,
                    TypeNameHandling = TypeNameHandling.None
                };
                var viewModel = JsonConvert.DeserializeObject<ResetPasswordViewModel>(jrm, setting);                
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
