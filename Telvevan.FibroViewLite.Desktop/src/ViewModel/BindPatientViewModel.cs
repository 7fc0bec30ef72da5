/*
 * Binds an exam to a patient in a child window. On load it takes the ExamViewModel from the view
 * payload, prefills the search text, and loads all patients on a background task before publishing
 * them on the UI thread. Selecting a patient enables SelectCommand, which assigns the exam to that
 * patient and returns the patient as the payload. CreatePatient opens a create-patient window
 * prefilled from the exam, and a saved patient is selected and bound at once.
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
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
  public class BindPatientViewModel : ViewModelBase
  {
    private IPatientService _patientService;
    private IExamService _examService;
    private ExamViewModel _exam;
    private ObservableCollection<Patient> _patients;
    private Patient _selectedPatient;
    private string _searchText;


    public BindPatientViewModel(IServiceContainer scope)
      : base(scope)
    {
      _patientService = scope.Resolve<IPatientService>();
      _examService = scope.Resolve<IExamService>();

      SelectCommand = new RelayCommand(OnBindExecute, OnBindCanExecute);
      // SelectedPatient is still null at this point, so the command starts out disabled.
      SelectCommand.RaiseCanExecuteChanged();
    }

    public RelayCommand SelectCommand { get; }

    private bool OnBindCanExecute()
    {
      return SelectedPatient != null;
    }

    /// <summary>
    /// With no patient selected the window still closes with true, and the payload is left as the
    /// opener set it.
    /// </summary>
    private async void OnBindExecute()
    {
      try
      {
        if (SelectedPatient != null)
        {
          // The assignment completes before the payload is set and the window closes; if it
          // throws, the error is logged and shown and the window stays open.
          await _examService.AssignToPatient(Exam.UID, SelectedPatient.ID);

          ViewContainer.Payload = SelectedPatient;

        }
        ViewContainer.Close(true);
      }
      catch (Exception ex)
      {
        _log.Error(ex);

        _messageService.ShowExceptionMessage(ex);
      }
    }


    public ExamViewModel Exam
    {
      get { return _exam; }
      set { _exam = value; OnPropertyChanged(nameof(Exam)); }
    }

    protected override void OnViewLoaded()
    {
      base.OnViewLoaded();

      Exam = ViewContainer.Payload as ExamViewModel;

      // Name is preferred, and PatientCode is used only when Name is null, not when it is empty.
      SearchText = Exam?.Name ?? Exam?.PatientCode;

      Task.Factory.StartNew(LoadAllPatients);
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
        OnPropertyChanged(nameof(Patients));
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
        _selectedPatient = value;
        OnPropertyChanged(nameof(SelectedPatient));
        // Re-evaluates SelectCommand so the button follows the current selection.
        SelectCommand.RaiseCanExecuteChanged();
      }
    }
    public string SearchText
    {
      get { return _searchText; }
      set
      {
        if (_searchText != value)
        {
          _searchText = value;
          OnPropertyChanged(nameof(SearchText));
        }
      }
    }

    private async void LoadAllPatients()
    {
      try
      {
        IsBusy = true;
        IEnumerable<Patient> patients = await ((IDataService<Patient>)_patientService).GetAll(force: false);
        // The second sort replaces the first as the primary key, so patients are ordered newest Ts
        // first; because LINQ sorting is stable, ties on Ts keep ascending Code order.
        patients = patients?.OrderBy(p => p.Code)?.OrderByDescending(p => p.Ts);
        // The bound collection is created on the UI thread at idle priority, after the data has
        // been fetched off it.
        ExecuteOnUIThread(() =>
        {
          Patients = new ObservableCollection<Patient>(patients ?? Enumerable.Empty<Patient>());
          IsBusy = false;
        }, DispatcherPriority.ApplicationIdle);
      }
      catch(Exception ex)
      {
        ShowErrorMessage(ex);
      }
      finally
      {
        // Clears IsBusy again here, so it is reset even when loading throws before reaching the UI
        // callback.
        ExecuteOnUIThread(() => { IsBusy = false; }, DispatcherPriority.ApplicationIdle);
      }

    }

    internal void CreatePatient()
    {
      OpenCreatePatientAsync(r => 
      {
        if (r.Result == true)
        {
          var p = r.Payload as Patient;
          // An ID of 0 is treated as not saved, so nothing is selected or bound.
          if (p != null && p.ID != 0)
          {
            SelectedPatient = p;
            OnBindExecute();
          }
        }
      });
    }

    private void OpenCreatePatientAsync(Action<ChildWindowResult> action)
    {
      // The window options are passed as a named "options" parameter, and the callback receives
      // the child window's result and payload.
      ChildWindowCommand childWindowCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions()
      {
        View = "CreatePatientView",
        Size = new Size(624, 468),
        Title = Resources.Title_ChildWindow_Create_Paitent,
        Callback = action
      }));
      childWindowCommand.Execute(new Patient()
      {
        FirstName = _exam.PatientFirstname,
        LastName = _exam.PatientLasName,
        Code = _exam.PatientCode,
        Contact = _exam.ContactNumber,
        DateOfBirth = _exam.DateOfBirth == null ? (DateTimeOffset?)null : new DateTimeOffset(_exam.DateOfBirth.GetValueOrDefault()),
        ESCloudID = _exam.ReferenceCode,
        Gender = _exam.Gender,
        Height = _exam.Height,
        Weight = NormalizeWeight(_exam.Weight)
      });
    }

    /// <summary>
    /// Values above 1000 are divided by 1000 and rounded to one decimal, so 72500 becomes 72.5; 80
    /// and null pass through unchanged.
    /// </summary>
    private double? NormalizeWeight(double? weight) =>
      weight > 1000 ? Math.Round((double)(weight / 1000.0), 1) : weight;
  }
}
