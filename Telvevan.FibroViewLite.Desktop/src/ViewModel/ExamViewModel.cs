/*
 * Presents one exam record and its patient for display and editing. The constructor works on a
 * clone of the given exam and takes the patient either from the argument or from the exam.
 * Patient-facing properties read from that patient first and fall back to the exam's own copy of
 * the same data; setters write to whichever is present. CAP and stiffness display strings are
 * computed by SetCapStiffnessIndication at construction and in Update, not on each read. Dirty
 * tracking compares current values against a snapshot taken by ResetObservableFields, so that
 * method must run once the exam and patient are in place.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Enums;
using Telvevan.Core.Helpers;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using Telvevan.Scores;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ExamViewModel : ViewModelBase
    {
        bool _isChecked;
        bool _isSelected;
        string _physicianCode;
        Exam _original;
        Exam _exam;

        IChildWindowService _childWindowService;
        Patient _patient;
        Worklist _worklist;
        IPatientService _patientService;
        HistoricalExamChartViewModel _chartViewModel;

        bool _isSaveComment;
        string checkUpPatientNo;

        public string PatientName
        {
            get { return GetPatientName(this.Patient, this.GetExam()); }
        }

        internal Exam GetExam()
        {
            return this._exam;
        }

        /// <summary>
        /// Baseline values keyed by property name, filled by ResetObservableFields and read by
        /// IsObservableFieldChanged. The keys must match the names IsDirty passes in; a key that is
        /// missing here is never reported as changed.
        /// </summary>
        readonly IDictionary<string, object> _observedFields = new Dictionary<string, object>();

        bool _isPatientChanged;

        /// <summary>
        /// When patient is null, the original exam's Patient is used instead; it may itself be
        /// null, and then most patient-facing getters fall back to the exam's fields.
        /// </summary>
        public ExamViewModel(IServiceContainer scope, Exam exam, Patient patient = null) : base(scope)
        {
            this._original = exam;
            // Edits made through this view model go to the object returned by Clone, not to the
            // exam instance the caller passed in.
            this._exam = (Exam)_original.Clone();
            this._childWindowService = scope.Resolve<IChildWindowService>();
            this._patientService = scope.Resolve<IPatientService>();
            this._patient = patient ?? exam.Patient;
            this._worklist = this._exam.Worklist;
            // The CAP and stiffness strings must be set before the first binding reads them,
            // because their properties do not compute anything on read.
            this.SetCapStiffnessIndication(_exam);
            // Runs last so the baseline captures the cloned exam and the chosen patient; IsDirty
            // is false right after construction.
            ResetObservableFields();
        }

        public string USImages
        {
            get { return this._exam.USImages; }
            // Change notifications for USImages and IsDirty are raised even when the value is
            // unchanged.
            set
            {
                if (value != this._exam.USImages)
                {
                    this._exam.USImages = value;
                }
                OnPropertyChanged("USImages");
                OnPropertyChanged("IsDirty");
            }
        }

        public bool IsSaveComment
        {
            get
            {
                return _isSaveComment;
            }
            // The assigned value is replaced at once, so the result depends only on Comments: for
            // example, setting false while Comments is "abc" still leaves true.
            set
            {
                _isSaveComment = value;
                if (string.IsNullOrEmpty(this.Comments))
                {
                    _isSaveComment = false;
                }
                else
                {
                    _isSaveComment = true;
                }
                this.OnPropertyChanged("IsSaveComment");
            }
        }

        public bool? IsDeleted
        {
            get
            {
                // Returns false when the exam has no value, so this property never yields null
                // despite its nullable type.
                return this._exam.IsDeleted ?? false;
            }
        }

        public string CheckUpPatientNo
        {
            get
            {
                return this._exam.Worklist?.CheckupPatientNo;
            }
            set
            {
                // Without a worklist, the value is dropped and only the CheckUpPatientNo
                // notification is raised.
                if (this._exam.Worklist != null)
                {
                    this._exam.Worklist.CheckupPatientNo = value;
                    OnPropertyChanged("IsDirty");
                }
                OnPropertyChanged("CheckUpPatientNo");
            }
        }

        public string Institution
        {
            get { return this._exam.InstitutionName; }
            // Institution is not part of the dirty snapshot, and this setter does not raise
            // IsDirty.
            set
            {
                this._exam.InstitutionName = value;
                OnPropertyChanged("Institution");
            }
        }

        public string Physician
        {
            get { return this._exam.ReferringPhysician; }
            // Writes the same exam field as ReferringPhysician, which is tracked; IsDirty reflects
            // this change the next time it is read, but no IsDirty notification is raised from
            // here.
            set
            {
                this._exam.ReferringPhysician = value;
                OnPropertyChanged("Physician");
            }
        }

        /// <summary>
        /// Kept only in this view model; it is not written to the exam or the patient.
        /// </summary>
        public string PhysicianCode
        {
            get { return _physicianCode; }
            set
            {
                this._physicianCode = value;
                OnPropertyChanged("PhysicianCode");
            }
        }

        public string Name
        {
            // Each part falls back to the exam on its own, and the result is always "last first"
            // joined by a space, unlike PatientName, which applies the configured name style.
            get { return (this.Patient?.LastName ?? this._exam.LastName) + " " + (this.Patient?.FirstName ?? this._exam.FirstName); }
        }

        public string UID
        {
            get { return this._exam.ExamUID; }
        }

        public string PatientFirstname
        {
            get { return this.Patient?.FirstName ?? this._exam.FirstName; }
        }

        public string PatientLasName
        {
            get { return this.Patient?.LastName ?? this._exam.LastName; }
        }

        public string PatientCode
        {
            get { return this.Patient?.Code ?? this._exam.Code; }
        }

        public DateTime? ExamTime
        {
            // Converts the exam's offset-based time to the local clock of this machine.
            get { return this._exam.Date?.LocalDateTime; }
        }

        public string ExamTimeLocal
        {
            // Formatted with the current culture's default date and time pattern.
            get { return this._exam.Date?.LocalDateTime.ToString(); }
        }

        /// <summary>
        /// The CAP and stiffness strings below are only written by SetCapStiffnessIndication and
        /// raise no notifications themselves; callers raise them as needed, as Update does for CAP
        /// and Stiffness.
        /// </summary>
        public string CAP { get; private set; }
        public string CAPc { get; private set; }
        public string CAPIQR { get; private set; }
        public string CAPLEVEL { get; private set; }
        public string CAPSD { get; private set; }

        public string Stiffness { get; private set; }
        public string StiffnessIQR { get; private set; }
        public string StiffnessIQRToMedian { get; private set; }

        /// <summary>
        /// Replaces the working exam with the given instance directly, without cloning it, and does
        /// not reset the dirty snapshot, so IsDirty then compares the new exam against the baseline
        /// taken earlier.
        /// </summary>
        public void Update(Exam exam, Patient p)
        {
            this._exam = exam;
            this._worklist = this._exam.Worklist;
            this.SetCapStiffnessIndication(_exam);

            base.RaisePropertyChanged("Stiffness");
            base.RaisePropertyChanged("CAP");
            base.RaisePropertyChanged("ExamTime");
            base.RaisePropertyChanged("ShowFASTScore");
            base.RaisePropertyChanged("FASTScore");
            UpdatePatient(p);
        }

        /// <summary>
        /// Each CAP branch fills only its own strings, so values set by an earlier call for the
        /// other algorithm stay in place. For example, CAPIQR is not touched on the enhanced path,
        /// and CAPc, CAPSD and CAPLEVEL are not touched on the standard path.
        /// </summary>
        void SetCapStiffnessIndication(Exam exam)
        {
            // A missing or zero stiffness median counts as no stiffness result.
            bool isStiffnessIndication = (exam.StiffnessMedian ?? 0.0) > 0.0;
            // CAP
            if (exam.IsEnhancedAlgorithm ?? false)
            {
                // CAP and CAPc both come from the enhanced mean.
                CAP = exam.EnhancedCapMean?.ToString();
                CAPc = exam.EnhancedCapMean?.ToString();
                CAPSD = exam.EnhancedCapSD?.ToString();
                CAPLEVEL = exam.EnhancedCapProgress?.ToString();
            }
            else
            {
                CAP = exam.CAPMedian?.ToString();
                CAPIQR = exam.CAPIQR?.ToString();
            }

            // A CAP whose text is exactly "0" counts as absent, the same as a missing value. For
            // example, a median of 0 gives "0", so CAP, CAPIQR and CAPSD all become "-".
            bool isCapIndication = !string.IsNullOrEmpty(this.CAP) && this.CAP != "0";

            // F1 shows one decimal place, so a median of 12 is shown as "12.0".
            Stiffness = (exam.StiffnessMedian?.ToString("F1"));
            StiffnessIQR = (exam.StiffnessIQR?.ToString("F1"));
            StiffnessIQRToMedian = "0%";
            // The ratio needs both values above zero, which also avoids dividing by zero. For
            // example, IQR 1.27 with median 6.0 gives 0.2117, which rounds to 0.21 and is shown as
            // a whole percentage of 21.
            if ((exam.StiffnessMedian ?? 0.0) > 0.0 && (exam.StiffnessIQR ?? 0.0) > 0.0)
            {
                StiffnessIQRToMedian = (Math.Round((double)exam.StiffnessIQR / (double)exam.StiffnessMedian, 2)).ToString("P0");
            }

            // Only CAP, CAPIQR and CAPSD get the placeholder; CAPc and CAPLEVEL keep what the
            // branch above set.
            if (!isCapIndication)
            {
                CAP = "-";
                CAPIQR = "-";
                CAPSD = "-";
            }
            // Replaces the formatted values, including the "0%" default ratio, whenever the median
            // is missing or zero.
            if (!isStiffnessIndication)
            {
                Stiffness = "-";
                StiffnessIQR = "-";
                StiffnessIQRToMedian = "-";
            }
        }        

        /// <summary>
        /// Each name part is taken from the first source that has it: the worklist's patient, then
        /// the given patient, then the exam. The name style is read from configuration on every
        /// call, which is what UpdateNameStyle relies on.
        /// </summary>
        public string GetPatientName(Patient patient, Exam exam)
        {
            var nameStyle = this._configuration.GetEnumValue<PersonNameStyle>("PersonNameStyle");
            var firstName = this._worklist?.Patient?.FirstName ?? patient?.FirstName ?? exam?.FirstName;
            var lastName = this._worklist?.Patient?.LastName ?? patient?.LastName ?? exam?.LastName;
            return PersonNameFormatter.Format(firstName, lastName, nameStyle);
        }

        public string ValidMeasurements
        {
            // string.Format turns a null count into an empty string rather than throwing.
            get { return string.Format("{0}", this._exam.NumberOfMeasureValid); }
        }

        public string TotalMeasurements
        {
            get { return string.Format("{0}", this._exam.NumberOfMeasureTotal); }
        }

        public string ExamType
        {
            get { return string.Format("{0}", this._exam.ExamType); }
        }

        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                if (this._isChecked != value)
                {
                    this._isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // Any change in selection, including deselection, sets IsChecked to true; nothing
                // here clears it.
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    OnPropertyChanged("IsSelected");
                    this.IsChecked = true;
                }
            }
        }

        public string CAPTitle
        {
            get
            {
                if (this._exam.IsEnhancedAlgorithm ?? false)
                {
                    return Resources.ExamInfoPane_Label_CAPMean;
                }
                else
                {
                    return Resources.ExamInfoPane_Label_CAP;
                }
            }
        }

        public string CAPSubTitle
        {
            get
            {
                if (this._exam.IsEnhancedAlgorithm ?? false)
                {
                    return Resources.ExamInfoPane_Label_SD;
                }
                else
                {
                    return Resources.ExamInfoPane_Label_IQR;
                }
            }
        }

        public DateTime? DateOfBirth
        {
            // Prefers the patient's date of birth and converts either source to local time.
            get { return Patient?.DateOfBirth?.LocalDateTime ?? this._exam.DateOfBirth?.ToLocalTime(); }
            set
            {
                // Without a patient, the assignment is ignored and no notification is raised.
                if (this.Patient != null)
                {
                    Patient.DateOfBirth = value;
                    IsPatientChanged = true;
                    RaisePropertyChanged("DateOfBirth");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        public string DisplayAge
        {
            get { return this.GetAge(); }
        }

        /// <summary>
        /// Returns the age in whole years. If this year's birthday has not been reached yet, one is
        /// subtracted: with a birth date in month 6 on day 15 and today in month 6 on day 14, the
        /// result is the year difference minus 1. Today is taken from the UTC date.
        /// </summary>
        public string GetAge()
        {
            if (!this.DateOfBirth.HasValue)
            {
                return null;
            }

            var birthDate = DateOfBirth.Value.Date;
            var now = DateTime.UtcNow.Date;

            var age = now.Year - birthDate.Year;
            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day))
            {
                age -= 1;
            }
            return age.ToString();
        }

        public Gender Gender
        {
            // Falls back to the enum's zero value when neither the patient nor the exam has a
            // gender.
            get { return Patient?.Gender ?? this._exam.Gender ?? (Gender)0; }
            set
            {
                // The setter writes only to a patient. It does not mark the patient as changed and
                // raises no notification.
                if (this.Patient != null)
                {
                    Patient.Gender = value;
                }
            }
        }

        public double? Height
        {
            get { return Patient?.Height ?? this._exam.Height; }
            set
            {
                // Compares against the current getter value, so it sees whichever of the patient
                // or exam value is shown.
                if (Height != value)
                {
                    this.SetHeight(value);
                    IsPatientChanged = true;
                    RaisePropertyChanged("Height");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        void SetHeight(double? val)
        {
            if (this.Patient == null)
            {
                // The exam stores height as an integer, so the cast truncates: 172.6 is stored as
                // 172.
                this._exam.Height = (int?)val;
            }
            else
            {
                this.Patient.Height = val;
            }
        }

        void SetWeight(double? val)
        {
            if (this.Patient == null)
            {
                // As with height, the exam keeps an integer weight, and the cast drops the
                // fraction.
                this._exam.Weight = (int?)val;
            }
            else
            {
                this.Patient.Weight = val;
            }
        }

        public double? Weight
        {
            // Values above 1000 are normalized before they are returned. The setter compares
            // against this normalized value, so setting 72.5 when 72500 is stored counts as no
            // change.
            get { return NormalizeWeight(Patient?.Weight ?? this._exam.Weight); }
            set
            {
                if (Weight != value)
                {
                    this.SetWeight(value);
                    IsPatientChanged = true;
                    RaisePropertyChanged("Weight");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        private double? NormalizeWeight(double? weight)
        {
            // if value > 1000, meaning it is not save with kg, convert to Kg
            if (weight > 1000)
            {
                // Divides by 1000 and rounds to one decimal: 72540 becomes 72.54, then 72.5.
                return Math.Round((double)(weight / 1000), 1);
            }

            return weight;
        }

        public string ContactNumberMask
        {
            get
            {
                return HidePartial(ContactNumber);
            }
        }

        public string ContactNumber
        {
            get { return Patient?.Contact ?? this._exam.ContactNumber; }
            set
            {
                if (Patient != null)
                {
                    Patient.Contact = value;
                }
            }
        }

        /// <summary>
        /// Keeps the last four characters and pads the front with '*' to the original length, so
        /// "123456789" becomes "*****6789". Inputs of four characters or fewer come back unchanged,
        /// and null or empty input gives null.
        /// </summary>
        private static string HidePartial(string contactNumber)
        {
            if (string.IsNullOrEmpty(contactNumber))
            {
                return null;
            }
            var len = contactNumber.Length;
            return contactNumber.Substring(Math.Max(0, len - 4)).PadLeft(len, '*');
        }

        /// <summary>
        /// Reset all the observable field value.
        /// </summary>
        public void ResetObservableFields()
        {
            // Clear is required before refilling, because Dictionary.Add throws on a key that
            // already exists. The values are read through the public getters, so Weight is stored
            // in its normalized form.
            _observedFields.Clear();
            _observedFields.Add("Comments", Comments);
            _observedFields.Add("OutPatientCode", OutPatientCode);
            _observedFields.Add("InPatientCode", InPatientCode);
            _observedFields.Add("BedCode", BedCode);
            _observedFields.Add("ApplyDept", ApplyDept);
            _observedFields.Add("ExamDept", ExamDept);
            _observedFields.Add("Indication", Indication);
            _observedFields.Add("Operator", Operator);
            _observedFields.Add("CheckUpPatientNo", CheckUpPatientNo);
            _observedFields.Add("ReferringPhysician", ReferringPhysician);
            _observedFields.Add("USImages", USImages);
            _observedFields.Add("AST", AST);
            _observedFields.Add("ASTDate", ASTDate);
            _observedFields.Add("Code", Code);
            _observedFields.Add("DateOfBirth", DateOfBirth);
            _observedFields.Add("Height", Height);
            _observedFields.Add("Weight", Weight);
            // Reset the patient information changed tag
            IsPatientChanged = false;
        }

        /// <summary>
        /// Whether the observable field has changed
        /// </summary>
        /// <returns></returns>
        bool IsObservableFieldChanged(string key, object value)
        {
            // Null and empty string are treated as equal, so clearing a field that was null is not
            // a change. Values are compared with Object.Equals, so boxed numbers and dates compare
            // by value.
            if (_observedFields.ContainsKey(key))
            {
                return !Object.Equals(_observedFields[key] ?? string.Empty, value ?? string.Empty);
            }
            return false;
        }

        public bool IsDirty
        {
            get
            {
                // Evaluated on every read and stops at the first changed field. Any field added to
                // the snapshot must also be added here to affect the result.
                return IsObservableFieldChanged("Comments", Comments)
                    || IsObservableFieldChanged("OutPatientCode", OutPatientCode)
                    || IsObservableFieldChanged("InPatientCode", InPatientCode)
                    || IsObservableFieldChanged("BedCode", BedCode)
                    || IsObservableFieldChanged("ApplyDept", ApplyDept)
                    || IsObservableFieldChanged("ExamDept", ExamDept)
                    || IsObservableFieldChanged("Indication", Indication)
                    || IsObservableFieldChanged("ReferringPhysician", ReferringPhysician)
                    || IsObservableFieldChanged("Operator", Operator)
                    || IsObservableFieldChanged("CheckUpPatientNo", CheckUpPatientNo)
                    || IsObservableFieldChanged("USImages", USImages)
                    || IsObservableFieldChanged("AST", AST)
                    || IsObservableFieldChanged("ASTDate", ASTDate)
                    || IsObservableFieldChanged("Code", Code)
                    || IsObservableFieldChanged("DateOfBirth", DateOfBirth)
                    || IsObservableFieldChanged("Height", Height)
                    || IsObservableFieldChanged("Weight", Weight);
            }
        }

        public string Comments
        {
            get { return this._exam.Comments; }
            set
            {
                this._exam.Comments = value;
                OnPropertyChanged("Comments");
                OnPropertyChanged("IsDirty");
            }
        }

        public string OutPatientCode
        {
            get { return this._exam.OutPatientCode; }
            set
            {
                this._exam.OutPatientCode = value;
                this.OnPropertyChanged("OutPatientCode");
                OnPropertyChanged("IsDirty");
            }
        }

        public string Code
        {
            // Reads the patient's code first; the setter below writes both the patient and the
            // exam so either source shows the new value.
            get { return this._patient?.Code ?? this._exam.Code; }
            set
            {
                if (this._patient != null)
                {
                    this._patient.Code = value;
                    this.IsPatientChanged = true;
                }
                this._exam.Code = value;
                this.OnPropertyChanged("Code");
                OnPropertyChanged("IsDirty");
            }
        }

        public string InPatientCode
        {
            get { return this._exam.InPatientCode; }
            set
            {
                this._exam.InPatientCode = value;
                this.OnPropertyChanged("InPatientCode");
                OnPropertyChanged("IsDirty");
            }
        }

        public string BedCode
        {
            get { return this._exam.BedCode; }
            set
            {
                this._exam.BedCode = value;
                this.OnPropertyChanged("BedCode");
                OnPropertyChanged("IsDirty");
            }
        }

        public string ApplyDept
        {
            get { return this._exam.ApplyDept; }
            set
            {
                this._exam.ApplyDept = value;
                this.OnPropertyChanged("ApplyDept");
                OnPropertyChanged("IsDirty");
            }
        }

        public string ExamDept
        {
            get { return this._exam.ExamDept; }
            set
            {
                this._exam.ExamDept = value;
                this.OnPropertyChanged("ExamDept");
                OnPropertyChanged("IsDirty");
            }
        }

        public string ReferringPhysician
        {
            get { return this._exam.ReferringPhysician; }
            set
            {
                this._exam.ReferringPhysician = value;
                this.OnPropertyChanged("ReferringPhysician");
                OnPropertyChanged("IsDirty");
            }
        }

        public string Operator
        {
            get { return this._exam.Operator; }
            set
            {
                this._exam.Operator = value;
                this.OnPropertyChanged("Operator");
                OnPropertyChanged("IsDirty");
            }
        }

        public string Indication
        {
            get { return this._exam.Indication; }
            set
            {
                this._exam.Indication = value;
                this.OnPropertyChanged("Indication");
                OnPropertyChanged("IsDirty");
            }
        }

        public string Source
        {
            // The null-conditional means a null exam gives null here, while other getters would
            // throw in that case.
            get { return this._exam?.Source; }
        }

        /// <summary>
        /// A plain value held only by this view model, with no change notification.
        /// </summary>
        public string ReferenceCode { get; set; }

        public string WorklistUid { get { return this._exam.WorklistUid; } }

        public bool IsAssigned
        {
            // Derived from whether the exam has a patient id; the setter ignores its value and
            // only raises the notification.
            get { return !string.IsNullOrEmpty(this._exam.PatientId); }
            set
            {
                OnPropertyChanged("IsAssigned");
            }
        }

        public bool IsWorklistLinked
        {
            // Derived from whether the exam has a worklist id; like IsAssigned, the setter only
            // raises the notification.
            get { return !string.IsNullOrEmpty(this._exam.WorklistUid); }
            set
            {
                OnPropertyChanged("IsWorklistLinked");
            }
        }

        /// <summary>
        /// Set to true by the Code (when a patient is present), DateOfBirth, Height and Weight
        /// setters, and cleared by ResetObservableFields. The Gender and ContactNumber setters do
        /// not set it.
        /// </summary>
        public bool IsPatientChanged
        {
            get
            {
                return this._isPatientChanged;
            }
            set
            {
                this._isPatientChanged = value;
                this.OnPropertyChanged("IsPatientChanged");
            }
        }

        public string PatientId
        {
            get
            {
                return this._exam.PatientId;
            }
        }

        public Patient Patient
        {
            get
            {
                return this._patient;
            }
        }

        public string InstitutionInfoFull
        {
            get
            {
                // Adds the physician in parentheses only when one is set; a null institution is
                // concatenated as an empty string.
                var doctor = string.IsNullOrEmpty(this.Physician) ? string.Empty : " (" + this.Physician + ")";
                return this.Institution + doctor;
            }
        }

        public string DateOfBirthString
        {
            get
            {
                if (!DateOfBirth.HasValue)
                {
                    return "";
                }

                // "D" is the current culture's long date pattern.
                return DateOfBirth.Value.ToString("D");
            }
        }

        public string PatientBasicInfo
        {
            get
            {
                // The gender is always included; the date of birth is added only when
                // DateOfBirthString is not empty.
                var name = PatientName;
                if (!string.IsNullOrEmpty(DateOfBirthString))
                {
                    return name + " (" + this.GetDisplayGender() + ", " + DateOfBirthString + ")";
                }

                return name + " (" + this.GetDisplayGender() + ")";
            }
        }

        public string DisplayGender
        {
            get
            {
                return this.GetDisplayGender();
            }
        }

        private string GetDisplayGender()
        {
            return this.Gender.GetDescription();
        }

        public void UpdatePatient(Patient payload)
        {
            // A null payload also clears the exam's patient id, which makes IsAssigned false.
            this._exam.PatientId = payload?.ID.ToString();
            // The dirty snapshot is not reset here, so properties read through the patient (Code,
            // DateOfBirth, Height, Weight) are compared against values captured from the previous
            // patient. IsDirty is not raised by this method.
            this._patient = payload;

            // update properties
            OnPropertyChanged("Patient");
            OnPropertyChanged("PatientBasicInfo");
            OnPropertyChanged("PatientId");
            OnPropertyChanged("IsAssigned");
            OnPropertyChanged("IsWorklistLinked");
            OnPropertyChanged("ContactNumber");
            OnPropertyChanged("ContactNumberMask");
            OnPropertyChanged("DateOfBirth");
            OnPropertyChanged("PatientCode");
            OnPropertyChanged("PatientFirstname");
            OnPropertyChanged("PatientLasName");
            OnPropertyChanged("PatientName");
            OnPropertyChanged("Name");
            OnPropertyChanged("Gender");
            OnPropertyChanged("DisplayGender");
            OnPropertyChanged("DateOfBirthString");
            OnPropertyChanged("CheckUpPatientNo");
        }

        public void UpdateNameStyle()
        {
            // Raising the notification makes bindings re-read PatientName, which picks up the
            // current name style.
            OnPropertyChanged("PatientName");
        }

        public HistoricalExamChartViewModel ChartViewModel
        {
            get { return this._chartViewModel; }
            set
            {
                this._chartViewModel = value;
                this.OnPropertyChanged("ChartViewModel");
            }
        }

        ReportStatus? _reportStatus;

        public ReportStatus? ReportStatus
        {
            get
            {
                // Each read reloads the value from the exam into the field and reports a missing
                // status as Exported.
                this._reportStatus = this._exam.ReportStatus;
                if (this._reportStatus == null)
                {
                    return Telvevan.Core.Data.ReportStatus.Exported;
                }

                return this._reportStatus; 
            }
            set
            {
                this._reportStatus = value;
                OnPropertyChanged("ReportStatus");
            }
        }

        #region ASTAndFast

        public int? AST
        {
            get
            {
                return _exam.Ast;
            }

            set
            {
                if (_exam.Ast != value)
                {
                    _exam.Ast = value;
                    OnPropertyChanged("AST");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        public DateTimeOffset? ASTDate
        {
            get
            {
                return _exam.AstDate;
            }

            set
            {
                if (_exam.AstDate != value)
                {
                    _exam.AstDate = value;
                    OnPropertyChanged("ASTDate");
                    OnPropertyChanged("IsDirty");
                }
            }
        }

        public double? FASTScore
        {
            get
            {
                // Yields null whenever scores are hidden, even if the exam carries a FAST value.
                return ShowFASTScore ? _exam.Fast : null;
            }
            set
            {
                if (_exam.Fast != value)
                {
                    _exam.Fast = value;
                    this.RaisePropertyChanged("FASTScore");
                }
            }
        }

        public bool ShowFASTScore
        {
            get
            {
                // Scores appear only for non-spleen exams and only when both configuration flags
                // are true.
                return this._exam.ExamType != Telvevan.Core.Data.ExamType.Spleen && this._configuration.GetValue<bool>("CanEnableScores")
                    && this._configuration.GetValue<bool>("EnableScores");
            }
        }

        public bool IsSpleenExam
        {
            get
            {
                return this._exam.ExamType == Telvevan.Core.Data.ExamType.Spleen;
            }
        }

        public bool IsCAPVisible
        {
            get
            {
                // CAP is shown for every exam type except spleen.
                return !this.IsSpleenExam;
            }
        }

        #endregion ASTAndFast
    }
}
