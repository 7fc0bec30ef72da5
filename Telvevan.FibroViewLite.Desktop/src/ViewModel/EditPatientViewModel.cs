/*
 * Runs a patient edit dialog. OnViewLoaded clones the Patient passed as the view container's
 * payload and copies its fields into bindable properties. The properties hold the user's edits,
 * with BirthDate and Age linked so that a new birth date rewrites the Age text. SavePatientAsync
 * checks the names, turns the Age text into a birth date, writes every field to the clone and
 * sends it to the patient service, then copies the saved fields onto the payload object before
 * closing. If the payload is not a Patient, the fields keep their defaults and saving closes
 * without calling the service.
 */
using DotLiquid.Util;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Globalization;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    /// <summary>
    /// Edits a clone of the payload patient and writes the fields back only on save, so cancelling
    /// leaves the caller's patient untouched.
    /// </summary>
    public class EditPatientViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor and used only for the Update call in SavePatientAsync.
        /// </summary>
        private IPatientService _patientService;
        /// <summary>
        /// Set only in OnViewLoaded; stays null when the payload is not a Patient, and then saving
        /// skips both the update and the copy back.
        /// </summary>
        private Patient _payloadPatient;

        /// <summary>
        /// Null when the patient has no date of birth; the save path can fill it from the Age text.
        /// </summary>
        private DateTime? _birthDate;
        private string _firstName;
        private string _lastName;
        private string _code;
        private string _contact;
        /// <summary>
        /// Weight and Height stay 0 when the patient's nullable values are empty, and that 0 is
        /// what a save writes back.
        /// </summary>
        private double _weight;
        private double _height;
        private Gender _gender;
        /// <summary>
        /// Free text, either a date or a whole number of years, read only when saving.
        /// </summary>
        private string _age;
        private string _hisno;
        private string _areaNo;
        private string _ESPass;
        private string _checkNo;
        private string _longField;
        private string _dsPatientUid;

        public EditPatientViewModel(IServiceContainer scope) : base(scope)
        {
            // Expects IPatientService to be registered in the scope this dialog is built with.
            this._patientService = scope.Resolve<IPatientService>();
            SavePatientCommand = new RelayCommand(SavePatientAsync, false);
        }

        /// <summary>
        /// The base call runs first, then the payload fields are copied in. A null nullable field
        /// is skipped, so the matching property keeps its default.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            if (this.ViewContainer.Payload is Patient a)
            {
                // The clone keeps the dialog's changes out of the caller's patient until Update
                // succeeds.
                this._payloadPatient = (Patient)a.Clone();
                this.FirstName = this._payloadPatient.FirstName;
                this.LastName = this._payloadPatient.LastName;
                this.Code = this._payloadPatient.Code;
                Contact = _payloadPatient.Contact;
                if (this._payloadPatient.DateOfBirth.HasValue)
                {
                    // Dates of birth are stored with an offset and shown in local time.
                    BirthDate = _payloadPatient.DateOfBirth.Value.LocalDateTime;
                }
                if (this._payloadPatient.Gender.HasValue)
                {
                    Gender = this._payloadPatient.Gender.Value;
                }
                if (this._payloadPatient.Height.HasValue)
                {
                    Height = this._payloadPatient.Height.Value;
                }
                if (this._payloadPatient.Weight.HasValue)
                {
                    this.Weight = this._payloadPatient.Weight.Value;
                }
                // Several properties use different names from the patient: HisNo is
                // HospitalCardNo, AreaNo is AeraCode, CheckNo is CheckupPatientNo and LongField is
                // LongDataField. The save path uses the same pairs in reverse.
                HisNo = this._payloadPatient.HospitalCardNo;
                DsPatientUid = this._payloadPatient.DsPatientUid;
                LongField = this._payloadPatient.LongDataField;
                AreaNo = this._payloadPatient.AeraCode;
                CheckNo = this._payloadPatient.CheckupPatientNo;
                ESPass = this._payloadPatient.ESPass;
            }
            OnPropertyChanged("ChildWindow");
            // Asks the save command to query its can-execute state again now that the fields are
            // filled.
            SavePatientCommand.RaiseCanExecuteChanged();
        }

        public RelayCommand SavePatientCommand { get; private set; }

        public DateTime? BirthDate
        {
            get
            {
                return this._birthDate;
            }
            set
            {
                if (this._birthDate != value)
                {
                    // Assigning the same date again changes nothing, so Age text the user typed
                    // survives a repeated assignment of an equal date.
                    this._birthDate = value;
                    // Age holds the birth date as text in yyyy/MM/dd; setting BirthDate to null
                    // clears Age.
                    this.Age = value?.ToString("yyyy/MM/dd");
                    this.OnPropertyChanged(() => this.Age);
                    this.OnPropertyChanged(() => this.BirthDate);
                }
            }
        }
        public string Age
        {

            get
            {
                return this._age;

            }
            set
            {
                // The setter stores any text without checking it; only the notification sits
                // inside the try, and a failure there is shown as an error message.
                try
                {
                    this._age = value;
                    this.OnPropertyChanged(() => this.Age);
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
                // Strings compare by value, so switching between null and an empty string still
                // counts as a change.
                if (_firstName != value)
                {
                    _firstName = value;

                    OnPropertyChanged(() => FirstName);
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
                    OnPropertyChanged(() => LastName);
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
                    OnPropertyChanged(() => Code);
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
                    OnPropertyChanged(() => Contact);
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
                // Weight is rounded to one decimal before comparing, so 70.04 and 70.0 count as
                // equal and raise no change.
                double val = Math.Round(value, 1);
                if (_weight != val)
                {
                    _weight = val;
                    OnPropertyChanged(() => Weight);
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
                // Unlike Weight, Height is not rounded, so 170.04 is stored and saved as typed.
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(() => Height);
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
                // A patient loaded with no gender keeps default(Gender), and that value is written
                // on save.
                if (_gender != value)
                {
                    _gender = value;
                    OnPropertyChanged(() => Gender);
                }
            }
        }
        public string HisNo
        {
            get
            {
                return _hisno;
            }
            set
            {
                if (_hisno != value)
                {
                    _hisno = value;
                    OnPropertyChanged(() => HisNo);
                }
            }
        }
        public string AreaNo
        {
            get
            {
                return _areaNo;
            }
            set
            {
                if (_areaNo != value)
                {
                    _areaNo = value;
                    OnPropertyChanged(() => AreaNo);
                }
            }
        }
        public string ESPass
        {
            get
            {
                return _ESPass;
            }
            set
            {
                if (_ESPass != value)
                {
                    _ESPass = value;
                    OnPropertyChanged(() => ESPass);
                }
            }
        }
        public string CheckNo
        {
            get
            {
                return _checkNo;
            }
            set
            {
                if (_checkNo != value)
                {
                    _checkNo = value;
                    OnPropertyChanged(() => CheckNo);
                }
            }
        }
        public string LongField
        {
            get
            {
                return _longField;
            }
            set
            {
                if (_longField != value)
                {
                    _longField = value;
                    OnPropertyChanged(() => LongField);
                }
            }
        }

        public string DsPatientUid
        {
            get
            {
                return this._dsPatientUid;
            }
            set
            {
                if (this._dsPatientUid != value)
                {
                    this._dsPatientUid = value;
                    this.OnPropertyChanged(() => this.DsPatientUid);
                }
            }
        }

        /// <summary>
        /// async void means the command starts this method without waiting for it. Errors are
        /// caught here by the try block, including those thrown after the service call resumes.
        /// </summary>
        async
        void
        SavePatientAsync()
        {
            try
            {
                // At least one of first or last name is required; all other fields may be empty.
                if (string.IsNullOrWhiteSpace(this.FirstName)
                    && string.IsNullOrWhiteSpace(this.LastName))
                {
                    this.ShowNotification(NotificationType.Warning, Resources.Label_PatientInfoIncomplete);
                }
                else
                {
                    System.DateTime birthDate;
                    // An empty Age skips all birth-date derivation, so an existing BirthDate is
                    // kept even when the user cleared the Age text.
                    if (!string.IsNullOrEmpty(this.Age))
                    {
                        // Age text that parses as a date is taken as the birth date, and BirthDate
                        // is replaced only when the year differs, which keeps month and day if
                        // only the format changed.
                        if (DateTime.TryParse(this.Age, out birthDate))
                        {
                            // TryParse reads the text with the current culture, so the date
                            // formats it accepts depend on the machine's settings.
                            if (BirthDate?.Year != birthDate.Year)
                            {
                                BirthDate = birthDate;
                            }
                        }
                        else
                        {
                            // Otherwise the text is taken as age in years; for age 40 in 2024 the
                            // birth date becomes 1984-01-02, set only when the year differs. Text
                            // that is neither a date nor a number is refused with a warning, and the
                            // dialog stays open with the edits.
                            int years;
                            // An empty string never reaches this point, because it was screened
                            // out above; "abc" stops here with the warning.
                            if (!int.TryParse(_age, out years))
                            {
                                this.ShowNotification(NotificationType.Warning, Resources.Label_PatientInfoIncomplete);
                                return;
                            }
                            // A large number pushes the year below 1. For example, 3000 in 2024
                            // gives year -976, the text "-976-01-02" then fails to parse below,
                            // and the exception ends in the catch block, which closes the dialog
                            // with false.
                            int birthYear = DateTime.Now.Year - years;
                            string birthDateText = birthYear + "-01-02";
                            // Both this parse and ParseExact below read the same text. With
                            // BirthDate 1984-07-15 and Age "40" in 2024, the years match and the
                            // July date is kept.
                            if (_birthDate?.Year != Convert.ToDateTime(birthDateText).Year)
                            {
                                // The BirthDate setter also rewrites Age, here to "1984/01/02", so
                                // a failed update below leaves that text showing in place of the
                                // typed number.
                                BirthDate = DateTime.ParseExact(birthDateText, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                                OnPropertyChanged(() => this.BirthDate);
                            } 
                        }


                    }
                    // Only a patient with a stored ID above zero is updated; otherwise the dialog
                    // still reports success and closes without saving.
                    if (this._payloadPatient != null && this._payloadPatient.ID > 0)
                    {
                        // Height and Weight go from double into the patient's nullable properties,
                        // so they are always saved with a value, never null.
                        this._payloadPatient.FirstName = this.FirstName;
                        this._payloadPatient.LastName = this.LastName;
                        this._payloadPatient.Code = this.Code;
                        this._payloadPatient.DateOfBirth = this.BirthDate;
                        this._payloadPatient.Height = this.Height;
                        this._payloadPatient.Weight = this.Weight;
                        this._payloadPatient.Gender = this.Gender;
                        this._payloadPatient.Contact = this.Contact;
                        _payloadPatient.HospitalCardNo = HisNo;
                        _payloadPatient.DsPatientUid = DsPatientUid;
                        _payloadPatient.LongDataField = LongField;
                        _payloadPatient.AeraCode = AreaNo;
                       _payloadPatient.CheckupPatientNo = CheckNo;
                        _payloadPatient.ESPass = ESPass;

                        // A failed update leaves the dialog open so the user can retry, although
                        // the clone already holds the edited values.
                        if (!await this._patientService.Update(this._payloadPatient))
                        {
                            this.ShowNotification(NotificationType.Danger, Resources.Label_PatientUpdateFailed);
                            return;
                        }
                        // The copy back happens only after Update returns true, so a false result
                        // or an exception leaves the caller's patient as it was.
                        if (this.ViewContainer.Payload is Patient original)
                        {
                            // These are the same fields, in the same order, as the write to the
                            // clone above and the load in OnViewLoaded. A new patient field has to
                            // be added in all three places.
                            original.FirstName = _payloadPatient.FirstName;
                            original.LastName = _payloadPatient.LastName;
                            original.Code = _payloadPatient.Code;
                            original.DateOfBirth = _payloadPatient.DateOfBirth;
                            original.Height = _payloadPatient.Height;
                            original.Weight = _payloadPatient.Weight;
                            original.Gender = _payloadPatient.Gender;
                            original.Contact = _payloadPatient.Contact;
                            original.HospitalCardNo = _payloadPatient.HospitalCardNo;
                            original.DsPatientUid = _payloadPatient.DsPatientUid;
                            original.LongDataField = _payloadPatient.LongDataField;
                            original.AeraCode = _payloadPatient.AeraCode;
                            original.CheckupPatientNo = _payloadPatient.CheckupPatientNo;
                            original.ESPass = _payloadPatient.ESPass;
                        }
                    }
                    // This message also appears on the path where no update was made.
                    this.ShowMessage(Resources.Save_Succeed);
                    this.ViewContainer.Close(true);

                }
            }
            catch (Exception ex)
            {
                // An exception shows the error and closes the dialog with a false result.
                _messageService.ShowExceptionMessage(ex);
                // This path also covers exceptions from the service call and from birth-date
                // parsing; the user's edits are then discarded with the dialog.
                this.ViewContainer.Close(false);
            }
             
        }

    }
}
