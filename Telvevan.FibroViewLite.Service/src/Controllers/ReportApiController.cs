/*
 * Publishes, recalls and queries exam reports. Publishing writes the report bytes to a file under
 * the workspace report root. Then, in one database transaction, it inserts the report row, marks
 * the exam's worklist rows ReportReady and sets the exam's ReportStatus; only after the commit
 * does it send the device command and the notifications in ReportPostActions. Recall follows the
 * same order: the status updates go through one transaction and the notifications come after the
 * commit. GetReport builds a filtered join of reports, exams and patients, and QueryInternal maps
 * each row onto a Report.
 */
using Autofac;
using Dapper;
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.ApiService;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace Telvevan.FibroViewLite.Controllers
{
    public class ReportApiController : LicensedApiController
    {
        private readonly IDbContext _dbContext;
        /// <summary>
        /// ReportRoot gives two things: its Name forms the stored report Path, and its FullName is
        /// the folder the file is written into.
        /// </summary>
        private readonly IServerWorkspace _workspace;
        private readonly INotificationService _notifyService;
        private readonly ICommandService _commandService;

        /// <summary>
        /// A null dbContext throws at once; the workspace, notification and command services are
        /// resolved from the container here rather than injected.
        /// </summary>
        public ReportApiController(IServiceContainer container, IDbContext dbContext) : base(container)
        {
            _dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            _workspace = container.Resolve<IServerWorkspace>();
            _notifyService = container.Resolve<INotificationService>();
            _commandService = container.Resolve<ICommandService>();
        }

        [HttpPost]
        public async Task<IHttpActionResult> PublishReport([FromBody] Report report)
        {
            try
            {
                if (report == null)
                {
                    return Error(new ArgumentNullException(nameof(report)));
                }

                // A null binary and an empty one are both rejected, as length 0.
                if ((report.ReportBinary?.Length ?? 0) == 0)
                {
                    return Error(new ArgumentNullException(nameof(report.ReportBinary)));
                }

                // The file name is the hash id followed by Format, so Format carries its own
                // leading dot. For example, hash "ab12" and Format ".pdf" give "ab12.pdf" and the
                // Path "/<root name>/ab12.pdf".
                var filenameHash = report.NewHashId();
                report.CreatedAt = DateTime.Now;
                report.Status = ReportStatus.Published;
                var filename = $"{filenameHash}{report.Format}";
                report.Path = $"/{_workspace.ReportRoot.Name}/{filename}";
                // TryPersistReportFile logs and returns false instead of throwing, so a write
                // failure becomes this plain error message.
                if (!TryPersistReportFile(report.ReportBinary, filename)){
                    return Error("save report file error, please try again.");
                }

                // The Base64 copy is taken before the binary is cleared, because ReportPostActions
                // sends it to the device after the commit.
                var reportBase64 = Convert.ToBase64String(report.ReportBinary);
                report.ReportBinary = null; // not insert to database
                string reportUrl = null;
                // isSuccess gathers the worklist update results. committed tells a failure after
                // the commit (during notification) apart from one before it, so that no rollback
                // is tried on a committed transaction.
                var isSuccess = true;
                var committed = false;
                using (var trans = _dbContext.BeginTransaction()) // try insert report and update worklist atomically
                {
                    try
                    {
                        var conn = trans.Connection;

                        // The row id that InsertAsync returns becomes the reportId in the viewer
                        // URL, for example 42 gives "/reportviewer?reportId=42".
                        var rowId = await conn.InsertAsync(report, trans);
                        reportUrl = $"/reportviewer?reportId={rowId}";

                        var examid = report.ExamId;
                        var sql = "SELECT * FROM fsconnect_worklist WHERE ExamUid = @examid";
                        var worklists = await conn.QueryAsync<Worklist>(sql, new { examid }, trans);
                        if(worklists != null)
                        {
                            foreach (var wl in worklists)
                            {
                                wl.Status = WorklistStatus.ReportReady;
                                wl.Ts = DateTimeOffset.UtcNow;
                                // One worklist update that returns false is enough to turn the
                                // whole publish into a rollback. An exam with no worklist rows
                                // leaves isSuccess true.
                                isSuccess &= await conn.UpdateAsync(wl, trans);
                            }
                        }

                        sql = $"UPDATE exam SET ReportStatus = {(int)ReportStatus.Published} WHERE ExamUID = @examid";
                        // The number of exam rows changed is not checked, so an unknown ExamId
                        // still commits the report insert.
                        await conn.ExecuteAsync(sql, new { examid }, trans);

                        if (isSuccess)
                        {
                            trans.Commit();
                            committed = true;
                            
                            // This is awaited inside the try. If a notification throws, the catch
                            // only logs it, isSuccess stays true, and the caller still gets the
                            // URL.
                            await ReportPostActions(examid, ReportStatus.Published, reportBase64, reportUrl, report.Format, worklists);
                        }
                        else
                        {
                            trans.Rollback();
                            isSuccess = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Once committed, the change stands: a failed notification is only logged.
                        if (!committed)
                        {
                            trans.Rollback();
                            isSuccess = false;
                        }
                        _log.Error(e);
                    }
                }

                
                // Reached both after a rollback and after an exception thrown before the commit.
                if(!isSuccess)
                {
                    return Error("publish report error.");
                }
                else
                {
                    return Ok(reportUrl);
                }
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpPost]
        public async Task<IHttpActionResult> RecallReport([FromUri] string examid)
        {
            try
            {
                var isSuccess = true;
                var committed = false;

                using (var trans = _dbContext.BeginTransaction())
                {
                    try
                    {
                        var conn = trans.Connection;

                        var previousStatus = (int)ReportStatus.Published;
                        var recalledStatus = (int)ReportStatus.Recalled;
                        // Only rows still in Published status are changed. When none match, the
                        // worklist and exam updates below still run and are committed.
                        var sql = $"UPDATE fsconnect_report SET Status = {recalledStatus} WHERE ExamId = @examid AND Status = {previousStatus}";
                        await conn.ExecuteAsync(sql, new { examid }, trans);

                        sql = "SELECT * FROM fsconnect_worklist WHERE ExamUid = @examid";
                        var worklists = await conn.QueryAsync<Worklist>(sql, new { examid }, trans);
                        if (worklists != null)
                        {
                            foreach (var wl in worklists)
                            {
                                wl.Status = WorklistStatus.ReportRecalled;
                                wl.Ts = DateTimeOffset.UtcNow;
                                // As in publishing, any worklist update that returns false rolls
                                // back the whole recall, the report status change included.
                                isSuccess &= await conn.UpdateAsync(wl, trans);
                            }
                        }

                        sql = $"UPDATE exam SET ReportStatus = {recalledStatus} WHERE ExamUID = @examid";
                        await conn.ExecuteAsync(sql, new { examid }, trans);

                        if (isSuccess)
                        {
                            trans.Commit();
                            committed = true;
                            // The Recalled branch of ReportPostActions does not read the Base64,
                            // URL or format, so passing nulls is enough.
                            await ReportPostActions(examid, ReportStatus.Recalled, null, null, null, worklists);
                        }
                        else
                        {
                            trans.Rollback();
                            isSuccess = false;
                        }
                    }
                    catch (Exception e)
                    {
                        // Once committed, the change stands: a failed notification is only logged.
                        if (!committed)
                        {
                            trans.Rollback();
                            isSuccess = false;
                        }
                        _log.Error(e);
                    }
                }

                return Ok(isSuccess);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetReport([FromUri] string reportId, [FromUri] string examId, [FromUri] string patientId, [FromUri] string patientCode)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(reportId) && string.IsNullOrWhiteSpace(examId) && string.IsNullOrWhiteSpace(patientId) && string.IsNullOrWhiteSpace(patientCode))
                {
                    return BadRequest("invalid query, should have at least one filter.");
                }

                // include patient informations in report
                var sql = new StringBuilder(@"SELECT R.*, E.*, P.* FROM fsconnect_report R 
                                            LEFT JOIN fsconnect_patient P ON P.ID = R.PatientId 
                                            LEFT JOIN exam E ON E.ExamUID = R.ExamId
                                            WHERE Status = 1 ");

                // With only examId = "E1", the query ends "WHERE Status = 1 AND E.ExamUID =
                // @examId ORDER BY CreatedAt DESC".
                if (!string.IsNullOrWhiteSpace(reportId))
                {
                    sql.Append(" AND R.ID = @reportId ");
                }

                if (!string.IsNullOrWhiteSpace(examId))
                {
                    sql.Append(" AND E.ExamUID = @examId ");
                }

                if (!string.IsNullOrWhiteSpace(patientId))
                {
                    sql.Append(" AND P.ID = @patientId ");
                }
                if (!string.IsNullOrWhiteSpace(patientCode))
                {
                    sql.Append(" AND P.code = @patientCode ");
                }

                sql.Append("ORDER BY CreatedAt DESC");

                var reports = await QueryInternal(sql.ToString(), new { reportId, examId, patientId, patientCode });
                return Ok(reports);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        private async Task<IEnumerable<Report>> QueryInternal(string sql, object param)
        {
            // The SELECT order R.*, E.*, P.* must match the types Report, Exam, Patient and the
            // splitOn columns that Dapper uses to cut each row between them. The lambda attaches
            // the exam and the patient to their report.
            return await _dbContext.ReportRepo.Connection.QueryAsync<Report, Exam, Patient, Report>(sql,
                               (r, e, p) =>
                               {
                                   r.Patient = p;
                                   r.Exam = e;
                                   return r;
                               }, param, splitOn: "ID,ExamUID,ID");
        }

        /// <summary>
        /// Returns false on any error, including a path check failure, after logging the file name.
        /// </summary>
        private bool TryPersistReportFile(byte[] bytes, string filename)
        {
            try
            {
                // Both paths are made absolute so that ".." segments are resolved before the
                // comparison. For example, root C:\data\reports with the file name "..\x.pdf"
                // gives C:\data\x.pdf, which fails the prefix test.
                var root = System.IO.Path.GetFullPath(_workspace.ReportRoot.FullName);
                var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, filename));
                // The trailing separator keeps a sibling folder such as C:\data\reports2 from
                // matching the root C:\data\reports; the comparison ignores case.
                var rootPrefix = root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? root : root + System.IO.Path.DirectorySeparatorChar;
                if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException("report file path is outside the report root.");
                }
                System.IO.File.WriteAllBytes(fullPath, bytes);
                return true;
            }
            catch (Exception e)
            {
                _log.Error($"[ReportApi]: error write report file: {filename}", e);
                return false;
            }
        }

        /// <summary>
        /// Runs only after a commit. Any other status value does nothing.
        /// </summary>
        private async Task ReportPostActions(string examid, ReportStatus reportStatus, string reportBase64, string reportUrl, string reportFormat, IEnumerable<Worklist> worklists)
        {
            switch (reportStatus)
            {
                // The device command is awaited. The parameter is the format without its leading
                // dot, a colon, then the Base64 data, for example ".pdf" gives "pdf:<base64>".
                case ReportStatus.Published:
                    // notify device for new report
                    await _commandService.Send(new FsConnectCommand()
                    {
                        Type = CommandType.ServiceToDevice,
                        CommandName = "PublishExamReport",
                        ExamUid = examid,
                        Parameter = reportFormat.TrimStart(new char[] { '.' }) + ":" + reportBase64
                    });
                    // This client notification is not awaited; it is handed to Forget together
                    // with the logger.
                    _notifyService.Notify(new ExamChange() { ExamUID = examid, ReportUrl = reportUrl, Type = ExamChange.ExamChangeType.ReportPublished }).Forget(_log); // notify client
                    if (worklists != null)
                    {
                        foreach(var wl in worklists)
                        {
                            _notifyService.NotifyWorklistChanged(new WorklistChange() { Type = WorklistChange.WorklistChangedType.ReportReady, UID = wl.Uid });
                        }
                    }
                    break;
                // A recall sends a service notification with an empty parameter and notifies only
                // the worklists; no exam change goes to the client.
                case ReportStatus.Recalled:                    
                    await _commandService.Send(new FsConnectCommand()
                    {
                        Type = CommandType.ServiceNotification,
                        CommandName = "ReportRecalled",
                        ExamUid = examid,
                        Parameter = String.Empty
                    });
                    if (worklists != null)
                    {
                        foreach (var wl in worklists)
                        {
                            _notifyService.NotifyWorklistChanged(new WorklistChange() { Type = WorklistChange.WorklistChangedType.ReportRecalled, UID = wl.Uid });
                        }
                    }
                    break;
            }            
        }
    }
}
