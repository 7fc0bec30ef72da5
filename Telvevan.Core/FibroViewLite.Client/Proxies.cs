/*
 * Turns calls on the service interfaces into HTTP requests on routes under the configured
 * endpoint, through ServiceProxy's Get, Post and Delete helpers. Route segments and query values
 * go through Uri.EscapeDataString. A body that is already HttpContent, such as a serialized
 * predicate or a file stream, is sent unchanged; any other body is sent as JSON. An error in the
 * response is thrown as HttpRequestException by the base class. MessageTemplateProxy adds no calls
 * of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;
using Telvevan.Core.Pagination;

namespace Telvevan.FibroViewLite.Client
{
    public class ExamServiceProxy : ServiceProxy, IExamService
    {
        public ExamServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        /// <summary>
        /// The route answers with an array; the result is its first element, or null when the array
        /// is empty or the response value is null.
        /// </summary>
        public async Task<Exam> GetById(string examUid) =>
            (await Get<Exam[]>($"exambyid/{Uri.EscapeDataString(examUid)}"))?.FirstOrDefault();

        public Task<Exam> Create(Exam exam) => Post<Exam>("createexam", exam);

        public Task<bool> Update(Exam exam) => Post<bool>("updateexam", exam);

        /// <summary>
        /// The base class serializes a null body to the JSON text null, so the request still
        /// carries a body.
        /// </summary>
        public Task<bool> AssignToPatient(string examUid, int patientId) =>
            Post<bool>($"assign/{Uri.EscapeDataString(examUid)}/{patientId}", null);

        /// <summary>
        /// The bool is written into the query as "True" or "False". The predicate text is a
        /// StringContent, so Post sends it as-is rather than wrapping it in JSON.
        /// </summary>
        public async Task<IEnumerable<Exam>> Query(Expression<Func<Exam, bool>> predicate, bool details = false) =>
            await Post<Exam[]>($"examquery?details={details}", new StringContent(ExpressionSerializer.Serialize(predicate)));

        public async Task<IEnumerable<ExamBasic>> GetHistoricalExamsByPatient(string patientId) =>
            await Get<ExamBasic[]>($"historicalexamsbypatient/{Uri.EscapeDataString(patientId)}");

        /// <summary>
        /// A null name or code is sent as an empty query value instead of failing in
        /// EscapeDataString.
        /// </summary>
        public async Task<IEnumerable<Exam>> FussyQuery(string name, string code) =>
            await Get<Exam[]>($"fussyquery?name={Uri.EscapeDataString(name ?? "")}&code={Uri.EscapeDataString(code ?? "")}");

        public async Task<IEnumerable<Exam>> Search(ExamFilter filter) => await Post<Exam[]>("searchexam", filter);

        /// <summary>
        /// This goes out as an HTTP DELETE through the base helper, unlike DeleteById in
        /// PatientServiceProxy.
        /// </summary>
        public Task<bool> Delete(string examUid) => Delete<bool>($"deleteexam/{Uri.EscapeDataString(examUid)}");

        /// <summary>
        /// The result is whatever string the service returns for the published report.
        /// </summary>
        public Task<string> PublishReport(Report report) => Post<string>("api/report/publish", report);

        public Task<bool> RecallReport(string examUid) => Post<bool>($"api/report/recall/{Uri.EscapeDataString(examUid)}", null);

        /// <summary>
        /// Only the file name goes into the route; the directory part of the path stays local.
        /// </summary>
        public async Task<object> UploadExamFile(string path)
        {
            // The using wraps the awaited Post, so the file stays open until the upload has
            // finished.
            using (var file = File.OpenRead(path))
                return await Post<object>($"uploadexamfile/{Uri.EscapeDataString(Path.GetFileName(path))}", new StreamContent(file));
        }
    }

    public class PatientServiceProxy : ServiceProxy, IPatientService
    {
        public PatientServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<IEnumerable<Patient>> Query(Expression<Func<Patient, bool>> predicate, bool force = false) =>
            await Post<Patient[]>("patientquery", new StringContent(ExpressionSerializer.Serialize(predicate)));

        public Task<Patient> Create(Patient patient) => Post<Patient>("createpatient", patient);

        public Task<bool> Update(Patient patient) => Post<bool>("updatepatient", patient);

        public async Task<IEnumerable<Patient>> GetAll(bool force = false) => await Get<Patient[]>("allpatients");

        public async Task<Patient> GetById(string id) =>
            (await Get<Patient[]>($"patientbyid/{Uri.EscapeDataString(id)}"))?.FirstOrDefault();

        // The service reads the IDs as numbers; JSON strings of numbers read as numbers too.
        public async Task<IEnumerable<Patient>> GetByIds(IEnumerable<string> ids) => await Post<Patient[]>("patientbyids", ids);

        /// <summary>
        /// The paging values go into the route, and the filter goes into the body as JSON.
        /// </summary>
        public Task<PaginationResponse<Patient>> QueryPatientsWithPagination(int pageSize, int pageIndex, PatientFilter filter) =>
            Post<PaginationResponse<Patient>>($"querypatientswithpagination/{pageSize}/{pageIndex}", filter);

        public Task<bool> DeleteById(int id) => Get<bool>($"deletepatientbyid/{id}");
    }

    public class ReportingServiceProxy : ServiceProxy, IReportingService
    {
        public ReportingServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<IEnumerable<ExamStatistic>> GetExamStatistics() => await Get<ExamStatistic[]>("report/statistics/exam");

        public async Task<IEnumerable<double>> GetStiffnessStatistics() => await Get<double[]>("report/statistics/stiffness");

        public async Task<IEnumerable<double>> GetCapStatistics() => await Get<double[]>("report/statistics/cap");
    }

    public class MessageTemplateProxy : ServiceProxy, IMessageTemplateService
    {
        public MessageTemplateProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }
    }
}
