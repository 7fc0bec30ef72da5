/*
 * Drives a popup for making, rescheduling, editing or re-checking a worklist appointment, covering
 * the time, target device, patient and many optional worklist fields. OnSetpayload reads the
 * incoming payload type and fills the bound properties from it. It also sets the mode flags
 * (IsNewAppointment, IsEditMode, IsRecheckMode), which later pick the save path in NewAppointment.
 * Devices are fetched in the background after each known payload is handled, and a device serial
 * taken from the payload preselects a matching entry. The two save commands call IWorklistService
 * with the local time converted to UTC and close the popup with a true result when they succeed.
 * Child windows for picking a patient, exam or channel message send their results back through
 * callbacks that update the same properties.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Desktop.ViewModel;
using Telvevan.FSConnect.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Data;

namespace Telvevan.FibroViewLite.Desktop
{
    /// <summary>
    /// State set in OnSetpayload decides which branch NewAppointment takes. Recheck mode wins over
    /// edit mode, and a new worklist is created when neither is set. Most properties raise change
    /// notifications by their own name, while computed flags are raised by hand from the setters
    /// they depend on.
    /// </summary>
    public class AppointmentViewModel : PopupViewModel
    {
        /// <summary>
        /// Wraps a Device for a selectable list, keeping the device reference and a checked flag
        /// that starts as false.
        /// </summary>
        public class DeviceViewModel : ViewModelBase
        {
            private Device _device;
            private bool _isChecked;
            public DeviceViewModel(Device device, IServiceContainer container) : base(container)
            {
                _device = device;
            }
            /// <summary>
            /// Gets or sets a value indicating whether this instance is selected.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
            /// </value>
            public bool IsSelected
            {
                get
                {
                    return _isChecked;
                }
                set
                {
                    // The event is raised only on a real change, so setting the current value
                    // again does nothing.
                    if (_isChecked != value)
                    {
                        _isChecked = value;
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }
            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get
                {
                    // The fallback applies only when DisplayName is null; an empty DisplayName is
                    // returned as it is. Because + binds tighter than ??, the fallback is the
                    // whole concatenation, for example model "M" and serial "42" give "M(42)".
                    return _device.DisplayName ?? _device.Model + "(" + _device.SerialNumber + ")";
                }
            }
            /// <summary>
            /// Gets the sn.
            /// </summary>
            /// <value>
            /// The sn.
            /// </value>
            public string SN
            {
                get
                {
                    return _device.SerialNumber;
                }
            }
        }

        // Fields
        private const int DeptDicId = 2;
        /// <summary>
        /// Dictionary ID used by TryGetExternalIDFromDisplayValue to restrict the dictionary lookup
        /// when resolving an operator number from a display name.
        /// </summary>
        private const int UserDicId = 4;
        private IDictionaryItemService _dictionaryItemService;
        private IWorklistService _svc;
        private IUserManager _userManager;
        private IExamService _examService;
        private IPatientService _patientService;
        private IDeviceService _deviceService;
        private bool _isOpen;
        private bool _isRecheckMode;
        private bool _isEditMode;
        private bool _isExamFinished;
        private bool _isNewAppointment;
        private Worklist _worklist;
        private ExamViewModel _selectedExam;
        private WorklistItemViewModel _worklistViewModel;
        private DateTime? _datetime;
        /// <summary>
        /// Device serial number taken from an ExamAppointment, Appointment or Worklist payload.
        /// LoadDevices uses it to preselect a device when no worklist item view model supplies one.
        /// </summary>
        private string _appointmentDeviceSN;
        #region Backing University Seldom use field for Worklist
        private string _outPatientNo;
        private string _inPatientNo;
        private string _bedNo;
        private string _checkupPatientNo;
        private string _dataField1;
        private string _dataField2;
        private string _indication;
        private string _opDeptCode;
        private string _opDeptName;
        private string _operatorNo;
        private string _operatorName;
        private string _applyDeptCode;
        private string _applyDeptName;
        private string _applyDocNo;
        private string _applyDocName;
        private string _examTypeName;
        private string _examUID;
        private ExamType? _examTypeCode;
        private WorklistStatus? _status;
        private PatientType? _patientType;
        private IEnumerable<EnumMemberViewModel> _examTypesCollection;
        private IEnumerable<EnumMemberViewModel> _worklistStatusCollection;
        private IEnumerable<EnumMemberViewModel> _patientTypeCollection;
        #endregion Backing University Seldom use field for Worklist
        private string _messageId;
        /// <summary>
        /// official initials value is false
        /// </summary>
        private bool _hideLinkButton;
        private ChildWindowCommand _patientPickerWindowCommand;
        private Patient _selectedPatient;
        private bool _isActivated;
        private ObservableCollection<TimeSpan> _items;
        /// <summary>
        /// Step in minutes for both the clock item list and the rounding of the default time in
        /// recheck mode.
        /// </summary>
        private readonly int CLOCK_INTERVAL = 15;
        /// <summary>
        /// Only the time of day matters here. The year-1 date means the ticks of this value are
        /// just the 7:30 offset, which the recheck rounding in OnSetpayload depends on.
        /// </summary>
        private readonly DateTime CLOCK_BEGIN = new DateTime(1, 1, 1, 7, 30, 0);
        private readonly DateTime CLOCK_END = new DateTime(1, 1, 1, 18, 30, 0);
        private ObservableCollection<Device> _devices;
        private Device _selectedDevice;
        private RelayCommand _linkToExamCommand;
        private RelayCommand _linkChannelMessage;

        // Methods
        public AppointmentViewModel(IServiceContainer container) : base(container)
        {
            _userManager = container.Resolve<IUserManager>();
            _svc = container.Resolve<IWorklistService>();
            _examService = container.Resolve<IExamService>();
            _patientService = container.Resolve<IPatientService>();
            _deviceService = container.Resolve<IDeviceService>();
            _dictionaryItemService = container.Resolve<IDictionaryItemService>();
            // The popup counts as open from construction onward.
            IsOpen = true;
            // CanMakeAppointment keeps this command disabled until a time is chosen.
            MakeAppointmentCommand = new RelayCommand(MakeAppointment, CanMakeAppointment, false);
            NewAppointmentCommand = new RelayCommand(NewAppointment);
            ChoosePatientCommand = new RelayCommand(ChoosePatient);
            ViewMessageCommand = new RelayCommand(ViewMessage);
            CancelCommand = new RelayCommand(Cancel);
        }

        /// <summary>
        /// Called when [setpayload].
        /// </summary>
        /// <param name="payload">The payload.</param>
        protected override void OnSetpayload(object payload)
        {
            base.OnSetpayload(payload);

            // Set only on the recheck path, which forces Pending; every other Tuple<Worklist,int>
            // case falls back to the worklist's own status.
            WorklistStatus? worklistStatus = null;
            // A bare worklist item view model only carries a new time and the device list.
            // MakeAppointment then reschedules it using the item's Uid.
            if (payload is WorklistItemViewModel)
            {
                _worklistViewModel = (WorklistItemViewModel)payload;
                SelectedDateTime = _worklistViewModel.AppointmentTime;
                Task.Factory.StartNew(LoadDevices);
            }
            else if (payload is Tuple<WorklistItemViewModel, int>)
            {
                // Editing through a tuple forces Pending, hides the link button and marks the
                // entry activated. The tuple's int item is not read.
                Status = WorklistStatus.Pending;
                HideLinkButtom = true;
                IsEditMode = true;
                IsActivated = true;
                _worklistViewModel = (payload as Tuple<WorklistItemViewModel, int>)?.Item1;
                _worklist = _worklistViewModel.Worklist;
                SelectedPatient = _worklistViewModel.Patient;
                SelectedDateTime = _worklistViewModel.AppointmentTime;
                Task.Factory.StartNew(LoadDevices);
            }
            else if (Equals("NewAppointment", payload))
            {
                Status = WorklistStatus.Pending;
                // A new appointment starts with no worklist and no preset device serial, so
                // LoadDevices can only auto-select when exactly one active device exists.
                IsNewAppointment = true;
                Task.Factory.StartNew(LoadDevices);
            }
            else if (payload is ExamAppointment)
            {
                // ExamAppointment is tested before Appointment, so a payload that matches both
                // takes this branch.
                ExamAppointment examAppointment = payload as ExamAppointment;
                _worklist = examAppointment.Worklist;
                _appointmentDeviceSN = _worklist.TargetDevice;
                SelectedDateTime = _worklist.TimeBegin?.LocalDateTime;
                SelectedPatient = _worklist.Patient;
                // A worklist with IsArrived null is treated as not activated.
                IsActivated = _worklist.IsArrived ?? false;
                Task.Factory.StartNew(LoadDevices);
            }
            else if (payload is Appointment)
            {
                // A schedule-view appointment gives only its start time and the name of its first
                // resource. That name is treated as a device serial, and it is null when there are
                // no resources.
                var p = (Appointment)payload;
                SelectedDateTime = p.Start;
                _appointmentDeviceSN = p.Resources?.FirstOrDefault()?.ResourceName;
                Task.Factory.StartNew(LoadDevices);
            }
            else if (payload is Tuple<Worklist, int>)
            {
                // The int item selects the mode: 1 starts a recheck, 2 edits the worklist, and any
                // other value only copies the worklist fields below.
                var m = (payload as Tuple<Worklist, int>).Item1;
                int t = (payload as Tuple<Worklist, int>).Item2;
                _worklist = m;
                _appointmentDeviceSN = _worklist.TargetDevice;
                //FibroView New Exam Appointment
                if (t == 1)
                {
                    worklistStatus = WorklistStatus.Pending;
                    // Subtracting CLOCK_BEGIN's ticks, which hold only the 7:30 offset on day one,
                    // measures minutes from 7:30 on day one. Whole days are multiples of 1440
                    // minutes and so of 15, which keeps the grid aligned to today's quarter hours.
                    var time = DateTime.Now.Ticks - CLOCK_BEGIN.Ticks;
                    // Rounds up to the next 15-minute slot strictly after now. For example, 10:07
                    // gives 157 minutes past 7:30, then 157/15=10, plus 1 is 11, times 15 is 165,
                    // which lands on 10:15. At exactly 10:15 the result is 10:30. Convert.ToInt64
                    // rounds TotalMinutes to the nearest minute first.
                    var minutes = (Convert.ToInt64((new TimeSpan(time)).TotalMinutes) / CLOCK_INTERVAL + 1) * CLOCK_INTERVAL;
                    SelectedDateTime = CLOCK_BEGIN.AddMinutes(minutes);
                    IsActivated = true;
                    // Recheck mode makes NewAppointment create a fresh worklist copied from
                    // _worklist, so _worklist must be non-null whenever this flag is set.
                    IsRecheckMode = true;
                }
                else if (t == 2) //Edit
                {
                    SelectedDateTime = _worklist.TimeBegin?.LocalDateTime;
                    IsEditMode = true;
                    // == binds tighter than ??, so this reads as Active ?? false, and a null
                    // Active means not activated.
                    IsActivated = _worklist.Active ?? false == true;
                    // The linked exam loads in the background while the rest of the fields are
                    // copied below. IsExamFinished and SelectedExam are filled in whenever the
                    // call returns.
                    Task.Run(async () =>
                    {
                        try
                        {
                            IsBusy = true;
                            SelectedExam = await GetExamById(_worklist.ExamUid);
                            // An exam counts as finished only when one was found. A null ExamUid
                            // makes GetExamById return null, which leaves this false.
                            IsExamFinished = !(SelectedExam == null);
                            // IsExamDeleted is computed from IsExamFinished and SelectedExam and
                            // has no setter of its own, so it is raised by hand here.
                            RaisePropertyChanged("IsExamDeleted");
                        }
                        catch (Exception ex)
                        {
                            ShowErrorNotification(ex);
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
                // Recheck forces Pending; otherwise the worklist's stored status is shown, which
                // may be null.
                Status = worklistStatus ?? _worklist?.Status;
                if (_worklist != default(Worklist))
                {
                    SelectedPatient = _worklist.Patient;
                    InPatientNo = _worklist.InPatientNo;
                    OutPatientNo = _worklist.OutPatientNo;
                    BedNo = _worklist.BedNo;
                    CheckupPatientNo = _worklist.CheckupPatientNo;
                    DataField1 = _worklist.DataField1;
                    DataField2 = _worklist.DataField2;
                    OpDeptCode = _worklist.OpDeptCode;
                    OpDeptName = _worklist.OpDeptName;
                    ApplyDeptCode = _worklist.ApplyDeptCode;
                    ApplyDeptName = _worklist.ApplyDeptName;
                    ApplyDocNo = _worklist.ApplyDocNo;
                    ApplyDocName = _worklist.ApplyDocName;
                    ExamTypeName = _worklist.ExamTypeName;
                    Indication = _worklist.Indication;
                    OperatorNo = _worklist.OperatorNo;
                    OperatorName = _worklist.OperatorName;
                    ExamUid = _worklist.ExamUid;
                    MessageId = _worklist.MessageId;
                    ExamType exam;
                    // The code is stored as the integer value as a string (see NewAppointment),
                    // and Enum.TryParse accepts numeric strings as well as names, so saved codes
                    // parse back. Text that does not parse leaves ExamTypeCode unchanged.
                    if (_worklist.ExamTypeCode != default(string) && Enum.TryParse(_worklist.ExamTypeCode, out exam))
                    {
                        ExamTypeCode = exam;
                    }
                    if (_worklist.PatientType != null)
                    {
                        // The stored patient type is cast straight to the enum, so any integer is
                        // accepted even if the enum does not name it.
                        PatientType = (PatientType)_worklist.PatientType;

                    }
                }
                Task.Factory.StartNew(LoadDevices);
            }
            else
            {
                // Any payload type not matched above, including null, ends up here, and no device
                // list is loaded.
                ShowErrorNotification(new Exception("worklist is empty"));
            }
            // These properties depend on fields set directly above or have empty setters, so they
            // are refreshed once all branches finish. Worklist is raised because _worklist was
            // assigned without its setter.
            RaisePropertyChanged("IsNewAppointment");
            RaisePropertyChanged("IsEditMode");
            RaisePropertyChanged("IsStatusCanChange");
            RaisePropertyChanged("Worklist");
        }

        /// <summary>
        /// Returns null without calling the service when the id is null. Otherwise the exam is
        /// wrapped together with its own Patient.
        /// </summary>
        private async Task<ExamViewModel> GetExamById(string examId)
        {
            if (examId != null)
            {
                var exam = await _examService.GetById(examId);
                return new ExamViewModel(_container, exam, exam.Patient);
            }
            return null;

        }

        /// <summary>
        /// Started through Task.Factory.StartNew at the end of each OnSetpayload branch. It sets
        /// IsBusy while the service call runs and reports failures as notifications.
        /// </summary>
        private async void LoadDevices()
        {
            try
            {
                IsBusy = true;
                var deviceLi = await _deviceService.GetAll();
                if (deviceLi != null)
                {
                    // Only devices whose Active is exactly true are listed; null counts as
                    // inactive.
                    Devices = new ObservableCollection<Device>(deviceLi.Where(d => d.Active == true));
                    // A single active device is picked automatically. A matching target serial
                    // below can still override it.
                    if (Devices.Count == 1)
                    {
                        SelectedDevice = Devices[0];
                    }
                    // A serial from the worklist item view model wins over one taken from an
                    // appointment or worklist payload. Blank or unmatched serials leave the
                    // current selection as it is.
                    var targetDeviceSN = _worklistViewModel?.TargetDevice?.SerialNumber ?? _appointmentDeviceSN;
                    if (!string.IsNullOrWhiteSpace(targetDeviceSN))
                    {
                        var preSelectedDevice = Devices.FirstOrDefault(d => d.SerialNumber == targetDeviceSN);
                        if (preSelectedDevice != null)
                        {
                            SelectedDevice = preSelectedDevice;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        // Properties
        public DateTime? SelectionStart => DateTime.Today;
        /// <summary>
        /// Binder For RadClock  
        /// </summary>
        public DateTime? SelectedDateTime
        {
            get
            {
                return _datetime;
            }
            set
            {
                // The event is raised only on change. The value is local time and gets converted
                // to UTC when saved.
                if (_datetime != value)
                {
                    _datetime = value;
                    RaisePropertyChanged("SelectedDateTime");
                }
            }
        }

        public string MessageId
        {
            get
            {
                return _messageId;
            }
            set
            {
                _messageId = value;
                RaisePropertyChanged("MessageId");
            }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                _isOpen = value;
                RaisePropertyChanged("IsOpen");
            }
        }

        public bool IsRecheckMode
        {
            get
            {
                return _isRecheckMode;
            }
            set
            {
                _isRecheckMode = value;
                RaisePropertyChanged("IsRecheckMode");
            }
        }

        public bool IsEditMode
        {
            get
            {
                return _isEditMode;
            }
            set
            {
                _isEditMode = value;
                RaisePropertyChanged("IsEditMode");
                // IsCanLinkToExam depends on this flag, so its binding is refreshed here.
                RaisePropertyChanged("IsCanLinkToExam");
            }
        }

        public bool IsExamFinished
        {
            get
            {
                return _isExamFinished;
            }
            set
            {
                _isExamFinished = value;
                RaisePropertyChanged("IsExamFinished");
                // IsStatusCanChange is computed from this flag, so it is raised with it.
                RaisePropertyChanged("IsStatusCanChange");
            }
        }

        public bool IsNewAppointment
        {
            get
            {
                return _isNewAppointment;
            }
            set
            {
                // Only this property is notified. OnSetpayload raises IsStatusCanChange afterwards
                // to reflect the change.
                _isNewAppointment = value;
                RaisePropertyChanged("IsNewAppointment");
            }
        }

        public bool IsStatusCanChange
        {
            get
            {
                // Status may be changed only for an existing appointment whose exam is not yet
                // finished.
                return !IsExamFinished && !IsNewAppointment;
            }
            // The setter is empty, so a binding write has no effect; the value is always computed.
            set
            {

            }
        }

        public bool HideLinkButtom
        {
            get
            {
                return _hideLinkButton;
            }
            set
            {
                _hideLinkButton = value;
                RaisePropertyChanged("HideLinkButtom");
                // Hiding the link button turns off IsCanLinkToExam, so that binding is refreshed
                // as well.
                RaisePropertyChanged("IsCanLinkToExam");
            }
        }

        public bool IsCanLinkToExam
        {
            // Linking needs edit mode, a visible link button and a current user whose RoleCode is
            // exactly "administrator". The comparison is case sensitive, and a null user returns
            // false.
            get { return !HideLinkButtom && IsEditMode && _userManager.CurrentUser != null && _userManager.CurrentUser.RoleCode == "administrator"; }
            set { }
        }

        public Worklist Worklist
        {
            get
            {
                return _worklist;
            }
            set
            {
                _worklist = value;
                // Only IsExamFinished is raised here, not Worklist itself.
                RaisePropertyChanged("IsExamFinished");
            }
        }
        #region Backing Field for Worklist

        public string OutPatientNo
        {
            get
            {
                return _outPatientNo;
            }
            set
            {
                _outPatientNo = value;
                RaisePropertyChanged("OutPatientNo");
            }
        }

        public string InPatientNo
        {
            get
            {
                return _inPatientNo;
            }
            set
            {
                _inPatientNo = value;
                RaisePropertyChanged("InPatientNo");
            }
        }

        public string BedNo
        {
            get
            {
                return _bedNo;
            }
            set
            {
                _bedNo = value;
                RaisePropertyChanged("BedNo");
            }
        }

        public string CheckupPatientNo
        {
            get
            {
                return _checkupPatientNo;
            }
            set
            {
                _checkupPatientNo = value;
                RaisePropertyChanged("CheckupPatientNo");
            }
        }

        public string DataField1
        {
            get
            {
                return _dataField1;
            }
            set
            {
                _dataField1 = value;
                RaisePropertyChanged("DataField1");
            }
        }

        public string DataField2
        {
            get
            {
                return _dataField2;
            }
            set
            {
                _dataField2 = value;
                RaisePropertyChanged("DataField2");
            }
        }

        public ExamViewModel SelectedExam
        {
            get
            {
                return _selectedExam;
            }
            set
            {
                _selectedExam = value;
                RaisePropertyChanged("SelectedExam");
            }
        }

        public string Indication
        {
            get
            {
                return _indication;
            }
            set
            {
                _indication = value;
                RaisePropertyChanged("Indication");
            }
        }

        public string OpDeptCode
        {
            get
            {
                return _opDeptCode;
            }
            set
            {
                _opDeptCode = value;
                RaisePropertyChanged("OpDeptCode");
            }
        }

        public string OpDeptName
        {
            get
            {
                return _opDeptName;
            }
            set
            {
                _opDeptName = value;
                RaisePropertyChanged("OpDeptName");
            }
        }

        public string OperatorNo
        {
            get
            {
                return _operatorNo;
            }
            set
            {
                _operatorNo = value;
                RaisePropertyChanged("OperatorNo");
            }
        }

        public string OperatorName
        {
            get
            {
                return _operatorName;
            }
            set
            {
                _operatorName = value;
                RaisePropertyChanged("OperatorName");
            }
        }

        public string ApplyDeptCode
        {
            get
            {
                return _applyDeptCode;
            }
            set
            {
                _applyDeptCode = value;
                RaisePropertyChanged("ApplyDeptCode");
            }
        }

        public string ApplyDeptName
        {
            get
            {
                return _applyDeptName;
            }
            set
            {
                _applyDeptName = value;
                RaisePropertyChanged("ApplyDeptName");
            }
        }

        public string ApplyDocNo
        {
            get
            {
                return _applyDocNo;
            }
            set
            {
                _applyDocNo = value;
                RaisePropertyChanged("ApplyDocNo");
            }
        }

        public string ApplyDocName
        {
            get
            {
                return _applyDocName;
            }
            set
            {
                _applyDocName = value;
                RaisePropertyChanged("ApplyDocName");
            }
        }

        public ExamType? ExamTypeCode
        {
            get
            {
                return _examTypeCode;
            }
            set
            {
                _examTypeCode = value;
                RaisePropertyChanged("ExamTypeCode");
            }
        }

        public string ExamTypeName
        {
            get
            {
                return _examTypeName;
            }
            set
            {
                _examTypeName = value;
                RaisePropertyChanged("ExamTypeName");
            }
        }

        public string ExamUid
        {
            get
            {
                return _examUID;
            }
            set
            {
                _examUID = value;
                RaisePropertyChanged("ExamUid");
            }
        }

        public WorklistStatus? Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public PatientType? PatientType
        {
            get
            {
                return _patientType;
            }
            set
            {
                _patientType = value;
                RaisePropertyChanged("PatientType");
            }
        }

        public IEnumerable<EnumMemberViewModel> ExamTypesCollection
        {
            get
            {
                // The enum wrapper list is built on first read and cached, and the two collections
                // below work the same way.
                return _examTypesCollection ?? (_examTypesCollection = EnumDataSource.FromType<ExamType>());
            }
        }

        public IEnumerable<EnumMemberViewModel> WorklistStatusCollection
        {
            get
            {
                return _worklistStatusCollection ?? (_worklistStatusCollection = EnumDataSource.FromType<WorklistStatus>());
            }
        }

        /// <summary>
        /// PatientType Binding
        /// </summary>
        public IEnumerable<EnumMemberViewModel> PatientTypeCollection
        {
            get
            {
                return _patientTypeCollection ?? (_patientTypeCollection = EnumDataSource.FromType<PatientType>());
            }
        }

        #endregion Backing Field for Worklist

        #region Command
        public RelayCommand MakeAppointmentCommand { get; set; }

        /// <summary>
        /// Reschedules an existing worklist by Uid, taken from the item view model first and from
        /// _worklist otherwise. Only the time and device are sent.
        /// </summary>
        private async void MakeAppointment()
        {
            try
            {
                if (!SelectedDateTime.HasValue)
                {
                    ShowNotification(NotificationType.Warning, "", "Please select appointment time!");
                    return;
                }
                // A device is required only once devices have loaded and at least one exists.
                // While Devices is still null, the check is skipped.
                if (Devices?.Count > 0 && SelectedDevice is null)
                {
                    ShowNotification(NotificationType.Warning, "", "Please select targe device/department!");
                    return;
                }
                IsBusy = true;
                // The Uid may be null when neither source is set, and that null is passed on to
                // the service.
                await _svc.MakeAppointment(_worklistViewModel?.Uid ?? _worklist?.Uid, SelectedDateTime.Value.ToUniversalTime(), SelectedDevice?.SerialNumber);
                // Closing with true happens only after the service call succeeds; exceptions skip
                // it and show a notification instead.
                Close(true);
            }
            catch (Exception ex)
            {

                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanMakeAppointment()
        {
            // Only the time is checked here. The device rule is enforced inside MakeAppointment
            // itself.
            return SelectedDateTime.HasValue;

        }

        public RelayCommand NewAppointmentCommand { get; set; }

        /// <summary>
        /// Saves the full appointment. Time, device (when devices exist) and patient are checked in
        /// that order, and the first missing one stops with a warning.
        /// </summary>
        private async void NewAppointment()
        {
            try
            {
                if (!SelectedDateTime.HasValue)
                {
                    ShowNotification(NotificationType.Warning, "", Resources.Appointment_Message_PleaseChooseAppointmentTime);
                    return;
                }
                if (Devices?.Count > 0 && SelectedDevice is null)
                {
                    ShowNotification(NotificationType.Warning, "", Resources.Appointment_Message_PleaseSelectAppointmentDepartmentEquipment);
                    return;
                }
                if (SelectedPatient == null)
                {
                    ShowNotification(NotificationType.Warning, "", Resources.Appointment_Message_PleaseSelectAppointmentPatient);
                    return;
                }
                IsBusy = true;
                // Stored in UTC; the selected value is local.
                DateTime timeBegin = SelectedDateTime.Value.ToUniversalTime();
                string targetDevice = SelectedDevice?.SerialNumber;
                Worklist worklist = null;
                // Recheck creates a new worklist instead of changing the source one. It carries
                // over the source's message, cloud and sending-application identifiers and its
                // comment.
                if (IsRecheckMode)
                {
                    // ExamTypeCode is saved as the enum's integer value in text form and
                    // ExamTypeName as its enum name. A null PatientType is saved as 0.
                    worklist = new Worklist
                    {
                        Active = IsActivated,
                        Origin = "FibroScanConnect",
                        EsCloudWorklistId = _worklist.EsCloudWorklistId,
                        MessageId = _worklist.MessageId,
                        EmrMessageId = _worklist.EmrMessageId,
                        Comment = _worklist.Comment,
                        IsArrived = IsActivated,
                        TimeArrival = IsActivated ? (DateTimeOffset?)timeBegin : null,
                        TimeBegin = timeBegin,
                        PatientId = SelectedPatient.ID,
                        Patient = SelectedPatient,
                        SendingApplication = _worklist.SendingApplication,
                        TargetDevice = targetDevice,
                        InPatientNo = InPatientNo,
                        OutPatientNo = OutPatientNo,
                        BedNo = BedNo,
                        CheckupPatientNo = CheckupPatientNo,
                        DataField1 = DataField1,
                        DataField2 = DataField2,
                        OpDeptCode = OpDeptCode,
                        OpDeptName = OpDeptName,
                        ApplyDeptCode = ApplyDeptCode,
                        ApplyDeptName = ApplyDeptName,
                        ApplyDocNo = ApplyDocNo,
                        ApplyDocName = ApplyDocName,
                        ExamTypeCode = ExamTypeCode != null ? ((int)ExamTypeCode).ToString() : null,
                        ExamTypeName = ExamTypeCode != null ? ((ExamType)ExamTypeCode).ToString() : null,
                        Status = Status,
                        PatientType = PatientType != null ? Convert.ToInt32(PatientType) : 0,
                        OperatorNo = OperatorNo,
                        OperatorName = OperatorName,
                        Indication = Indication
                    };

                    // An entry that is not activated is saved as Cancelled whatever Status holds.
                    // An activated one has its arrival time replaced with the current UTC time
                    // instead of the appointment start.
                    if (!IsActivated)
                        worklist.Status = WorklistStatus.Cancelled;
                    else
                    {
                        worklist.TimeArrival = DateTimeOffset.UtcNow;

                    }

                    // The returned worklist replaces the local one, but it is not read again
                    // before Close.
                    worklist = await _svc.Create(worklist);
                }
                else if (IsEditMode)
                {
                    // The stored worklist is fetched again so that only the fields assigned below
                    // change, and the others keep their saved values.
                    worklist = await _svc.GetById(_worklist.Uid);
                    worklist.Active = IsActivated;
                    worklist.IsArrived = IsActivated;
                    // Arrival is stamped with the current UTC time when activated and cleared
                    // otherwise.
                    worklist.TimeArrival = IsActivated ? DateTimeOffset.UtcNow : (DateTimeOffset?)null;
                    worklist.TimeBegin = timeBegin;
                    worklist.PatientId = SelectedPatient.ID;
                    worklist.Patient = SelectedPatient;
                    worklist.TargetDevice = targetDevice;

                    worklist.InPatientNo = InPatientNo;
                    worklist.OutPatientNo = OutPatientNo;
                    worklist.BedNo = BedNo;
                    worklist.CheckupPatientNo = CheckupPatientNo;
                    worklist.DataField1 = DataField1;
                    worklist.DataField2 = DataField2;
                    worklist.OpDeptCode = OpDeptCode;
                    worklist.OpDeptName = OpDeptName;
                    worklist.ApplyDeptCode = ApplyDeptCode;
                    worklist.ApplyDeptName = ApplyDeptName;
                    worklist.ApplyDocNo = ApplyDocNo;
                    worklist.ApplyDocName = ApplyDocName;
                    // Same encoding as the create paths: the integer value as a string for the
                    // code and the enum name for the display text.
                    worklist.ExamTypeCode = ExamTypeCode != null ? ((int)ExamTypeCode).ToString() : null;
                    worklist.ExamTypeName = ExamTypeCode != null ? ((ExamType)ExamTypeCode).ToString() : null;
                    worklist.Status = Status;
                    worklist.PatientType = PatientType != null ? Convert.ToInt32(PatientType) : 0;
                    worklist.OperatorNo = OperatorNo;
                    worklist.OperatorName = OperatorName;
                    worklist.Indication = Indication;
                    worklist.ExamUid = ExamUid;
                    worklist.MessageId = MessageId;
                    await _svc.Update(worklist);
                    // After the worklist is saved, the linked exam gets the patient, department,
                    // doctor and operator values copied over. UpdateExam's bool result is not
                    // checked.
                    await UpdateExam(worklist);
                }
                else
                {
                    // Plain new appointment. Unlike recheck, it sets no IsArrived or message
                    // fields, and it keeps Status as chosen even when not activated.
                    worklist = new Worklist
                    {
                        Patient = SelectedPatient,
                        PatientId = SelectedPatient.ID,
                        Origin = "FibroScanConnect",
                        TimeBegin = timeBegin,
                        TimeArrival = IsActivated ? DateTimeOffset.UtcNow : (DateTimeOffset?)null,
                        TargetDevice = targetDevice,
                        Active = IsActivated,
                        InPatientNo = InPatientNo,
                        OutPatientNo = OutPatientNo,
                        BedNo = BedNo,
                        CheckupPatientNo = CheckupPatientNo,
                        DataField1 = DataField1,
                        DataField2 = DataField2,
                        OpDeptCode = OpDeptCode,
                        OpDeptName = OpDeptName,
                        ApplyDeptCode = ApplyDeptCode,
                        ApplyDeptName = ApplyDeptName,
                        ApplyDocNo = ApplyDocNo,
                        ApplyDocName = ApplyDocName,
                        ExamTypeCode = ExamTypeCode != null ? ((int)ExamTypeCode).ToString() : null,
                        ExamTypeName = ExamTypeCode != null ? ((ExamType)ExamTypeCode).ToString() : null,
                        Status = Status,
                        PatientType = PatientType != null ? Convert.ToInt32(PatientType) : 0,
                        OperatorNo = OperatorNo,
                        OperatorName = OperatorName,
                        Indication = Indication
                    };
                    worklist = await _svc.Create(worklist);
                }
                // The popup closes with true only after every branch succeeds.
                Close(true);
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// Clears the payload before closing, so whatever reads the container's payload afterwards
        /// finds null. Nothing happens when there is no view container.
        /// </summary>
        private void Cancel()
        {
            if (ViewContainer != null)
            {
                ViewContainer.Payload = null;
                ViewContainer.Close();
            }

        }

        public RelayCommand ChoosePatientCommand { get; set; }

        /// <summary>
        /// The patient picker command is built on first use and reused, so every call opens the
        /// same configured 800x600 modal window.
        /// </summary>
        private void ChoosePatient()
        {
            if (_patientPickerWindowCommand == null)
            {
                _patientPickerWindowCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
                {
                    View = "PatientPickerView",
                    Size = new Size(800, 600),
                    Title = Resources.Label_ChoosePatient,
                    OpenModal = true,
                    CanClose = true,
                    CanExecute = () => true,
                    Callback = PatientPickerCallback
                }));
            }
            _patientPickerWindowCommand.Execute(null);
        }

        private void PatientPickerCallback(ChildWindowResult obj)
        {
            // Only a true result is accepted. A true result whose payload is not a Patient sets
            // SelectedPatient to null.
            if (obj.Result == true)
            {
                Patient pp = obj.Payload as Patient;
                SelectedPatient = pp;
            }
        }

        public Patient SelectedPatient
        {
            get
            {
                return _selectedPatient;
            }

            set
            {
                // Reference comparison, so assigning the same instance raises nothing.
                if (_selectedPatient != value)
                {
                    _selectedPatient = value;
                    RaisePropertyChanged("SelectedPatient");
                }
            }
        }

        public bool IsActivated
        {
            get
            {
                return _isActivated;
            }

            set
            {
                // The event is raised only on change. This flag feeds Active, IsArrived and
                // TimeArrival when saving.
                if (_isActivated != value)
                {
                    _isActivated = value;
                    RaisePropertyChanged("IsActivated");
                }
            }
        }

        /// <summary>
        /// True when an exam is linked and is marked deleted.
        /// </summary>
        public bool IsExamDeleted
        {
            get
            {
                // Reports deleted only when an exam is linked and its IsDeleted is true; a null
                // SelectedExam gives false.
                if (IsExamFinished)
                {
                    return SelectedExam?.IsDeleted == true;
                }
                else
                {
                    return false;
                }
            }
        }

        public ObservableCollection<TimeSpan> ClockItems
        {
            get
            {
                // Built on first read. From 7:30 to 18:30 in 15-minute steps, both ends included,
                // this gives 45 entries.
                if (_items == null)
                {
                    _items = GenerateClockItems(CLOCK_BEGIN, CLOCK_END, CLOCK_INTERVAL);
                }

                return _items;
            }
        }

        /// <summary>
        /// Keeps only the time of day from each step. The from parameter is a copy, so advancing it
        /// does not touch CLOCK_BEGIN.
        /// </summary>
        private ObservableCollection<TimeSpan> GenerateClockItems(DateTime from, DateTime to, int interval)
        {
            ObservableCollection<TimeSpan> clockItems = new ObservableCollection<TimeSpan>();
            // The end time is included, so 18:30 is the last entry when the steps land on it
            // exactly.
            while (from <= to)
            {
                clockItems.Add(new TimeSpan(from.Hour, from.Minute, from.Second));
                from = from.AddMinutes(interval);
            }

            return clockItems;
        }

        public ObservableCollection<Device> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                _devices = value;
                RaisePropertyChanged("Devices");
            }
        }
        public Device SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }

            set
            {
                // The event is raised on every assignment, even one that sets the same device
                // again.
                _selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
        }

        public RelayCommand LinkToExamCommand
        {
            get
            {
                // The exam picker command is built once on first read. Its result goes to
                // SetLinkedExam.
                return _linkToExamCommand ?? (_linkToExamCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
                {
                    View = "ExamPickerView",
                    Size = new Size(800, 630),
                    Title = Resources.Label_LinkToExam,
                    OpenModal = true,
                    CanClose = true,
                    Callback = SetLinkedExam
                })));
            }
        }
        /// <summary>
        /// Jump to Message Edit View
        /// </summary>
        public RelayCommand ViewMessageCommand { get; set; }
        private void ViewMessage()
        {
            try
            {
                // A message is shown only when MessageId parses as an integer, and that integer is
                // passed as the window's execute parameter. Anything else gives a warning.
                if (!string.IsNullOrEmpty(MessageId) && int.TryParse(MessageId, out int msgId))
                {
                    // A fresh window command is resolved for each view, unlike the cached pickers.
                    _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
                    {
                        View = "ConnectivityModuleMessageEditView",
                        Size = new Size(800, 630),
                        Title = "查看消息",
                        OpenModal = true,
                        CanClose = true
                    })).Execute(msgId);
                }
                else
                {
                    ShowNotification(NotificationType.Warning, "Message not linked", null);
                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
        }
        public RelayCommand LinkChannelMessage
        {
            get
            {
                // The message picker command is cached after first read. Its result goes to
                // SetLinkedMessage.
                return _linkChannelMessage ?? (_linkChannelMessage = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
                {
                    View = "ConnectivityModuleMessagePickerView",
                    Size = new Size(830, 630),
                    Title = Resources.Label_LinkChannelMessage,
                    OpenModal = true,
                    CanClose = true,
                    Callback = SetLinkedMessage
                })));
            }
        }

        private async void SetLinkedMessage(ChildWindowResult result)
        {
            // Only a true result carrying a ChannelMessage changes MessageId, which is stored as
            // the message ID in text form.
            if (result.Result == true)
            {
                ChannelMessage message;
                if ((message = result.Payload as ChannelMessage) != null)
                {
                    MessageId = message.ID.ToString();
                }
            }
        }

        /// <summary>
        /// Applies an exam picked from the exam picker. It sets the exam, marks the status
        /// Completed and copies the operator name. It may also take a message id and operator
        /// number from related data.
        /// </summary>
        private async void SetLinkedExam(ChildWindowResult result)
        {
            try
            {
                if (result.Result == true)
                {
                    ExamViewModel exam;
                    if ((exam = result.Payload as ExamViewModel) != null)
                    {
                        SelectedExam = exam;
                        ExamUid = exam.UID;
                        // Linking an exam marks the appointment Completed straight away, and the
                        // worklist is not saved here.
                        Status = WorklistStatus.Completed;
                        IsExamFinished = SelectedExam != null;
                        OperatorName = exam.Operator;
                        // The exam's worklist is fetched only when it belongs to a worklist other
                        // than this one.
                        if (exam.IsWorklistLinked && exam.WorklistUid != Worklist.Uid)
                        {
                            //得到Exam关联的Worklist信息
                            var relativeWorklist = await _svc.GetById(exam.WorklistUid);
                            // The other worklist's message id is adopted only when it is non-empty
                            // and differs from the current worklist's.
                            if (!string.IsNullOrEmpty(relativeWorklist.MessageId) && relativeWorklist.MessageId != Worklist.MessageId)
                            {
                                MessageId = relativeWorklist.MessageId;
                            }
                        }

                        // Operator texts equal to either of these two literals are not looked up.
                        // Every other text goes to the dictionary lookup.
                        if (exam.Operator != "Operator" && exam.Operator != "操作员")
                        {
                            // Becomes null when no dictionary entry matches or the lookup fails,
                            // which clears any previous operator number.
                            OperatorNo = await TryGetExternalIDFromDisplayValue(exam.Operator);
                        }

                        RaisePropertyChanged("IsExamDeleted");
                    }

                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies worklist values onto the linked exam. It returns true when there is no ExamUid or
        /// no exam is found, and otherwise returns the service's update result.
        /// </summary>
        private async Task<bool> UpdateExam(Worklist worklist)
        {
            if (!string.IsNullOrEmpty(worklist.ExamUid))
            {
                var exam = await _examService.GetById(worklist.ExamUid);
                if (exam != null)
                {
                    // The exam stores the patient id as a string, so the worklist's PatientId is
                    // converted.
                    exam.PatientId = worklist.PatientId.ToString();
                    exam.InPatientCode = worklist.InPatientNo;
                    exam.OutPatientCode = worklist.OutPatientNo;
                    exam.BedCode = worklist.BedNo;
                    exam.ApplyDept = worklist.ApplyDeptName;
                    exam.ExamDept = worklist.OpDeptName;
                    exam.Indication = worklist.Indication;
                    exam.Operator = worklist.OperatorName;
                    exam.ReferringPhysician = worklist.ApplyDocName;
                    // Points the exam back at this worklist, which ties the two together after an
                    // edit.
                    exam.WorklistUid = worklist.Uid;
                    return await _examService.Update(exam);
                }

            }
            return true;

        }

        /// <summary>
        /// Finds the external ID of the first dictionary item in the UserDicId dictionary whose
        /// display value matches exactly. It returns null for empty input, no match or any error.
        /// </summary>
        private async Task<string> TryGetExternalIDFromDisplayValue(string displayValue)
        {
            try
            {
                if (string.IsNullOrEmpty(displayValue))
                {
                    return null;
                }
                // Both the dictionary id and the exact display value must match. When several
                // items match, only the first is used.
                var items = await _dictionaryItemService.Query(d => d.DictionaryID == UserDicId && d.DisplayValue == displayValue, false);
                return items?.FirstOrDefault()?.ExternalID;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into null, so the caller never sees an exception
                // from this lookup.
                _log.Error(ex);
                return null;
            }
        }
        #endregion Command


    }
}
