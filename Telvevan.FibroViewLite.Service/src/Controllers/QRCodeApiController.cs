/*
 * Serves a POST endpoint that builds a QR code for an exam. The body's parameter collection must
 * hold an "id", which is matched against exam ExamUID through the database context. The exam that
 * is found is turned into a message and passed, together with the URI options and the full
 * parameter collection, to the injected QR code service, whose result is returned as JSON. Any
 * failure, a missing id included, goes through the base class's Error response.
 */
using Autofac;
using Telvevan.Common.QRCoder;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Service;
using Telvevan.QRCode;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace Telvevan.FibroViewLite.Controllers
{
    public class QRCodeApiController : ApiControllerBase
    {
        IQRCodeService<Message> _qrCodeService;
        IDbContext _dbContext;
        public QRCodeApiController(IServiceContainer serviceContainer, IQRCodeService<Message> qrCodeService, IDbContext dbCxt) : base(serviceContainer)
        {
            _qrCodeService = qrCodeService;
            _dbContext = dbCxt;
        }
        [HttpPost]
        public async Task<IHttpActionResult> Post([FromUri]QRCodeCreationOptions options, [FromBody]ParameterCollection parameters)
        {
            try
            {
                if (parameters.ContainsKey("id"))
                {
                    var id = parameters["id"];
                    var exam = _dbContext.ExamRepo.Find(e => e.ExamUID == id);
                    // When no exam has this ExamUID, msg is null and the QR code service is still
                    // called with it.
                    var msg = exam?.ToMessage();
                    var qrCode = _qrCodeService.CreateQRCode(options, parameters, msg);
                    return Json(qrCode);
                }
                else
                {
                    // Thrown here so that the catch below turns a missing id into the same Error
                    // response as any other failure.
                    throw new Exception("id is missing in the parameter collection");
                }
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }        
    }
}
