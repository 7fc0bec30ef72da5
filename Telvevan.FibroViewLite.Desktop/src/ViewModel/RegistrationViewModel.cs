/*
 * Drives the patient registration popup, where a payload is either a clinic appointment QR link or
 * a search string. A QR link first creates or updates a worklist entry from the parsed data, then
 * queries by that entry's id; any other string goes straight to the HIS query. QueryHis refreshes
 * the device list, loads the first matching worklist, its patient and any existing exam, and
 * preselects the worklist's target device. PatientArriveCommand then marks the patient as arrived
 * on the chosen device and closes the popup on success.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using System.Linq;
using Telvevan.QRCode;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class RegistrationViewModel : PopupViewModel
    {
        private IWorklistService _worklistService;
        private WorklistItemViewModel _worklist;
        private IDeviceService _deviceService;
        private IExamService _examService;
        private IQRCodeService<ParticipationPayload> _qrcodeService;
        private ExamViewModel _exam;
        private string _searchContent;
        private string _message;
        private Patient _patient;
        private ObservableCollection<Device> _devices;
        /// <summary>
        /// Holds the most recent device-list request started by Load; each Load call overwrites it.
        /// </summary>
        private Task<IEnumerable<Device>> getDevices;
        private Device _selectedDevice;

        public RelayCommand PatientArriveCommand { get; private set; }

        public RegistrationViewModel(IServiceContainer container)
            : base(container)
        {
            this._worklistService = container.Resolve<IWorklistService>();
            this._deviceService = container.Resolve<IDeviceService>();
            this._examService = container.Resolve<IExamService>();
            this._qrcodeService = container.Resolve<IQRCodeService<ParticipationPayload>>();
            this.PatientArriveCommand = new RelayCommand(PatientArrive, false);
        }


        /// <summary>
        /// Null while no worklist is loaded; the Worklist setter raises this so bindings refresh.
        /// </summary>
        public string WorklistStatus
        {
            get
            {
                return _worklist?.Status;
            }
        }

        /// <summary>
        /// True as soon as any exam is attached; QueryHis sets it only when the worklist carries an
        /// ExamUid.
        /// </summary>
        public bool IsExamFinished => this.Exam != null;

        public ExamViewModel Exam
        {
            get { return this._exam; }
            // The setter also raises the two computed flags that read Exam, otherwise bindings to
            // them would stay stale.
            set
            {
                this._exam = value;
                RaisePropertyChanged(nameof(Exam));
                RaisePropertyChanged(nameof(IsExamFinished));
                RaisePropertyChanged(nameof(CanPerfromPatientArrived));
            }
        }

        /// <summary>
        /// Arrival is allowed only with a patient loaded and no exam yet. Both the Patient and Exam
        /// setters raise this flag.
        /// </summary>
        public bool CanPerfromPatientArrived => this.HasPatient && this.Exam == null;

        public bool HasPatient => this.Patient != null;

        public string SearchContent
        {
            get { return this._searchContent; }
            set
            {
                this._searchContent = value;
                RaisePropertyChanged(nameof(SearchContent));
            }
        }

        public string Message
        {
            get { return this._message; }
            set
            {
                this._message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public Patient Patient
        {
            get { return this._patient; }
            set
            {
                this._patient = value;
                RaisePropertyChanged(nameof(Patient));
                RaisePropertyChanged(nameof(HasPatient));
                RaisePropertyChanged(nameof(CanPerfromPatientArrived));
            }
        }

        public WorklistItemViewModel Worklist
        {
            get { return this._worklist; }
            set
            {
                this._worklist = value;
                RaisePropertyChanged(nameof(Worklist));
                RaisePropertyChanged(nameof(WorklistStatus));
            }
        }

        public ObservableCollection<Device> Devices
        {
            get
            {
                return this._devices;
            }
            set
            {
                // Notifies only when the collection instance changes; items added later notify
                // through the collection itself.
                if (_devices != value)
                {
                    this._devices = value;
                    RaisePropertyChanged(nameof(Devices));
                }
            }
        }
        public Device SelectedDevice
        {
            get
            {
                return this._selectedDevice;
            }
            set
            {
                if (_selectedDevice != value)
                {
                    this._selectedDevice = value;
                    RaisePropertyChanged(nameof(SelectedDevice));
                }
            }
        }

        /// <summary>
        /// Rebuilds Devices from the service, filtered and ordered by configuration. It does
        /// nothing when offline, so Devices keeps its previous contents.
        /// </summary>
        private async Task Load()
        {
            if (!IsConnected)
                return;
            IsBusy = true;
            try
            {
                getDevices = _deviceService.GetAll();
                IEnumerable<Device> devices = await getDevices;
                if (devices != null && devices.Any())
                {
                    // Devices follow the order of the serial numbers in the comma-separated
                    // "TargetDevices" setting, not the order the service returns them in. Serials
                    // that are inactive or unknown are skipped.
                    string[] SNConfig = (_container.Resolve<IConfiguration>().GetValue<string>("TargetDevices") ?? "").Split(',');
                    Devices = new ObservableCollection<Device>();
                    IEnumerable<Device> dev = devices.Where(d => d.Active == true);
                    // Example: setting "SN3, SN1" with active devices SN1, SN2, SN3 gives Devices
                    // = [SN3, SN1]. A serial listed twice is added twice, and only the first
                    // device matching a serial is used.
                    foreach (var item in SNConfig)
                    {
                        var devi= dev.Where(d => d.SerialNumber == item.Trim());
                        if (devi.Any())
                        {
                            // Load runs on a thread-pool task started from OnSetpayload, so
                            // additions to the UI-bound collection are marshalled to the
                            // dispatcher thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(() => {
                                Devices.Add(devi.First());
                            });
                        }
                    }
                    
                }
                else
                {
                    Devices = new ObservableCollection<Device>();
                }

            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            finally
            {
                // QueryHis sets IsBusy to true again right after this, so the busy indicator only
                // drops briefly between the two steps.
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Work runs in fire-and-forget tasks, so this catch only sees exceptions from the QR check
        /// and parse. The called methods report their own failures. A non-string payload is passed
        /// to QueryHis, which ignores it.
        /// </summary>
        protected override void OnSetpayload(object payload)
        {
            base.OnSetpayload(payload);

            try
            {
                ParticipationPayload worklistPayload;
                if (IsApointmentESQrcode(payload as string, out worklistPayload))
                {
                    Task.Run(async () =>
                    {
                        await CreateWorklist(worklistPayload);
                    });
                }
                else
                {
                    Task.Run(async () =>
                    {
                        await QueryHis(payload);
                    });
                }

            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
        }

        /// <summary>
        /// Registers a worklist entry from QR data. The ESPass value serves as both DsPatientUid
        /// and ESPass, and a missing gender falls back to default(Gender).
        /// </summary>
        private async Task CreateWorklist(ParticipationPayload payload)
        {
            try
            {
                IsBusy = true;
                var patient = new Patient()
                {
                    DsPatientUid = payload.ESPass,
                    LastName = payload.Name,
                    Gender = (Gender?)payload.Gender ?? default(Gender),
                    DateOfBirth = payload.BirthDate,
                    ESPass = payload.ESPass,
                };
                var worklistUpdate = new Worklist
                {
                    Uid = payload.Id,
                    Patient = patient,
                    Active = true
                };
                await _worklistService.CreateOrUpdate(new[] { worklistUpdate }, UpdateType.CreateOrUpdate, UpdateType.Writable);
                // Searches by payload.Id, the Uid just written, so the new entry can be looked up
                // and displayed.
                this.QueryHis(payload.Id);
            }
            catch(Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true only for a non-empty string starting with the clinic QR host over http or
        /// https, compared case-insensitively. In that case the out value is the service's parse of
        /// the name, gender, birth date, passport id and participation fields; in every other case
        /// it is null.
        /// </summary>
        private bool IsApointmentESQrcode(string payload, out ParticipationPayload worklist)
        {
            if (string.IsNullOrEmpty(payload))
            {
                worklist = null;
                return false;
            }

            // 判断是信息服务qr码
            if (payload.StartsWith("http://ap.clinic-qr.example", StringComparison.OrdinalIgnoreCase)
                || payload.StartsWith("https://ap.clinic-qr.example", StringComparison.OrdinalIgnoreCase))
            {
                worklist = _qrcodeService.ParseMessage(new Telvevan.QRCode.QRCode()
                {
                    Content = payload
                }, QRCodeParseOptions.Participation
                | QRCodeParseOptions.Name
                | QRCodeParseOptions.Gender
                | QRCodeParseOptions.Birth
                | QRCodeParseOptions.PassportId);
                
                return true;
            }

            worklist = null;
            return false;
        }

        /// <summary>
        /// A payload that is not a string is ignored. Devices is reloaded first because the
        /// worklist view model and the target-device match below both use it.
        /// </summary>
        private async Task QueryHis(object payload)
        {
            if (payload is string strPayload)
            {
                await Load();
                try
                {
                    // Patient and Exam are cleared before the query, so an empty or failed result
                    // does not leave the previous patient showing.
                    this.Patient = null;
                    this.Exam = null;
                    this.SearchContent = strPayload;
                    IsBusy = true;
                    var result = await _worklistService.QueryHIS(strPayload);
                    if (result != null && result.Any())
                    {
                        // Only the first result is used when several match.
                        Worklist wl = result.First();
                        if (!string.IsNullOrEmpty(wl.ExamUid))
                        {
                            // A loaded exam makes IsExamFinished true and blocks PatientArrive
                            // from activating the same worklist again.
                            this.Exam = await GetExamById(wl.ExamUid);
                        }

                        Worklist = new WorklistItemViewModel(_container, wl, Devices);
                        Patient = this._worklist.Patient;
                        if (Worklist.TargetDevice != null && Devices != null)
                        {

                            // Selects the listed device with the same serial number. The result is
                            // null when that device is absent, inactive or not configured.
                            var device = Devices.FirstOrDefault(d => d.SerialNumber == Worklist.TargetDevice.SerialNumber);
                            SelectedDevice = device;
                        }
                    }
                    else
                    {
                        Message = "没有找到患者登记信息,请检查导诊号或稍后重试！";
                    }
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(ex);
                    _log.Error(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Returns null for a null id; otherwise wraps the fetched exam together with its own
        /// Patient.
        /// </summary>
        private async Task<ExamViewModel> GetExamById(string examId)
        {
            if (examId != null)
            {
                var exam = await this._examService.GetById(examId);
                return new ExamViewModel(_container, exam, exam.Patient);
            }
            return null;
        }

        /// <summary>
        /// async void because it is the command's action: exceptions are caught here, since nothing
        /// awaits it.
        /// </summary>
        private async void PatientArrive()
        {
            try
            {
                // With no worklist loaded there is no Uid to report arrival for.
                if (_worklist == null)
                {
                    ShowNotification(NotificationType.Error, "预约信息未找到！");
                    return;
                }
                if (Exam != null)
                {
                    ShowNotification(NotificationType.Warning, "检查已完成，请勿重复激活到诊！");
                    return;
                }
                this.IsBusy = true;
                // Sends the arrival with the current local time and the selected device's serial,
                // which is null when no device is chosen. A true result closes the popup with a
                // true result.
                if (await _worklistService.PatientArrived(_worklist.Uid, DateTimeOffset.Now, true,SelectedDevice?.SerialNumber))
                {
                    Close(true);
                }
                else
                {
                    ShowNotification(NotificationType.Info, Patient?.Code ?? "", $"[{Patient?.FullName}]激活到诊失败。");
                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                this.IsBusy = false;
            }
        }
    }
}
