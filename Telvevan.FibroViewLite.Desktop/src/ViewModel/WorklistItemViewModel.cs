/*
 * Wraps one Worklist entry for display in a worklist: it passes through entry and patient fields,
 * turns times into local strings, localizes status and active state, and matches the entry's
 * target serial numbers against a given device list. The Can… methods decide which actions the
 * status, Active and IsDeleted flags allow. Refresh reloads the entry from IWorklistService by
 * Uid, keeps the already loaded Patient, re-runs the target matching and notifies Status and
 * Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.FibroViewLite.Client;
using Telvevan.Core.Presentation;
using System.Windows;
using Telvevan.FibroViewLite.Plugin;
using Localization = Telvevan.FSConnect.Localization;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class WorklistItemViewModel : ViewModelBase
    {
        private Worklist _worklist;
        /// <summary>
        /// Devices that the entry's target serial numbers are matched against; when this is null,
        /// TargetResource and TargetDevice stay unset.
        /// </summary>
        private IEnumerable<Device> _devices;
        private IWorklistService _svc;

        private bool _isChecked;
        private Exam _exam;

        public WorklistItemViewModel(IServiceContainer container, Worklist worklist, IEnumerable<Device> devices, Exam exam = null)
            : base(container)
        {
            _worklist = worklist;
            _devices = devices;
            _svc = container.Resolve<IWorklistService>();
            _exam=exam;

            // Runs once here and again after each Refresh.
            ParseTargetResource();
        }

        public Worklist Worklist
        {
            get => _worklist;
        }

        private void ParseTargetResource()
        {
            // Serial numbers may be separated by comma, pipe or semicolon, e.g. "SN1|SN2;" gives
            // SN1 and SN2; a null TargetDevice gives null and nothing matches.
            var targetDevices = _worklist.TargetDevice?.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (_devices == null)
            {
                // Returns before any change notification is raised.
                return;
            }

            // The query is lazy and is evaluated again by Any, First and the loop; matches follow
            // the order of _devices and use exact string equality.
            var matches = _devices.Where(d => targetDevices?.Contains(d.SerialNumber) == true);
            if (matches != null && matches.Any())
            {
                // The first match becomes TargetDevice, and the text lists every match followed by
                // a space, using the serial when DisplayName is null, e.g. "Scanner A SN2 ".
                this.TargetDevice = matches.First();
                StringBuilder sb = new StringBuilder();
                foreach (var t in matches)
                {
                    sb.Append((t.DisplayName ?? t.SerialNumber) + " ");
                }

                _target = sb.ToString();
            }
            else
            {
                _target = null;
                this.TargetDevice = null;
            }

            RaisePropertyChanged(nameof(TargetResource));
            RaisePropertyChanged(nameof(this.TargetDevice));
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public Patient Patient
        {
            get => _worklist.Patient;
        }

        public Exam Exam
        {
            get => _exam;
        }

        public string ExamUid
        {
            get => _worklist.ExamUid;
        }

        public string Uid
        {
            get => _worklist.Uid;
        }

        public string CheckinNo
        {
            get => _worklist.CheckinNo;
        }

        public string FullName
        {
            get
            {
                // Last name comes first; with no patient the result is an empty string after Trim.
                return (_worklist.Patient?.LastName + " " + _worklist.Patient?.FirstName).Trim();
            }
        }

        public string Gender
        {
            get
            {
                return _worklist.Patient?.GetDisplayGender();
            }
        }

        public string Doctor
        {
            get
            {
                return _worklist.Patient?.Doctor;
            }
        }

        string age = null;
        public string Age
        {
            // The text comes from Patient.GetAge through GetAge; with no patient it is null.
            get => age ?? GetAge(ref age, _worklist.Patient);
        }

        string GetAge(ref string age, Patient patient)
        {
            return patient?.GetAge();
        }

        public string DsPatientUid
        {
            get => _worklist.Patient?.DsPatientUid;
        }

        public string Code
        {
            get => _worklist.Patient?.Code;
        }

        public string Active
        {
            // Only Active == true shows the active label; false and null both show the deactive
            // label.
            get => _worklist.Active == true ? Localization.Resources.Label_Active : Localization.Resources.Label_Deactive;
        }

        public string TimeBegin
        {
            get => _worklist.TimeBegin?.LocalDateTime.ToString();
        }

        public string MessageId
        {
            get => _worklist.MessageId;
        }

        public DateTime? AppointmentTime
        {
            get => _worklist.TimeBegin?.LocalDateTime;
        }

        public async Task<Worklist> Refresh()
        {
            try
            {
                // If the call fails, or returns null so the next line throws, the catch returns
                // null and the old entry stays in place.
                var refreshed = await _svc.GetById(Uid);
                // The loaded Patient replaces whatever patient the refreshed object carries.
                refreshed.Patient = _worklist.Patient;
                _worklist = refreshed;
                ParseTargetResource();
                base.RaisePropertyChanged(nameof(Status));
                base.RaisePropertyChanged(nameof(Active));
                return refreshed;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string TimeArrival
        {
            get => _worklist.TimeArrival?.LocalDateTime.ToString();
        }

        public string Status
        {
            // Appends the deleted label after a slash, e.g. "Done/Deleted"; a null or unlisted
            // status leaves only the suffix.
            get => GetStatus(_worklist.Status) + (_worklist.IsDeleted == true ? "/" + Localization.Resources.Connectivity_Status_Deleted : string.Empty);
        }

        public bool CanMakeAppointment()
        {
            // Allowed for New, Scheduled or Canceled entries that are neither active nor deleted;
            // null flags count as not set.
            if ((_worklist.Status == WorklistStatus.New || _worklist.Status == WorklistStatus.Scheduled || _worklist.Status == WorklistStatus.Canceled) && _worklist.Active != true && _worklist.IsDeleted != true)
            {
                return true;
            }
            return false;
        }

        public bool CanFirePatientArrived()
        {
            // Arrival can be signalled only for a Scheduled entry that is neither active nor
            // deleted.
            if (_worklist.Status == WorklistStatus.Scheduled && _worklist.Active != true && _worklist.IsDeleted != true)
            {
                return true;
            }

            return false;
        }

        public bool CanCancel()
        {
            // Cancelling ignores Active and needs only a New or Scheduled entry that is not
            // deleted.
            if ((_worklist.Status == WorklistStatus.Scheduled || _worklist.Status == WorklistStatus.New) && _worklist.IsDeleted != true)
            {
                return true;
            }

            return false;
        }

        public bool CanRecheck()
        {
            if (_worklist.IsDeleted != true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps each listed status to its localized label; null or any other value gives an empty
        /// string.
        /// </summary>
        private static string GetStatus(WorklistStatus? status)
        {
            string statusText = string.Empty;
            if (status.HasValue)
            {
                switch (status.Value)
                {
                    case WorklistStatus.Canceled:
                        statusText = Localization.Resources.Worklist_Status_Canceled;
                        break;

                    case WorklistStatus.Done:
                        statusText = Localization.Resources.Worklist_Status_Done;
                        break;

                    case WorklistStatus.Scheduled:
                        statusText = Localization.Resources.Worklist_Status_Scheduled;
                        break;

                    case WorklistStatus.New:
                        statusText = Localization.Resources.Worklist_Status_New;
                        break;

                    case WorklistStatus.Reported:
                        statusText = Localization.Resources.Worklist_Status_Reported;
                        break;

                    case WorklistStatus.ReportRecalled:
                        statusText = Localization.Resources.Worklist_Status_ReportRecalled;
                        break;
                }
            }
            return statusText;
        }

        public string SendingApplication
        {
            get => _worklist.SendingApplication;
        }

        public string Ts
        {
            get => _worklist.Ts?.ToLocalTime().ToString();
        }

        string _target = null;

        public string TargetResource
        {
            get => _target;
        }

        /// <summary>
        /// Set only by ParseTargetResource, to the first matching device or null.
        /// </summary>
        public Device TargetDevice
        {
            get;
            private set;
        }

        /// <summary>
        /// Joins the DisplayName of each device with a trailing space; a null or empty array
        /// returns target unchanged.
        /// </summary>
        static string GetTargetResource(ref string target, Device[] targeDevices)
        {
            if (targeDevices != null && targeDevices.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var t in targeDevices)
                {
                    sb.Append(t.DisplayName + " ");
                }

                target = sb.ToString();
            }

            return target;
        }
    }
}
