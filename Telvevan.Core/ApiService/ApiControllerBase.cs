using System;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Web.Http;
using Telvevan.Core.Data.Expression;

namespace Telvevan.Core.ApiService
{
    /// <summary>
    /// Base of the service's controllers: its answers are { StatusId, Message, Data } in JSON, StatusId 1 for
    /// success and 0 for an error.
    /// </summary>
    public abstract class ApiControllerBase : ApiController
    {
        protected readonly ILogger _log;
        protected readonly IConfiguration _config;

        protected ApiControllerBase(IServiceContainer container)
        {
            _log = container.Resolve<ILogger>();
            _config = container.Resolve<IConfiguration>();
        }

        protected IHttpActionResult Success(string message, object data = null)
        {
            return Json(new { StatusId = 1, Message = message, Data = data });
        }

        protected IHttpActionResult Error(string message, Exception exception = null)
        {
            if (exception != null)
                _log.Error(message, exception);
            return Json(new { StatusId = 0, Message = message, Data = (object)null });
        }

        /// <summary>
        /// A failure: answered with status 500.
        /// </summary>
        protected IHttpActionResult Error(Exception exception)
        {
            _log.Error(exception);
            return Content(HttpStatusCode.InternalServerError, new { StatusId = 0, Message = exception.Message, Data = (object)null }, new JsonMediaTypeFormatter());
        }

        /// <summary>
        /// Runs the action on the pool; a failure becomes <see cref="Error(Exception)"/>.
        /// </summary>
        protected Task<IHttpActionResult> TaskTry(Func<IHttpActionResult> action)
        {
            return Task.Run(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception e)
                {
                    return Error(e);
                }
            });
        }

        /// <summary>
        /// The predicate that a client proxy sent, written by <see cref="ExpressionSerializer"/>.
        /// </summary>
        protected Expression<Func<T, bool>> GetExpression<T>(string text)
        {
            return ExpressionSerializer.Deserialize<T>(text);
        }
    }
}
