/*
 * Backs a dialog that either creates a patient or edits one handed in as the view container's
 * payload. OnViewLoaded clones a Patient payload into _payloadPatient and copies its fields into
 * the bindable properties. The save command first checks the names, then asks IPatientService for
 * an exact duplicate and lets the user pick the existing patient, cancel, or go on saving. It then
 * either updates the clone when it has a positive ID or creates a new patient. On success the
 * resulting patient becomes the container payload and the container closes with true; any
 * exception is shown and the container closes with false.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Linq;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class CreatePatientViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the constructor and used for the duplicate query, Update and Create.
        /// </summary>
        private IPatientService _patientService;

        public CreatePatientViewModel(IServiceContainer scope) : base(scope)
        {
            _patientService = scope.Resolve<IPatientService>();
            SavePatientCommand = new RelayCommand(SavePatientAsync, false);
        }

        /// <summary>
        /// Non-null only when a Patient payload was given; its ID keeps it out of the duplicate
        /// check, and an ID above 0 selects the update path.
        /// </summary>
        Patient _payloadPatient;
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // When the payload is not a Patient, every field keeps its default and saving goes
            // down the create path.
            if (ViewContainer.Payload is Patient)
            {
                var p = ViewContainer.Payload as Patient;
                if (p != null)
                {
                    // Edits are written to this clone rather than to the payload object itself.
                    _payloadPatient = (Patient)p.Clone();
                    this.FirstName = _payloadPatient.FirstName;
                    this.LastName = _payloadPatient.LastName;
                    this.Code = _payloadPatient.Code;
                    this.Contact = _payloadPatient.Contact;
                    // Each nullable value is copied only when present; otherwise the property
                    // keeps its default (null birth date, 0 height or weight, default Gender).
                    if (_payloadPatient.DateOfBirth.HasValue)
                    {
                        // Converted to local time for display; on save the DateTime? is assigned
                        // back to DateOfBirth.
                        this.BirthDate = _payloadPatient.DateOfBirth.Value.LocalDateTime;
                    }
                    if (_payloadPatient.Gender.HasValue)
                    {
                        this.Gender = _payloadPatient.Gender.Value;
                    }
                    if (_payloadPatient.Height.HasValue)
                    {
                        this.Height = _payloadPatient.Height.Value;
                    }
                    if (_payloadPatient.Weight.HasValue)
                    {
                        this.Weight = _payloadPatient.Weight.Value;
                    }
                }
            }

            OnPropertyChanged("ChildWindow");
            // Re-evaluates the save command once the fields have been filled from the payload.
            SavePatientCommand.RaiseCanExecuteChanged();
        }

        public RelayCommand SavePatientCommand { get; }

        DateTime? _birthDate;
        public DateTime? BirthDate
        {
            get { return _birthDate; }
            set
            {
                if (_birthDate != value)
                {
                    _birthDate = value;
                    OnPropertyChanged("BirthDate");
                }
            }
        }

        string _firstName;
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged("FirstName");
                }
            }
        }

        string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged("LastName");
                }
            }
        }

        string _code;
        public string Code
        {
            get { return _code; }
            set
            {
                if (_code != value)
                {
                    _code = value;
                    OnPropertyChanged("Code");
                }
            }
        }

        string _contact;
        public string Contact
        {
            get { return _contact; }
            set
            {
                if (_contact != value)
                {
                    _contact = value;
                    OnPropertyChanged("Contact");
                }
            }
        }

        double _weight;
        public double Weight
        {
            get { return _weight; }
            set
            {
                // Rounds to one decimal before comparing, with .NET's default round-half-to-even;
                // 70.26 is stored as 70.3, and setting 70.25 stores 70.2.
                var r = Math.Round(value, 1);
                if (_weight != r)
                {
                    _weight = r;
                    OnPropertyChanged("Weight");
                }
            }
        }

        double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                // Unlike Weight, Height is stored exactly as given.
                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged("Height");
                }
            }
        }
        Gender _gender;
        public Gender Gender
        {
            get { return _gender; }
            set
            {
                if (_gender != value)
                {
                    _gender = value;
                    OnPropertyChanged("Gender");
                }
            }
        }

        /// <summary>
        /// The method is async void, so every error is caught here; the early returns leave the
        /// dialog open.
        /// </summary>
        private async void SavePatientAsync()
        {
            try
            {
                // The patient is rejected only when both names are blank; one name is enough to
                // save.
                if (string.IsNullOrWhiteSpace(FirstName) && string.IsNullOrWhiteSpace(LastName))
                {
                    ShowNotification(NotificationType.Information, Resources.Label_PatientInfoIncomplete);
                }
                else
                {
                    // The duplicate check matches first name, last name, gender and code exactly,
                    // so a patient differing only in case or spacing is not found.
                    // The patient being edited is never reported as its own duplicate.
                    var editingId = _payloadPatient != null ? _payloadPatient.ID : 0;
                    var patients = await _patientService.Query(
                        p =>
                            p.FirstName == FirstName
                            && p.Gender == Gender
                            && p.LastName == LastName
                            && p.Code == Code
                            && p.ID != editingId, false);
                    // Only the first match is offered to the user.
                    var patient = patients.FirstOrDefault();

                    if (patient != null)
                    {
                        // Yes returns the existing patient and closes, Cancel keeps the dialog
                        // open, and No falls through and saves anyway, which can store a second
                        // patient with the same values.
                        var r = CustomMessageBox.Show(string.Format(Resources.Message_Existed_Patient, patient?.FullName + " " + patient.Code), string.Empty, MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
                        if (r == MessageBoxResult.Yes)
                        {
                            ViewContainer.Payload = patient;
                            ViewContainer.Close(true);
                            return;
                        }
                        else if (r == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                    }

                    // Built for the create path; the update path replaces it with the updated
                    // clone.
                    Patient p = new Patient
                    {
                        FirstName = this.FirstName,
                        LastName = this.LastName,
                        Gender = this.Gender,
                        Code = this.Code,
                        Weight = this.Weight,
                        Height = this.Height,
                        Contact = this.Contact,
                        DateOfBirth = this.BirthDate,
                    };

                    // A payload with ID 0 or below is treated as new, so only the fields listed in
                    // this initializer are stored.
                    if (_payloadPatient != null && _payloadPatient.ID > 0)
                    {
                        _payloadPatient.FirstName = this.FirstName;
                        _payloadPatient.LastName = this.LastName;
                        _payloadPatient.Code = this.Code;
                        _payloadPatient.DateOfBirth = this.BirthDate;
                        _payloadPatient.Height = this.Height;
                        _payloadPatient.Weight = this.Weight;
                        _payloadPatient.Gender = this.Gender;
                        _payloadPatient.Contact = this.Contact;

                        // A false result shows an error and keeps the dialog open without changing
                        // the payload.
                        if (await _patientService.Update(_payloadPatient))
                        {
                            p = _payloadPatient;
                        }
                        else
                        {
                            ShowNotification(NotificationType.Error, "Patient update failed.");
                            return;
                        }
                    }
                    else
                    {
                        // The object Create returns, not the local one, becomes the payload.
                        p = await _patientService.Create(p);
                    }

                    ShowMessage(Resources.Save_Succeed);

                    //设置payload
                    ViewContainer.Payload = p;
                    ViewContainer.Close(true);
                }
            }
            catch (Exception exception)
            {
                // Failures from the query, Update or Create all close the dialog with false.
                _messageService.ShowExceptionMessage(exception);
                ViewContainer.Close(false);
            }
        }
    }
}
