/*
 * Exposes HTTP endpoints that query, create, update, soft-delete and upload exam records. They
 * work through the injected database context, using either the exam repository or raw Dapper SQL
 * on its connection. The three search endpoints end the same way: once rows are fetched, the
 * current license is read. Only when its status is enabled are exams kept, and only those whose
 * device serial number CheckLicense accepts; otherwise a JSON error object replaces the data. The
 * update, comment, patient-assignment, create and delete endpoints raise change notifications, and
 * create and assignment also send a command, all handed to Forget with the logger rather than
 * awaited. Every endpoint catches exceptions and returns the Error result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Dapper;
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.Acl;
using Telvevan.Core.Data;
using Telvevan.Core.Licensing;
using Telvevan.Core.Licensing.License;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Service;
using MicroOrm.Dapper.Repositories;
using log4net;
using CommandType = Telvevan.Core.CommandType;

namespace Telvevan.FibroViewLite.Controllers
{
    public class ExamApiController : LicensedApiController
    {
        #region private variables

        /// <summary>
        /// Set only in the constructor and never reassigned, so every request handled by an
        /// instance uses the services the container supplied.
        /// </summary>
        private INotificationService _notification;
        private IWorklistService _worklistService;
        private ICommandService _commandService;
        private IDbContext _dbContext;
        private IServerWorkspace _serverWorkspace;

        #region constructor

        /// <summary>
        /// The service container goes to the base class; the other dependencies are stored without
        /// null checks, so a null one only fails when an endpoint first touches it.
        /// </summary>
        public ExamApiController(IServiceContainer serviceContainer, IDbContext dbCxt, ICommandService commandService,
            INotificationService notification, IWorklistService worklistService, IServerWorkspace serverWorkspace) : base(serviceContainer)
        {
            _commandService = commandService;
            _notification = notification;
            _worklistService = worklistService;
            _dbContext = dbCxt;
            _serverWorkspace = serverWorkspace;
        }

        #endregion

        #endregion private variables

        #region Query api

        /// <summary>
        /// Converts the body text to an exam predicate with GetExpression and runs it on the exam
        /// repository; with details=true each exam also has its Patient and Worklist loaded.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Query(HttpRequestMessage request, bool details = false)
        {
            try
            {
                // The body is read as plain text rather than model-bound, so the caller posts the
                // query expression itself.
                var queryStr = await request.Content.ReadAsStringAsync();
                var exp = this.GetExpression<Exam>(queryStr);

                IEnumerable<Exam> exams = null;

                if (details)
                {
                    exams = await _dbContext.ExamRepo.FindAllAsync<Patient, Worklist>(exp,
                        s => s.Patient, s => s.Worklist);
                }
                else
                {
                    exams = await _dbContext.ExamRepo.FindAllAsync(exp);
                    
                }

                // The license is checked after the query, so the database work is done even when
                // the reply turns out to be the error object and the found exams are discarded.
                var licenseInfo = GetLicense();
                if (licenseInfo?.Status == LicenseStatus.Enabled)
                {
                    // Filter by exams within max allowed devices
                    var validExams = exams?.Where(i => CheckLicense(i.DeviceSerialNumber,
                        licenseInfo.License as FibroViewLiteLicense)).ToArray();

                    _log.Debug(
                        $"ExamApi Query {exp} [{validExams?.Length} exams found]");
                    // With zero matches validExams is an empty array, so the client receives []
                    // rather than the error object.
                    return Json(validExams);
                }

                return Json(new
                {
                    error = "no valid license"
                });
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }
        [HttpPost]
        public async Task<IHttpActionResult> Search(ExamFilter filter)
        {
            try
            {
                var query = "select * from exam";
                // Every search starts by excluding soft-deleted rows; a null isdeleted means the
                // exam is live.
                var where = " where isdeleted is null";
                var parameters = new DynamicParameters();
                // A null or empty field adds no clause, so with all three empty every live exam is
                // returned before license filtering.
                if (!string.IsNullOrEmpty(filter.Name))
                {
                    where += " and (FirstName like @name or LastName like @name)";
                    // One parameter serves both name columns, and the surrounding % signs make it
                    // a contains match.
                    parameters.Add("name", $"%{filter.Name}%");
                }
                if (!string.IsNullOrEmpty(filter.Code))
                {
                    where += " and Code like @code";
                    parameters.Add("code", $"%{filter.Code}%");
                }
                if (!string.IsNullOrEmpty(filter.ExamUID))
                {
                    where += " and ExamUID like @examuid";
                    parameters.Add("examuid", $"%{filter.ExamUID}%");
                }

                query += where;
                // Runs on the repository's connection directly instead of through repository
                // methods.
                IEnumerable<Exam> exams = await Dapper.SqlMapper.QueryAsync<Exam>(_dbContext.ExamRepo.Connection, query, parameters);
                var licenseInfo = GetLicense();
                if (licenseInfo?.Status == LicenseStatus.Enabled)
                {
                    // Filter by exams within max allowed devices
                    var validExams = exams?.Where(i => CheckLicense(i.DeviceSerialNumber,
                        licenseInfo.License as FibroViewLiteLicense)).ToArray();

                    _log.Debug(
                        $"ExamApi Query {filter} [{validExams?.Length} exams found]");
                    return Json(validExams);
                }

                return Json(new
                {
                    error = "no valid license"
                });
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        /// <summary>
        /// Custom filter
        /// EXAM table
        /// FIRSTNAME or LASTNAME
        /// CODE
        /// Return loose matches; name keys are combined with OR, and with the code with AND
        /// </summary>
        /// <param name="name"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IHttpActionResult> FussyQuery([FromUri] string name, [FromUri] string code)
        {
            string query = "";
            try
            {
                // Trim string then compare string is empty -> then compare
                var keys = new List<string>();
                // The whole trimmed name is kept as one key, and each piece split on spaces or
                // commas is added too. Example: "Ann Lee" yields "Ann Lee", "Ann", "Lee"; "Lee"
                // alone yields "Lee" twice, which Distinct below collapses.
                if (!string.IsNullOrWhiteSpace(name))
                {
                    keys.Add(name.Trim());
                    foreach (var key in name.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        keys.Add(key);
                    }
                }

                // Starts as NoneCriteria and becomes a MatchCriteria on Code only for a non-blank
                // code.
                ISqlCriteria codeCriteria = new NoneCriteria();
                if (!string.IsNullOrWhiteSpace(code))
                {
                    codeCriteria = new MatchCriteria("Code", code.Trim());
                }

                ISqlCriteria nameCriteria = new NoneCriteria();
                // Each distinct key adds a FirstName and a LastName term through OrMatch, so "Ann
                // Lee" produces six OR terms.
                foreach (var key in keys.Distinct())
                {
                    nameCriteria = nameCriteria.OrMatch("FirstName", key);
                    nameCriteria = nameCriteria.OrMatch("LastName", key);
                }

                // The SQL text and its parameters both come from the same criteria object, which
                // keeps placeholders and values in step.
                var criteria = new AndCriteria(new ISqlCriteria[] { codeCriteria, nameCriteria });
                query = "SELECT * FROM EXAM " + criteria.GetFullSql();

                IEnumerable<Exam> exams = await Dapper.SqlMapper.QueryAsync<Exam>(_dbContext.ExamRepo.Connection, query, criteria.GetParameters());
                var licenseInfo = GetLicense();
                if (licenseInfo?.Status == LicenseStatus.Enabled)
                {
                    // Filter by exams within max allowed devices
                    var validExams = exams?.Where(i => i.IsDeleted != true && CheckLicense(i.DeviceSerialNumber,
                        licenseInfo.License as FibroViewLiteLicense)).ToArray();

                    _log.Debug(
                        $"ExamApi FussyQuery {validExams?.Length} exams found: [{query} (name={name}, code={code})]");
                    return Json(validExams);
                }

                return Json(new
                {
                    error = "no valid license"
                });
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        /// <summary>
        /// A null license or empty serial rejects the exam. A license whose device-list string is
        /// non-empty defers to IsDeviceLicensed, and one with an empty list accepts every serial.
        /// </summary>
        private bool CheckLicense(string deviceSerialNumber, FibroViewLiteLicense license)
        {
            if (license == null || string.IsNullOrEmpty(deviceSerialNumber))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(license?.FibroScanDevices))
            {
                // A temporary ActivationInfo marked as activated wraps the license only so
                // IsDeviceLicensed can be called on it.
                return new ActivationInfo { IsActivated = true, License = license }.IsDeviceLicensed(deviceSerialNumber);
            }

            return true;
        }
        #endregion

        #region CRUD api

        // Update exam
        [HttpPost]
        public async Task<IHttpActionResult> Update([FromBody] Exam exam)
        {
            try
            {
                _log.Debug($"ExamApi Update [{exam}]");
                // Dapper.Contrib UpdateAsync finds the row by the entity key and writes every
                // mapped column, so properties missing from the posted JSON are written as their
                // defaults; it returns false when no row matched.
                var ret = await _dbContext.ExamRepo.Connection.UpdateAsync<Exam>(exam);
                if (ret)
                {
                    // The notification starts only on success and is not awaited, so the response
                    // does not wait for listeners.
                    _notification.Notify(new ExamChange
                    {
                        Exam = exam,
                        Type = ExamChange.ExamChangeType.Updated
                    }).Forget(_log);
                }

                _log.Debug($"ExamApi Updated [{ret}]");
                return Json(ret);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpPost]
        public async Task<IHttpActionResult> UpdateComment([FromBody] Exam exam)
        {
            try
            {
                _log.Debug($"ExamApi UpdateComment [{exam}]");
                // Writes only the comments column, keyed by ExamUID, so the other fields of the
                // posted exam do not reach the database.
                var ret = await _dbContext.ExamRepo.Connection.ExecuteAsync("update exam set comments=@comments where examuid = @id",
                    new {Comments = exam.Comments, Id = exam.ExamUID});
                if (ret > 0)
                {
                    // Listeners receive the posted exam object as sent, not a reread row.
                    _notification.Notify(new ExamChange
                    {
                        Exam = exam,
                        Type = ExamChange.ExamChangeType.Updated
                    }).Forget(_log);
                }

                _log.Debug($"ExamApi Updated [{exam}], result {ret}");
                return Json(ret > 0);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpPost]
        public async Task<IHttpActionResult> AssignPatient(string examuid,
            int patientid)
        {
            try
            {
                _log.Debug($"ExamApi AssignPatient [Exam:{examuid},Patient:{patientid}]");
                // An unknown patient ID returns an error object instead of false, and no exam is
                // changed.
                var patient =
                    (await _dbContext.PatientRepo.FindAllAsync(p => p.ID == patientid))
                    .FirstOrDefault();
                if (patient == null)
                {
                    _log.Debug(
                        $"ExamApi Patient Assigned [Exam:{examuid},Patient:{patientid}] No patient found");
                    return Json(new
                    {
                        error = $"No patient found [{patientid}]"
                    });
                }

                // Copies the patient's demographic fields onto the exam row. The birth date is
                // stored as a day count from Exam._2000: a birth 10 days after it stores 10, and a
                // null birth date stores NULL.
                var ret = await _dbContext.ExamRepo.Connection.ExecuteAsync("update exam set firstname=@firstname, ContactNumber=@contactnumber, Code=@code, lastname=@lastname, gender=@gender, dateofbirthvalue=@birth, patientid=@patientid where examuid = @id",
                    new
                    {
                        Id = examuid,
                        patientid,
                        firstname = patient.FirstName,
                        lastname = patient.LastName,
                        gender = patient.Gender,
                        birth = patient.DateOfBirth == null
                            ? null
                            : (object)(patient.DateOfBirth - Exam._2000)?.Days,
                        code = patient.Code,
                        contactnumber = patient.Contact
                    });

                // Both the notification and the PatientAssigned command fire only when a row
                // changed, so an unknown examuid yields false with no side effects.
                if (ret > 0)
                {
                    _notification.Notify(new ExamChange
                    {
                        ExamUID = examuid,
                        PatientId = patientid,
                        Type = ExamChange.ExamChangeType.PatientAssigned
                    }).Forget(_log);

                    _commandService.Send(new FsConnectCommand
                    {
                        CommandName = CommandType.PatientAssigned.ToString(),
                        ExamUid = examuid,
                        Type = CommandType.PatientAssigned
                    }).Forget(_log);
                }

                _log.Debug(
                    $"ExamApi Patient Assigned [Exam:{examuid}, Patient:{patientid}]");
                return Json(ret > 0);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpPost]
        public async Task<IHttpActionResult> Create([FromBody] Exam exam)
        {
            try
            {
                _log.Debug($"ExamApi Create [{exam}]");
                // The UID is captured before the insert so the new row can be found again by it.
                string examId = exam.ExamUID;
                // The server sets Timestamp in UTC, overwriting any client value; GetByDevice
                // filters on this field.
                exam.Timestamp = DateTime.UtcNow;
                // The insert's return value is not read; success is judged by whether the row can
                // be reread.
                await _dbContext.ExamRepo.Connection.InsertAsync(exam);

                var createdExam = (await _dbContext.ExamRepo.FindAllAsync(e => e.ExamUID == examId)).FirstOrDefault();

                if (createdExam != null)
                {
                    // The row is read a second time; SingleOrDefault throws when several exams
                    // share the UID, and the catch turns that into Error.
                    var exams = await _dbContext.ExamRepo.FindAllAsync(e => e.ExamUID == examId);
                    Exam newExam = (exams ?? Enumerable.Empty<Exam>()).SingleOrDefault();

                    _notification.Notify(new ExamChange
                    {
                        Exam = newExam,
                        Type = ExamChange.ExamChangeType.Created
                    }).Forget(_log);

                    _commandService.Send(new FsConnectCommand
                    {
                        CommandName = CommandType.ExamCreated.ToString(),
                        ExamUid = exam.ExamUID,
                        Type = CommandType.ExamCreated
                    }).Forget(_log);

                    return Json(newExam);
                }

                _log.Debug($"ExamApi Created [{exam}]");
                // Reached only when the reread found nothing, so the client gets null.
                return Json(createdExam);
            }
            catch (Exception e)
            {
                // The failing exam is logged before the exception becomes the Error result.
                _log.Error($"Error During ExamApi Create [{exam}]");
                return Error(e);
            }
        }

        [HttpDelete]
        public async Task<IHttpActionResult> Delete(string id)
        {
            try
            {
                _log.Debug($"ExamApi Delete [{id}]");

                // Both soft deletes share one ReadCommitted transaction, so the exam and its
                // reports are marked together or not at all.
                using (var transaction = _dbContext.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // The row is marked rather than removed; queries that require isdeleted to
                        // be null stop returning it.
                        var result = await transaction.Connection.ExecuteAsync(
                            "update exam set isdeleted=1 where examuid=@id", new
                            {
                                id
                            }, transaction);

                        // Reports are tied to the exam through their ExamId column.
                        var sql = "update fsconnect_report set isdeleted=1 where ExamId=@id;";

                        await transaction.Connection.ExecuteAsync(sql, new
                        {
                            id
                        }, transaction);

                        // The commit comes before the notification, so listeners are told only
                        // after the change is durable.
                        transaction.Commit();

                        if (result > 0)
                        {
                            _notification.Notify(new ExamChange
                            {
                                Exam = new Exam { ExamUID = id },
                                Type = ExamChange.ExamChangeType.Deleted
                            }).Forget(_log);
                        }

                        _log.Debug($"ExamApi Deleted [{id}]");
                        // The reply is true whether or not an exam matched; only the notification
                        // depends on the row count.
                        return Json(true);
                    }
                    catch (Exception)
                    {
                        // A failure in either statement or in the commit rolls back and rethrows
                        // to the outer catch.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetById(string id)
        {
            try
            {
                _log.Debug($"ExamApi GetById [{id}]");
                if (!string.IsNullOrEmpty(id))
                {
                    // Exact UID match with Patient and Worklist loaded; soft-deleted exams are not
                    // excluded here.
                    var exams = await _dbContext.ExamRepo.FindAllAsync<Patient, Worklist>(exam => exam.ExamUID == id,
                        s => s.Patient, s => s.Worklist);
                    _log.Debug($"ExamApi GetById [{exams?.Count()} exams found]");
                    return Json(exams);
                }

                _log.Debug("ExamApi GetById [id is empty]");
                // An empty id returns an empty array without touching the database.
                return Json(new Exam[0]);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetByPatientCode(string code)
        {
            try
            {
                _log.Debug($"ExamApi GetByPatient Code [{code}]");
                if (!string.IsNullOrEmpty(code))
                {
                    // Matches Code exactly, unlike the like-based searches, and does not exclude
                    // soft-deleted exams.
                    var exams = await _dbContext.ExamRepo.FindAllAsync(exam => exam.Code == code);
                    _log.Debug($"ExamApi GetByPatient Code [{code}][{exams?.Count()} exams found]");
                    return Json(exams);
                }

                _log.Debug($"ExamApi GetByPatient Code [{code}][code is empty]");
                return Json(new Exam[0]);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        // The purpose of this method is to retrieve historical exams of the current patient.
        // It returns basic information of historical exams, including CAP and Stiffness Median Value. 
        [HttpGet]
        public async Task<IHttpActionResult> GetHistoricalExamsByPatient(string id)
        {
            try
            {
                _log.Debug($"ExamApi GetHistoricalExamsByPatient ID [{id}]");
                if (!string.IsNullOrEmpty(id))
                {
                    // Only live exams whose PatientId equals the given text are read.
                    var exams = await _dbContext.ExamRepo.FindAllAsync(exam => exam.PatientId == id && exam.IsDeleted == null);
                    _log.Debug($"ExamApi GetHistoricalExamsByPatient ID [{id}][{exams?.Count()} exams found]");
                    return Json(exams.Select( 
                        exam =>
                        {
                            // CAP is taken from EnhancedCapMean when IsEnhancedAlgorithm is true
                            // and from CAPMedian otherwise; a null ExamType becomes 0.
                            var examBasic = new ExamBasic()
                            {
                                ExamUID = exam.ExamUID,
                                PatientId = exam.PatientId,
                                Date = exam.Date,
                                CAP = exam.IsEnhancedAlgorithm == true ? exam.EnhancedCapMean : exam.CAPMedian,
                                StiffnessMedianValue = exam.StiffnessMedianValue,
                                WorklistUid = exam.WorklistUid,
                                ExamType = exam.ExamType ?? 0
                            };

                            return examBasic;
                        }
                        ));
                }

                _log.Debug($"ExamApi GetHistoricalExamsByPatient ID [{id}][id is empty]");
                return Json(new ExamBasic[0]);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }


        [HttpGet]
        public async Task<IHttpActionResult> GetByPatient(int id)
        {
            try
            {
                _log.Debug($"ExamApi GetByPatient [{id}]");
                // PatientId is a string column, so the int is compared as its decimal text: 42
                // matches "42" but not "042".
                var exams = await _dbContext.ExamRepo.FindAllAsync(exam => exam.PatientId == id.ToString() && exam.IsDeleted == null);
                _log.Debug($"ExamApi GetByPatient [{id}][{exams?.Count()} exams found]");
                return Json(exams);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetByStudy(int id)
        {
            try
            {
                _log.Debug($"ExamApi GetByStudy [{id}]");
                // Subject IDs of the study are turned into strings so they can be compared with
                // exam.PatientId.
                var subjects = (await _dbContext.SubjectRepo.FindAllAsync(s=>s.StudyID == id)).Select(s => s.ID.ToString()).ToArray();
                // All live exams are loaded and then filtered in memory by subject membership.
                var exams = (await _dbContext.ExamRepo.FindAllAsync(exam => exam.IsDeleted == null)).Where(exam => subjects.Contains(exam.PatientId)).ToArray();
                _log.Debug($"ExamApi GetByStudy [{id}][{exams?.Count()} exams found]");
                return Json(exams);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetByDevice(string sn, [FromUri] DateTime? from)
        {
            try
            {
                _log.Debug($"ExamApi GetByDevice [{sn}]");
                // A missing from becomes DateTime.MinValue, so every exam for the serial with a
                // later timestamp is returned; Create stores timestamps in UTC.
                if (!from.HasValue)
                {
                    from = DateTime.MinValue;
                }

                var exams = await _dbContext.ExamRepo.FindAllAsync(exam =>
                    exam.DeviceSerialNumber == sn && exam.Timestamp > from);
                _log.Debug($"ExamApi GetByDevice [{sn}][{exams?.Count()} exams found]");
                return Json(exams);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpGet]
        public async Task<IHttpActionResult> GetAll(bool details=false)
        {
            try
            {
                _log.Debug($"ExamApi GetAll");
                // The predicate ExamUID != null selects every exam that has a UID, soft-deleted
                // ones included, each with Patient and Worklist loaded.
                var exams =
                    await _dbContext.ExamRepo.FindAllAsync<Patient, Worklist>(e => e.ExamUID != null,
                        e => e.Patient, e => e.Worklist);
                _log.Debug($"ExamApi GetAll [{exams?.Count()} exams found]");
                return Json(exams);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        [HttpPost, HttpPut]
        public async Task<IHttpActionResult> UploadExamFile(string filename)
        {
            try
            {
                // The request body is streamed straight to a file in the monitoring root, named by
                // the filename query value.
                using (var stream = await Request.Content.ReadAsStreamAsync())
                {
                    // Both paths go through GetFullPath so ".." segments are resolved before the
                    // containment check. With filename "sub/a.dat" the check passes; "../a.dat"
                    // resolves outside the root and throws.
                    var monitoringRoot = Path.GetFullPath(_serverWorkspace.MonitoringRoot.FullName);
                    var monitoringPath = Path.GetFullPath(Path.Combine(monitoringRoot, filename));
                    if (!IsInsideFolder(monitoringPath, monitoringRoot))
                    {
                        throw new ArgumentException($"Invalid exam file name [{filename}]", nameof(filename));
                    }

                    // Copies in 8 KB chunks until Read returns 0; FileMode.Create replaces any
                    // existing file with that name.
                    byte[] bytes = new byte[8192];
                    int bytesRead = 0;
                    using (var fs = new FileStream(monitoringPath, FileMode.Create, FileAccess.Write))
                    {
                        do
                        {
                            bytesRead = stream.Read(bytes, 0, bytes.Length);
                            fs.Write(bytes, 0, bytesRead);
                        } while (bytesRead > 0);
                    }
                }

                return Json(true);
            }
            catch (Exception e)
            {
                return Error(e);
            }
        }

        /// <summary>
        /// A separator is appended unless the folder already ends in one, so "C:\mon" does not
        /// accept "C:\monx\a.dat". The comparison ignores case, and the path must be longer than
        /// the prefix, so the root folder itself is rejected.
        /// </summary>
        private static bool IsInsideFolder(string fullPath, string folder)
        {
            var prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ||
                         folder.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? folder
                : folder + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && fullPath.Length > prefix.Length;
        }

        #endregion
    }
}
