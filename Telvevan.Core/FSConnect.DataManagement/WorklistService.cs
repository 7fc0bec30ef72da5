/*
 * Reads and changes worklist entries through the data-management context and announces each
 * successful write to clients. Reads go through Query, which joins each entry's patient. State
 * changes load the bare row with Row, check it with IsOpen, set fields and write the whole row
 * back with Save, which notifies only when the update succeeds. CreateOrUpdate merges incoming
 * entries and their patients into stored rows, field by field, through CopyGiven, and QueryHIS
 * feeds HIS orders through it before searching the stored entries. DateTime arguments are labelled
 * UTC by Utc before they reach a query or a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dapper.Contrib.Extensions;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.HISCalling;

namespace Telvevan.FSConnect.DataManagement
{
    /// <summary>
    /// The worklist (appointments and HIS orders) in the service's database; each change is told to the
    /// clients through <see cref="INotificationService.NotifyWorklistChanged"/>.
    /// </summary>
    public class WorklistService : IWorklistService
    {
        private readonly IDataManagementDBContext _db;
        private readonly INotificationService _notification;
        private readonly HISCallingService _his;
        private readonly ILogger _log;

        public WorklistService(IDataManagementDBContext db, INotificationService notification, HISCallingService his, ILogger log)
        {
            _db = db;
            _notification = notification;
            _his = his;
            _log = log;
        }

        /// <summary>
        /// Goes through Query, so the entry carries its patient; null when no row has this uid.
        /// </summary>
        public async Task<Worklist> GetById(string uid) => (await Query(w => w.Uid == uid)).FirstOrDefault();

        /// <summary>
        /// The predicate runs as SQL in the repository, with a left join that fills Patient
        /// wherever PatientId matches a patient row.
        /// </summary>
        public Task<IEnumerable<Worklist>> Query(Expression<Func<Worklist, bool>> predicate, bool force = false) =>
            _db.WorklistRepo.FindAllAsync<Patient>(predicate, w => w.Patient);

        public async Task<IEnumerable<Worklist>> GetByRange(DateTime? fromUtc, DateTime? toUtc, int[] statuses)
        {
            // A null bound stays null and drops that side of the filter; e.g. with only fromUtc
            // set, entries with Ts at or after it are returned.
            DateTimeOffset? from = Utc(fromUtc), to = Utc(toUtc);
            var worklists = await Query(w => w.IsDeleted != true && (from == null || w.Ts >= from) && (to == null || w.Ts <= to));
            return OfStatuses(worklists, statuses);
        }

        public async Task<IEnumerable<Worklist>> GetByRangeTimeBegin(DateTime fromUtc, DateTime toUtc, int[] statuses = null)
        {
            DateTimeOffset? from = Utc(fromUtc), to = Utc(toUtc);
            // Entries without a TimeBegin never match, since both comparisons need a value.
            return OfStatuses(await Query(w => w.IsDeleted != true && w.TimeBegin >= from && w.TimeBegin <= to), statuses);
        }

        /// <summary>
        /// SpecifyKind only relabels the value: 08:00 of any Kind becomes 08:00 +00:00, with no
        /// conversion from local time.
        /// </summary>
        private static DateTimeOffset? Utc(DateTime? time) =>
            time == null ? (DateTimeOffset?)null : new DateTimeOffset(DateTime.SpecifyKind(time.Value, DateTimeKind.Utc));

        /// <summary>
        /// Status filtering runs in memory after the query. Once a status list is given, entries
        /// without a status are dropped; e.g. statuses {1} keeps only entries whose status casts to
        /// 1.
        /// </summary>
        private static IEnumerable<Worklist> OfStatuses(IEnumerable<Worklist> worklists, int[] statuses) =>
            statuses == null || statuses.Length == 0
                ? worklists.ToList()
                : worklists.Where(w => w.Status != null && statuses.Contains((int)w.Status)).ToList();

        public async Task<IEnumerable<Worklist>> QueryHIS(string uid)
        {
            var found = new List<Worklist>();
            try
            {
                // HIS orders are merged into the database, patients included, and then re-read so
                // the results carry stored values and joined patients.
                var orders = (await _his.QueryWorklists(uid)).ToList();
                await CreateOrUpdate(orders, UpdateType.CreateOrUpdate, UpdateType.CreateOrUpdate);
                foreach (var order in orders)
                    found.Add(await GetById(order.Uid));
            }
            catch (Exception e)
            {
                // A failed HIS call or merge is only logged, and the stored search below still
                // runs. The reply then holds the local entries plus any HIS entries already
                // re-read.
                _log.Error($"HIS query of '{uid}' failed", e);
            }
            // The uid is compared with the entry's uid and with its checkup, in-patient,
            // out-patient and check-in numbers, so a caller may pass any of these.
            var held = await Query(w => w.IsDeleted != true && (w.Uid == uid || w.CheckupPatientNo == uid
                || w.InPatientNo == uid || w.OutPatientNo == uid || w.CheckinNo == uid));
            // HIS results come first, and a stored entry already among them is not listed twice.
            return found.Concat(held.Where(w => found.All(f => f.Uid != w.Uid))).ToList();
        }

        public async Task<bool> PatientArrived(string uid, DateTimeOffset time, bool arrived, string serialNumber)
        {
            var worklist = await Row(uid);
            // Only an undeleted entry that is new, scheduled or without a status can change;
            // otherwise nothing is written and false is returned.
            if (!IsOpen(worklist))
                return false;
            worklist.IsArrived = arrived;
            // Active follows the arrival flag, so undoing an arrival deactivates the entry and
            // clears TimeArrival while leaving its status as it was.
            worklist.Active = arrived;
            worklist.TimeArrival = arrived ? time : (DateTimeOffset?)null;
            if (!string.IsNullOrEmpty(serialNumber))
                worklist.TargetDevice = serialNumber;
            if (arrived)
                worklist.Status = WorklistStatus.Scheduled;
            return await Save(worklist, WorklistChange.WorklistChangedType.Arrived);
        }

        public async Task<bool> Cancel(string uid)
        {
            var worklist = await Row(uid);
            if (!IsOpen(worklist))
                return false;
            // The row is kept and marked canceled and inactive, but clients are told with the
            // Deleted change type.
            worklist.Status = WorklistStatus.Canceled;
            worklist.Active = false;
            return await Save(worklist, WorklistChange.WorklistChangedType.Deleted);
        }

        public async Task<bool> RecheckVerify(string uid)
        {
            var worklist = await Row(uid);
            if (worklist == null || worklist.IsDeleted == true)
                return false;
            // An entry without a patient has nothing to conflict with, so it passes.
            if (worklist.PatientId == null)
                return true;
            var patientId = worklist.PatientId;
            var others = await _db.WorklistRepo.FindAllAsync(w => w.PatientId == patientId && w.Uid != uid && w.IsDeleted != true);
            // True when none of the patient's other undeleted entries is new, scheduled or without
            // a status; one other scheduled entry makes the check fail.
            return !others.Any(IsOpen);
        }

        public async Task<bool> MakeAppointment(string uid, DateTime timeUtc, string serialNumber)
        {
            var worklist = await Row(uid);
            // A canceled, undeleted entry may be booked again, which brings it back to Scheduled.
            var cancelled = worklist?.Status == WorklistStatus.Canceled && worklist.IsDeleted != true;
            // An active entry, one whose patient has arrived, cannot be rebooked. worklist is not
            // null past this point, because both IsOpen and cancelled need a row.
            if (!(IsOpen(worklist) || cancelled) || worklist.Active == true)
                return false;
            worklist.TimeBegin = Utc(timeUtc);
            // Replaced even by a null or empty serial number.
            worklist.TargetDevice = serialNumber;
            worklist.Status = WorklistStatus.Scheduled;
            return await Save(worklist, WorklistChange.WorklistChangedType.Received);
        }

        public async Task<Worklist> Create(Worklist worklist)
        {
            // Uid is the explicit key, so one is made when missing: 32 hex digits without dashes.
            if (string.IsNullOrEmpty(worklist.Uid))
                worklist.Uid = Guid.NewGuid().ToString("N");
            // A Ts or Status given by the caller is kept; only missing ones default to the current
            // UTC time and New.
            worklist.Ts = worklist.Ts ?? DateTimeOffset.UtcNow;
            worklist.Status = worklist.Status ?? WorklistStatus.New;
            // The insert has no success check, so a failure reaches the caller as an exception
            // before any notification.
            await _db.WorklistRepo.Connection.InsertAsync(worklist);
            _notification.NotifyWorklistChanged(new WorklistChange { Type = WorklistChange.WorklistChangedType.New, UID = worklist.Uid });
            // Re-read through Query so the result includes the joined patient.
            return await GetById(worklist.Uid);
        }

        public Task<bool> Update(Worklist worklist) => Save(worklist, WorklistChange.WorklistChangedType.Received);

        public async Task<bool> CreateOrUpdate(IEnumerable<Worklist> worklists, UpdateType worklistUpdate, UpdateType patientUpdate)
        {
            foreach (var worklist in worklists)
            {
                // The patient is merged first so the entry points at the stored patient's ID. With
                // patientUpdate None, PatientId stays as given.
                if (worklist.Patient != null && patientUpdate != UpdateType.None)
                {
                    worklist.Patient = await CreateOrUpdate(worklist.Patient);
                    worklist.PatientId = worklist.Patient.ID;
                }
                // Here only None is tested, so every other update type is handled alike, and the
                // patient merge above has already run.
                if (worklistUpdate == UpdateType.None)
                    continue;
                var stored = string.IsNullOrEmpty(worklist.Uid) ? null : await Row(worklist.Uid);
                // An existing row keeps each stored column where the incoming entry has null, e.g.
                // an order without a Comment does not erase the stored one.
                if (stored == null)
                    await Create(worklist);
                else
                    await Save(CopyGiven(worklist, stored), WorklistChange.WorklistChangedType.Received);
            }
            // True whenever the loop completes; the result of each Save is not passed on.
            return true;
        }

        /// <summary>
        /// The stored patient, found by ID, else by DsPatientUid, else by code, with the given fields written
        /// over; a new one when none is found.
        /// </summary>
        private async Task<Patient> CreateOrUpdate(Patient patient)
        {
            var repo = _db.PatientRepo;
            Patient stored = null;
            // Lookup order: ID when positive, else DsPatientUid, else Code. The last two skip
            // deleted patients, but the ID lookup does not. With none of the three set, a new
            // patient is inserted.
            if (patient.ID > 0)
                stored = repo.Find(p => p.ID == patient.ID);
            else if (!string.IsNullOrEmpty(patient.DsPatientUid))
                stored = repo.Find(p => p.DsPatientUid == patient.DsPatientUid && p.IsDeleted != true);
            else if (!string.IsNullOrEmpty(patient.Code))
                stored = repo.Find(p => p.Code == patient.Code && p.IsDeleted != true);
            // Set before the copy, so it always replaces the stored timestamp.
            patient.Ts = DateTimeOffset.UtcNow;
            if (stored == null)
            {
                // Dapper.Contrib returns the new identity value, which becomes the patient's ID.
                patient.ID = await repo.Connection.InsertAsync(patient);
                return patient;
            }
            // The stored ID is used so the copy keeps the row's key; the caller gets the stored
            // object holding the merged values.
            patient.ID = stored.ID;
            await repo.Connection.UpdateAsync(CopyGiven(patient, stored));
            return stored;
        }

        /// <summary>
        /// Writes the stored columns that <paramref name="given"/> sets (not null) into <paramref name="stored"/>.
        /// </summary>
        private static T CopyGiven<T>(T given, T stored)
        {
            // Only settable properties without a Write attribute are copied, so the joined
            // Worklist.Patient is left alone. A false or 0 still counts as given; only null is
            // skipped.
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite
                && !p.GetCustomAttributes(typeof(WriteAttribute), false).Any()))
            {
                var value = property.GetValue(given);
                if (value != null)
                    property.SetValue(stored, value);
            }
            return stored;
        }

        /// <summary>
        /// Reads the bare row, without the patient join and including deleted rows, for the state
        /// changes that write it back.
        /// </summary>
        private async Task<Worklist> Row(string uid) => (await _db.WorklistRepo.FindAllAsync(w => w.Uid == uid)).FirstOrDefault();

        /// <summary>
        /// An entry that waits for its exam: not deleted, new or scheduled.
        /// </summary>
        private static bool IsOpen(Worklist worklist) =>
            worklist != null && worklist.IsDeleted != true
            && (worklist.Status == null || worklist.Status == WorklistStatus.New || worklist.Status == WorklistStatus.Scheduled);

        /// <summary>
        /// UpdateAsync writes every column, so fields left null on the object become null in the
        /// table. No notification goes out when the uid is empty or no row was updated.
        /// </summary>
        private async Task<bool> Save(Worklist worklist, WorklistChange.WorklistChangedType change)
        {
            if (string.IsNullOrEmpty(worklist.Uid) || !await _db.WorklistRepo.Connection.UpdateAsync(worklist))
                return false;
            _notification.NotifyWorklistChanged(new WorklistChange { Type = change, UID = worklist.Uid });
            return true;
        }
    }
}
