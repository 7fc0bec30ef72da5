/*
 * Web API action filter that rejects a request unless its OWIN session holds a "Name" value and,
 * when role codes are given, a "RoleCode" among them. Rejecting sets a 401 response on the action
 * context, which keeps the action from running; any exception is logged and rethrown.
 */
using Telvevan.Core.Logging;
using Telvevan.FibroViewLite.Middlewares;
using log4net;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Telvevan.FibroViewLite.Validation
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class LoginCheckAttribute : ActionFilterAttribute
    {
        private static readonly ESLogger _logger = new ESLogger(log4net.LogManager.GetLogger("FsConnect.Service"));
        public string[] RoleCodes { get; set; }

        /// <summary>
        /// With no arguments RoleCodes is an empty array, so any logged-in session passes; stacked
        /// filters each check their own codes, so a request must satisfy all of them.
        /// </summary>
        public LoginCheckAttribute(params string[] roleCodes)
        {
            RoleCodes = roleCodes;
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            try
            {
                // The as-cast yields null when the stored context is not an OwinContext, and the
                // request is then rejected.
                var context = actionContext.Request.Properties["MS_OwinContext"] as Microsoft.Owin.OwinContext;

                if (context == null)
                {
                    Unauthorized(actionContext);
                    base.OnActionExecuting(actionContext);
                    return;
                }

                var session = context.GetSession();
                if (session == null || session["Name"] == null)
                {
                    Unauthorized(actionContext);
                    base.OnActionExecuting(actionContext);
                    return;
                }

                if (RoleCodes != null && RoleCodes.Length != 0)
                {
                    // The role code is compared exactly and case-sensitively against the listed
                    // codes.
                    var roleCode = session["RoleCode"].ToString();
                    if (!RoleCodes.Contains(roleCode))
                    {
                        Unauthorized(actionContext);
                    }
                }

                base.OnActionExecuting(actionContext);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                throw;
            }
        }

        protected virtual void Unauthorized(HttpActionContext actionContext)
        {
            // The body is a fixed string with success false and a message; a subclass can override
            // this method to shape the rejection differently.
            actionContext.Response = new HttpResponseMessage(HttpStatusCode.Unauthorized)
            {
                Content = new StringContent("{success:false,message:'没有权限'}")
            };
        }
    }
}
