/*
 * Runs a popup that lists every patient and lets the user choose one, or create one in a child
 * window, before closing with the chosen patient. Loading the view fetches all patients on a
 * background task. A newly created patient is put at the top of the list and selected. Choosing
 * without a selection shows a notification and keeps the popup open.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class PatientPickerViewModel : PopupViewModel
    {
        private IPatientService _patientService;
        private Patient _selectedPatient;
        /// <summary>
        /// Starts as an empty collection so the list binds before loading finishes.
        /// </summary>
        private ObservableCollection<Patient> _patients = new ObservableCollection<Patient>();
        private ChildWindowCommand _createPatientWindowCommand;

        public PatientPickerViewModel(IServiceContainer container) : base(container)
        {
            _patientService = container.Resolve<IPatientService>();
            CreatePatientCommand = new RelayCommand(CreatePatient, false);
            ChoosePatientCommand = new RelayCommand(ChoosePatient, false);
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            Task.Factory.StartNew(LoadAllPatients);
        }

        public RelayCommand CreatePatientCommand { get; private set; }

        public RelayCommand ChoosePatientCommand { get; private set; }

        /// <summary>
        /// Runs on a pool task through async void; fetch errors are shown as a message and busy is
        /// cleared on the UI thread afterwards.
        /// </summary>
        private async void LoadAllPatients()
        {
            try
            {
                IsBusy = true;
                var patients = await _patientService.GetAll();
                // The second sort sets the order: newest Ts first. LINQ sorting is stable, so
                // patients with equal Ts keep ascending Code order from the first sort. For
                // example, P2 and P1 with the same Ts come out P1, P2.
                patients = patients?.OrderBy(p => p.Code)?.OrderByDescending(p => p.Ts);
                // A null service result gives an empty list.
                this.Patients = new ObservableCollection<Patient>(patients ?? Enumerable.Empty<Patient>());
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            finally
            {
                ExecuteOnUIThread(() => IsBusy = false, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        private async Task<IEnumerable<Patient>> LoadPatients(string searchName, string searchCode)
        {
            return null;
        }

        private void ChoosePatient()
        {
            if (SelectedPatient != null)
            {
                // The popup result carries the selected patient to the caller.
                Close(true, SelectedPatient);
            }
            else
            {
                ShowNotification(NotificationType.Information, "请选择一个患者");
            }
        }

        private void CreatePatient()
        {
            // The child window command is resolved once with these options and reused on later
            // calls.
            if (_createPatientWindowCommand == null)
            {
                OpenWindowOptions options = new OpenWindowOptions
                {
                    View = "CreatePatientView",
                    Size = new Size(800,600),
                    Title = Resources.Title_ChildWindow_Create_Paitent,
                    Callback = CreatePatientCallback
                };

                _createPatientWindowCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", options));
            }
            // Each run starts the create view with a new, empty Patient.
            _createPatientWindowCommand.Execute(new Patient());
        }

        private void CreatePatientCallback(ChildWindowResult obj)
        {
            // Only a positive result whose payload is a Patient changes the list.
            if (obj.Result == true)
            {
                if (obj.Payload is Patient patient)
                {
                    // Inserted at index 0, so the new patient shows first whatever the sort order.
                    Patients.Insert(0,patient);
                    SelectedPatient = patient;
                    ShowNotification(NotificationType.Information, Resources.Patient_Message_HadCreatedPatient + ": " + patient.FullName);
                }
            }
        }
        public ObservableCollection<Patient> Patients
        {
            get
            {
                return _patients;
            }
            set
            {
                _patients = value;
                OnPropertyChanged("Patients");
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
                if (_selectedPatient != value)
                {
                    _selectedPatient = value;
                    OnPropertyChanged("SelectedPatient");
                }
            }
        }
    }
}
