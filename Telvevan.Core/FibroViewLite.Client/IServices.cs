using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Pagination;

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

        /// <summary>
        /// The exams that match, of the licensed devices; with details, each with its patient and worklist.
        /// </summary>
        Task<IEnumerable<Exam>> Query(Expression<Func<Exam, bool>> predicate, bool details = false);
        Task<IEnumerable<ExamBasic>> GetHistoricalExamsByPatient(string patientId);

        /// <summary>
        /// Exams whose first or last name holds a word of the name, and whose code holds the code.
        /// </summary>
        Task<IEnumerable<Exam>> FussyQuery(string name, string code);
        Task<IEnumerable<Exam>> Search(ExamFilter filter);
        Task<bool> Delete(string examUid);

        /// <summary>
        /// Publishes the report; the answer is its viewer link, "/reportviewer?reportId=N".
        /// </summary>
        Task<string> PublishReport(Report report);
        Task<bool> RecallReport(string examUid);

        /// <summary>
        /// Hands an exam file (.fibx, .fibx2) to the service's monitored folder; true when it took it.
        /// </summary>
        Task<object> UploadExamFile(string path);
    }

    public interface IPatientService : IDataService<Patient>
    {
        Task<IEnumerable<Patient>> Query(Expression<Func<Patient, bool>> predicate, bool force = false);
        Task<Patient> Create(Patient patient);
        Task<bool> Update(Patient patient);

        /// <summary>
        /// The patient with the ID; null when there is none.
        /// </summary>
        Task<Patient> GetById(string id);
        Task<IEnumerable<Patient>> GetByIds(IEnumerable<string> ids);

        /// <summary>
        /// One page (from 0) of the patients that match the filter.
        /// </summary>
        Task<PaginationResponse<Patient>> QueryPatientsWithPagination(int pageSize, int pageIndex, PatientFilter filter);

        /// <summary>
        /// Marks the patient deleted, with its exams, worklist entries and reports.
        /// </summary>
        Task<bool> DeleteById(int id);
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
        /// <summary>
        /// The entry with the UID, with its patient; null when there is none.
        /// </summary>
        Task<Worklist> GetById(string uid);
        Task<IEnumerable<Worklist>> Query(Expression<Func<Worklist, bool>> predicate, bool force = false);

        /// <summary>
        /// The entries recorded (Ts) in the range, of the statuses given (all when none is given); an open
        /// bound is null.
        /// </summary>
        Task<IEnumerable<Worklist>> GetByRange(DateTime? fromUtc, DateTime? toUtc, int[] statuses);

        /// <summary>
        /// The entries whose appointment (TimeBegin) lies in the range.
        /// </summary>
        Task<IEnumerable<Worklist>> GetByRangeTimeBegin(DateTime fromUtc, DateTime toUtc, int[] statuses = null);

        /// <summary>
        /// The HIS orders of a patient or order number, taken into the worklist, with the entries already
        /// held under that number.
        /// </summary>
        Task<IEnumerable<Worklist>> QueryHIS(string uid);
        Task<bool> PatientArrived(string uid, DateTimeOffset time, bool arrived, string serialNumber);
        Task<bool> Cancel(string uid);

        /// <summary>
        /// False when the patient already has an open appointment, so a recheck would repeat it.
        /// </summary>
        Task<bool> RecheckVerify(string uid);
        Task<bool> MakeAppointment(string uid, DateTime timeUtc, string serialNumber);
        Task<Worklist> Create(Worklist worklist);
        Task<bool> Update(Worklist worklist);

        /// <summary>
        /// Creates or updates each entry and its patient, as their update types allow.
        /// </summary>
        Task<bool> CreateOrUpdate(IEnumerable<Worklist> worklists, UpdateType worklistUpdate, UpdateType patientUpdate);
    }

    public interface IDeviceService
    {
        Task<IEnumerable<Device>> GetAll();
    }

    public interface IDictionaryService
    {
        /// <summary>
        /// The dictionaries that match, each with its items.
        /// </summary>
        Task<IEnumerable<Dictionary>> Query(Expression<Func<Dictionary, bool>> predicate, bool force = false);
    }

    public interface IDictionaryItemService
    {
        Task<IEnumerable<DictionaryItem>> Query(Expression<Func<DictionaryItem, bool>> predicate, bool force = false);
    }

    /// <summary>
    /// A call of a patient to the HIS's queue display.
    /// </summary>
    public class CallingItem
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Content { get; set; }
        public string Location { get; set; }
        public string WorklistUid { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public string Contact { get; set; }
        public string CheckinNo { get; set; }
    }

    public interface IHISCallingService
    {
        /// <summary>
        /// Hands the call to the HIS's queue; false when the HIS did not take it.
        /// </summary>
        Task<bool> Queue(CallingItem item);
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

    public enum ServerEventType
    {
        DataBackupStarted,
        DataBackupCompleted
    }

    /// <summary>
    /// Something the service did on its own, as it tells its clients.
    /// </summary>
    public class ServerEventArgs : EventArgs
    {
        public ServerEventType EventType { get; set; }
    }

    /// <summary>
    /// Tells of changes to exams and worklists: the service tells its own listeners and the clients of its hub
    /// (hub methods "OnExamChanged", "OnWorklistChanged", "OnServerEventArrived"); on the desktop, what the hub
    /// told (NotificationServiceProxy).
    /// </summary>
    public interface INotificationService
    {
        event EventHandler<ExamEventArgs> OnExamChanged;
        event EventHandler<WorklistEventArgs> OnWorklistChanged;
        event EventHandler<ServerEventArgs> OnServerEventArrived;

        void Start();
        Task Notify(ExamChange change);
        void NotifyWorklistChanged(WorklistChange change);
    }
}
