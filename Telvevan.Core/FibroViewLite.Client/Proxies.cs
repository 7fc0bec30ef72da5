using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Expression;

namespace Telvevan.FibroViewLite.Client
{
    public class ExamServiceProxy : ServiceProxy, IExamService
    {
        public ExamServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<Exam> GetById(string examUid) =>
            (await Get<Exam[]>($"exambyid/{Uri.EscapeDataString(examUid)}"))?.FirstOrDefault();

        public Task<Exam> Create(Exam exam) => Post<Exam>("createexam", exam);

        public Task<bool> Update(Exam exam) => Post<bool>("updateexam", exam);

        public Task<bool> AssignToPatient(string examUid, int patientId) =>
            Post<bool>($"assign/{Uri.EscapeDataString(examUid)}/{patientId}", null);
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
