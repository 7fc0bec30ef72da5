/*
 * Backs a quick-entry form that registers a patient and at once creates an arrived, scheduled
 * worklist entry for that patient. The constructor resolves the services and fills the indication,
 * department and doctor lists from named dictionaries. It also loads the active devices, and all
 * of these loads are fire-and-forget async calls, so the lists fill in after construction.
 * SavePatientCommand runs SavePatient, which reconciles Age with BirthDate, checks for a matching
 * patient and an existing worklist number, then creates the patient followed by a worklist linked
 * to its ID. The result goes back to the caller through ViewContainer.Payload and the view is
 * closed.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class QuickCreateWorklistViewModel : ViewModelBase
    {
        private IPatientService _patientService;
        private IWorklistService _worklistService;
        private IDictionaryService _dictionaryService;
        private IDeviceService _deviceService;
        private readonly IServiceContainer _container;
        /// <summary>
        /// Clone of the configuration taken once in the constructor; GetValue, and so
        /// ConfigTargetDevices, reads only from this copy.
        /// </summary>
        private IConfiguration _copy;
        private DateTime? _birthDate;
        private string _firstName;
        private string _lastName;
        private string _code;
        private string _contact;
        private double _weight;
        private double _height;
        private Gender _gender;
        private string _age;
        private string _outPatientCode;
        private string _inPatientCode;
        private string _bedCode;
        private string _checkUpPatientNo;
        private ObservableCollection<string> _indication;
        private string _selectIndication;
        private ObservableCollection<string> _applyDept;
        private string _selectApplyDept;
        private string _selectDoctor;
        private ObservableCollection<string> _doctors;
        private ObservableCollection<Device> targetDevices;
        private Device selectDevice;
        public QuickCreateWorklistViewModel(IServiceContainer container)
            : base(container)
        {
            // The clone must exist before GetDevice finishes its query, because that is when it
            // first reads ConfigTargetDevices.
            _copy = _configuration.Clone();
            _patientService = container.Resolve<IPatientService>();
            _worklistService = container.Resolve<IWorklistService>();
            _dictionaryService = container.Resolve<IDictionaryService>();
            _deviceService = container.Resolve<IDeviceService>();
            _container = container;
            // The collections are created before GetItem runs because GetItem appends into the
            // instance passed to it rather than assigning a new one.
            Indication = new ObservableCollection<string>();
            ApplyDept = new ObservableCollection<string>();
            TargetDevices = new ObservableCollection<Device>();
            Doctors = new ObservableCollection<string>();
            SavePatientCommand = new RelayCommand(SavePatient);
            // GetItem and GetDevice are async void and are not awaited, so the constructor returns
            // while the queries are still running. The lists and the device selection fill in as
            // each query completes, and a failure surfaces only through ShowErrorMessage.
            GetItem("IndicationDictionary", Indication);
            GetItem("DeptDictionary", ApplyDept);
            GetItem("UserDictionary", Doctors);
            GetDevice();
        }
        /// <summary>
        /// 读取设备配置的配置项
        /// </summary>
        public string ConfigTargetDevices
        {
            get
            {
                // Holds a comma-separated list of device serial numbers; GetDevice uses only the
                // first entry.
                return GetValue<string>("TargetDevices");
            }
        }
        //获取所有设备
        private async void GetDevice()
        {
            // Without a device service the list stays the empty collection made in the constructor
            // and no device is selected.
            if(_deviceService == null)
            {
                return;
            }
            IEnumerable<Device> result;
            try
            {
                result = await _deviceService.GetAll();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
                return;
            }
            if(result != null)
            {
                // Only devices whose Active is true are offered. The collection is replaced rather
                // than filled, so the TargetDevices setter notifies the binding.
                TargetDevices = new ObservableCollection<Device>(result.Where(d => d.Active == true));
                if(!string.IsNullOrWhiteSpace(ConfigTargetDevices))
                {
                    // Only the first configured serial number counts: a setting of "A1,B2" selects
                    // the active device whose SerialNumber is A1, or nothing if no active device
                    // has it.
                    var deviceId = ConfigTargetDevices.Split(',')[0];
                    SelectDevice = TargetDevices.Where(d => d.SerialNumber == deviceId).FirstOrDefault();
                }
                // When exactly one active device exists it is selected whatever the configured
                // serial number is, so a setting that matched nothing still leaves a selection.
                if(TargetDevices.Count == 1)
                {
                    SelectDevice = TargetDevices[0];
                }
            }
        }
        //从数据项中获取对应值更新指定列表
        private async void GetItem(string DicItemName, ObservableCollection<string> olist)
        {
            // SingleOrDefault throws when two dictionaries share the name. That exception, like a
            // failed query, is shown to the user and leaves the list unfilled.
            Dictionary dictionary;
            try
            {
                dictionary = (await _dictionaryService.Query(d => d.Name == DicItemName, false)).SingleOrDefault();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
                return;
            }
            if (dictionary != null)
            {
                // A found dictionary with null or empty Items adds nothing. Otherwise each item's
                // DisplayValue is appended in order, without clearing the list first or skipping
                // duplicates.
                var dItems = dictionary.Items;
                if (dItems?.Count > 0)
                {
                    foreach (var item in dItems)
                    {
                        olist.Add(item.DisplayValue);
                    }
                }
            }
        }
        /// <summary>
        /// All the checks (names, Age reconciliation, the existing-patient prompt and the worklist
        /// number) run before anything is created, so an early return stores no records. Any
        /// exception, including one from a service call, is caught at the end and shown to the
        /// user.
        /// </summary>
        private async void SavePatient()
        {
            try
            {
                // Only one of the two names is required; when both are blank a notification is
                // shown and nothing is saved.
                if (string.IsNullOrWhiteSpace(FirstName) && string.IsNullOrWhiteSpace(LastName))
                {
                    ShowNotification(NotificationType.Information, Resources.Label_PatientInfoIncomplete);
                    return;
                }
                else
                {
                    if (!string.IsNullOrEmpty(Age))
                    {
                        DateTime bDate;
                        // Age text that parses as a date, such as the "yyyy/MM/dd" form the
                        // BirthDate setter writes, replaces BirthDate only when BirthDate is null
                        // or has a different year. An edit that changes only the month or day in
                        // Age is therefore ignored.
                        if (DateTime.TryParse(Age, out bDate))
                        {
                            var year = BirthDate?.Year;
                            if (year != bDate.Year)
                            {
                                BirthDate = bDate;
                            }
                        }
                        else
                        {
                            // Otherwise Age is read as a count of years: "40" when the current
                            // year is Y gives January 1 of Y−40. That date is set only if
                            // BirthDate is null or has another year, which keeps an exact birth
                            // date whose year already agrees. Text that is neither a date nor an
                            // integer makes Convert.ToInt32 throw, and the outer catch shows the
                            // error.
                            int year = DateTime.Now.Year - Convert.ToInt32(_age);
                            string birthDateText = year.ToString() + "-01-01";
                            var byear = _birthDate?.Year;
                            if (byear != Convert.ToDateTime(birthDateText).Year)
                            {
                                // Setting BirthDate rewrites Age in the "yyyy/MM/dd" form, so the
                                // typed year count is replaced by the derived date.
                                BirthDate = DateTime.ParseExact(birthDateText, "yyyy-MM-dd", System.Globalization.CultureInfo.CurrentCulture);

                                OnPropertyChanged("BirthDate");
                            }
                        }
                    }
                    // A match needs FirstName, LastName, Code and Gender all equal; contact, birth
                    // date and the other fields are not compared.
                    var patient = (await _patientService.Query(p => p.FirstName == FirstName &&
                            p.LastName == LastName && p.Code == Code && p.Gender == Gender, false)).FirstOrDefault();
                    if (patient != null)
                    {
                        var result = CustomMessageBox.Show(string.Format(Resources.Message_Existed_Patient, $"{patient?.FullName} {patient.Code}"), string.Empty, MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                        // Yes returns the existing patient as the payload and closes without
                        // creating a worklist. Cancel stops with nothing saved. No falls through
                        // and creates a new patient with the same details.
                        if (result == MessageBoxResult.Yes)
                        {
                            this.ViewContainer.Payload = patient;
                            this.ViewContainer.Close(true);
                            return;
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }
                    var item = new Worklist
                    {
                        CheckupPatientNo = this.CheckUpPatientNo,
                    };
                    // A non-empty CheckUpPatientNo also serves as the worklist Uid and must not
                    // match the Uid of an existing worklist. The check runs before the patient is
                    // created, so a clash saves nothing. With an empty number no Uid is assigned
                    // and no check is made.
                    if (!string.IsNullOrEmpty(CheckUpPatientNo))
                    {
                        item.Uid = this.CheckUpPatientNo;
                        var works = await _worklistService.Query(w => w.Uid == CheckUpPatientNo, false);
                        var work = works.FirstOrDefault();
                        if (work != null)
                        {
                            this.ShowNotification(NotificationType.Warning, Resources.Message_Existed_WL);
                            return;
                        }
                    }
                    // The null check keeps an absent birth date null; otherwise the DateTime
                    // converts implicitly to a DateTimeOffset.
                    patient = new Patient
                    {
                        FirstName = this.FirstName,
                        DateOfBirth = this.BirthDate == null ? (DateTimeOffset?)null : this.BirthDate.Value,
                        LastName = this.LastName,
                        Code = this.Code,
                        Contact = this.Contact,
                        Weight = this.Weight,
                        Height = this.Height,
                        Gender = this.Gender,
                        Doctor = this.SelectDoctor,
                    };
                    // The patient is created first because the worklist's PatientId comes from the
                    // record the service returns.
                    patient = await _patientService.Create(patient);
                    //创建worklist
                    item.Patient = patient;
                    item.PatientId = patient.ID;
                    item.ApplyDeptName = SelectApplyDept; //申请科室
                    item.Indication = SelectIndication; //检查指征
                    item.ApplyDocName = SelectDoctor;
                    item.OutPatientNo = OutPatientCode;
                    item.InPatientNo = InPatientCode;
                    item.BedNo = BedCode;
                    // The entry is stored as already arrived and scheduled, with its arrival,
                    // begin, end and Ts times all set to now. TargetDevice stays null when no
                    // device is selected.
                    item.Active = true;
                    item.TimeBegin = DateTime.Now;   //检查信息输入时间
                    item.TargetDevice = SelectDevice?.SerialNumber;
                    item.ApplyDeptName = SelectApplyDept;
                    item.ApplyDocName = SelectDoctor;
                    item.IsArrived = true;
                    item.Status = WorklistStatus.Schedule;
                    item.TimeArrival = DateTime.Now;
                    item.TimeBegin = DateTime.Now;
                    item.TimeEnd = DateTime.Now;
                    item.Ts = DateTime.Now;

                    item = await _worklistService.Create(item);
                    ShowMessage(Resources.Save_Succeed);
                    // The caller receives the created worklist through Payload, and Close(true)
                    // reports success.
                    this.ViewContainer.Payload = item;
                    this.ViewContainer.Close(true);
                    item = null;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
        }
        /// <summary>
        /// Reads from the clone made in the constructor, not from _configuration.
        /// </summary>
        private T GetValue<T>(string key)
        {
            return _copy.GetValue<T>(key);
        }
        public DateTime? BirthDate
        {
            get
            {
                return _birthDate;
            }
            // Setting a value also rewrites Age as "yyyy/MM/dd". Setting null clears Age.
            set
            {
                try
                {
                    _birthDate = value;
                    this.Age = BirthDate?.ToString("yyyy/MM/dd");
                    OnPropertyChanged("Age");
                    OnPropertyChanged("BirthDate");
                }
                catch(Exception e)
                {
                    this.ShowErrorMessage(e);
                }
            }
        }
        public string Age
        {
            get
            {
                return _age;
            }
            set
            {
                try
                {
                    _age = value;
                    OnPropertyChanged("Age");
                }
                catch (Exception e)
                {
                    this.ShowErrorMessage(e);
                }
            }
        }
        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                if (_code != value)
                {
                    _code = value;
                    OnPropertyChanged("Code");
                }
            }
        }
        public string Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                if (_contact != value)
                {
                    _contact = value;
                    OnPropertyChanged("Contact");
                }
            }
        }
        public double Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                // Weight is rounded to one decimal place before the comparison, so 72.46 becomes
                // 72.5 and a later 72.5 raises no change. Height is stored as given.
                var v = Math.Round(value, 1);
                if (_weight != v)
                {
                    _weight = v;
                    OnPropertyChanged("Weight");
                }
            }
        }
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }
        public Gender Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                if (_gender != value)
                {
                    _gender = value;
                    OnPropertyChanged("Gender");
                }
            }
        }
        public string OutPatientCode
        {
            get { return _outPatientCode; }
            set
            {
                _outPatientCode = value;
                OnPropertyChanged("OutPatientCode");
            }
        }
        public string InPatientCode
        {
            get { return _inPatientCode; }
            set
            {
                _inPatientCode = value;
                OnPropertyChanged("InPatientCode");
            }
        }
        public string BedCode
        {
            get { return _bedCode; }
            set
            {
                _bedCode = value;
                OnPropertyChanged("BedCode");
            }
        }
        public string CheckUpPatientNo
        {
            get { return _checkUpPatientNo; }
            set
            {
                _checkUpPatientNo = value;
                OnPropertyChanged("CheckUpPatientNo");
            }
        }
        public ObservableCollection<string> Indication
        {
            get
            {
                return _indication;
            }
            set
            {
                _indication = value;
                OnPropertyChanged("Indication");
            }
        }
        public string SelectIndication
        {
            get
            {
                return _selectIndication;
            }
            set
            {
                _selectIndication = value;
                OnPropertyChanged("SelectIndication");
            }
        }
        public ObservableCollection<string> ApplyDept
        {
            get
            {
                return _applyDept;
            }
            set
            {
                _applyDept = value;
                OnPropertyChanged("ApplyDept");
            }
        }
        public string SelectApplyDept
        {
            get
            {
                return _selectApplyDept;
            }
            set
            {
                _selectApplyDept = value;
                OnPropertyChanged("SelectApplyDept");
            }
        }
        public string SelectDoctor
        {
            get
            {
                return _selectDoctor;
            }
            set
            {
                _selectDoctor = value;
                OnPropertyChanged("SelectDoctor");
            }
        }
        public ObservableCollection<string> Doctors
        {
            get
            {
                return _doctors;
            }
            set
            {
                _doctors = value;
                OnPropertyChanged("Doctors");
            }
        }
        /// <summary>
        /// 映射检查医院时 ，添加worklist 选择设备下拉框数据
        /// </summary>
        public ObservableCollection<Device> TargetDevices
        {
            get { return targetDevices; }
            set { targetDevices = value; RaisePropertyChanged("TargetDevices"); }
        }
        /// <summary>
        /// 映射检查医院时 ，添加worklist 选择设备下拉框数据
        /// </summary>
        public Device SelectDevice
        {
            get
            {
                return selectDevice;
            }
            set
            {
                selectDevice = value;
                OnPropertyChanged("SelectDevice");
            }
        }
        public RelayCommand SavePatientCommand { get; set; }
    }
}
