using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Client
{
    public interface IExamService
    {
        /// <summary>
        /// The exam with the UID; null when there is none.
        /// </summary>
        Task<Exam> GetById(string examUid);
        Task<Exam> Create(Exam exam);
        Task<bool> Update(Exam exam);
        Task<bool> AssignToPatient(string examUid, int patientId);
    }

    public interface IPatientService
    {
        Task<IEnumerable<Patient>> Query(Expression<Func<Patient, bool>> predicate, bool force = false);
        Task<Patient> Create(Patient patient);
        Task<bool> Update(Patient patient);
    }

    public interface IReportingService
    {
        Task<IEnumerable<ExamStatistic>> GetExamStatistics();
        Task<IEnumerable<double>> GetStiffnessStatistics();
        Task<IEnumerable<double>> GetCapStatistics();
    }

    /// <summary>
    /// The worklist (appointments) of the data-management module.
    /// </summary>
    public interface IWorklistService
    {
    }

    /// <summary>
    /// Templates of the messages sent through the connectivity module.
    /// </summary>
    public interface IMessageTemplateService
    {
    }

    /// <summary>
    /// A command for the connected devices and clients.
    /// </summary>
    public class FsConnectCommand
    {
        public string CommandName { get; set; }
        public string ExamUid { get; set; }
        public CommandType Type { get; set; }
        public string Parameter { get; set; }
    }

    public interface ICommandService
    {
        Task Send(FsConnectCommand command);
    }

    /// <summary>
    /// Tells of changes to exams and worklists.
    /// </summary>
    public interface INotificationService
    {
        event EventHandler<ExamEventArgs> OnExamChanged;

        void Start();
        Task Notify(ExamChange change);
        void NotifyWorklistChanged(WorklistChange change);
    }
}
