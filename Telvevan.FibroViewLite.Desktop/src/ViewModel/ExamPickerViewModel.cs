/*
 * Lets the user pick an exam in a popup for the patient carried by a Worklist payload. A payload
 * copies the patient's last name and code and builds the period filters once. Choosing a filter or
 * receiving a new payload clears the list and, when the service manager is connected, searches on
 * a background thread. The search uses the exam service's text search or the selected filter's
 * expression, and lists the results newest first by Timestamp. ChooseExamCommand closes the popup
 * with the selected exam as its result.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ExamPickerViewModel : PopupViewModel
    {
        /// <summary>
        /// Resolved from the container in the constructor and used only by SearchExams.
        /// </summary>
        IExamService _examService;

        public RelayCommand SearchCommand { get; private set; }

        public RelayCommand ChooseExamCommand { get; private set; }

        ObservableCollection<ExamFilter> _filters;
        public ObservableCollection<ExamFilter> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;

                OnPropertyChanged("Filters");
            }
        }

        ExamFilter _selectedFilter;
        public ExamFilter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                // Reacts only to a real change, so setting the same filter again does not search
                // again. Clearing the list and the selection first leaves ChooseExam with nothing
                // to return until new results arrive.
                if (_selectedFilter != value)
                {
                    _selectedFilter = value;
                    ClearExamList();
                    SelectedExam = null;
                    // When not connected, the list stays empty until SearchCommand runs or the
                    // filter changes.
                    if (_serviceManager.IsConnected)
                    {
                        ExecuteOnBackgroudThread(SearchExams);
                    }
                    OnPropertyChanged("SelectedFilter");
                }
            }
        }

        private void ClearExamList()
        {
            Exams?.Clear();
        }

        string _patientName;
        public string PatientName
        {
            get { return _patientName; }
            set
            {
                if (_patientName != value)
                {
                    _patientName = value;
                    OnPropertyChanged("PatientName");
                }
            }
        }

        string _patientCode;
        public string PatientCode
        {
            get { return _patientCode; }
            set
            {
                if (_patientCode != value)
                {
                    _patientCode = value;
                    OnPropertyChanged("PatientCode");
                }
            }
        }

        string _examUID;
        public string ExamUID
        {
            get { return _examUID; }
            set
            {
                if( _examUID != value)
                {
                    _examUID = value;
                    OnPropertyChanged("ExamUID");
                }
            }
        }

        ObservableCollection<ExamViewModel> _exams;
        public ObservableCollection<ExamViewModel> Exams
        {
            get { return _exams; }
            set
            {
                _exams = value;
                OnPropertyChanged("Exams");
            }
        }

        ExamViewModel _selectedExam;
        public ExamViewModel SelectedExam
        {
            get { return _selectedExam; }
            set
            {
                if (_selectedExam != value)
                {
                    _selectedExam = value;
                    OnPropertyChanged("SelectedExam");
                }
            }
        }

        public ExamPickerViewModel(IServiceContainer container) : base(container)
        {
            _examService = container.Resolve<IExamService>();

            ChooseExamCommand = new RelayCommand(ChooseExam, false);
            SearchCommand     = new RelayCommand(SearchExams, false);
        }


        public void BuildFilterList()
        {
            // The list is built once per view model; a second payload keeps the existing filters
            // and the selected filter, and searches again for the new patient.
            if(_filters != null) { ClearExamList(); SelectedExam = null; if (_serviceManager.IsConnected) { ExecuteOnBackgroudThread(SearchExams); } return; }
            // Each bound is today's midnight moved back by the period, and the strict comparison
            // excludes an exam dated exactly at the bound. Because the predicates are expression
            // trees, DateTime.Now is part of the expression and is read when the query is
            // evaluated, not when the filter is built.
            Filters = new ObservableCollection<ExamFilter>
            {
                new ExamFilter { Label = Resources.MainWindow_Filter_Today,           Predicate = e => e.Date >  DateTime.Now.Date.AddDays(-1)  && e.IsDeleted != true },
                new ExamFilter { Label = Resources.MainWindow_Filter_LastSevenDays,   Predicate = e => e.Date >  DateTime.Now.Date.AddDays(-7)  && e.IsDeleted != true },
                new ExamFilter { Label = Resources.MainWindow_Filter_LastThirtyDays,  Predicate = e => e.Date >  DateTime.Now.Date.AddDays(-30) && e.IsDeleted != true },
                new ExamFilter { Label = Resources.MainWindow_Filter_LastOneYear,     Predicate = e => e.Date >  DateTime.Now.Date.AddYears(-1) && e.IsDeleted != true },
                new ExamFilter { Label = Resources.MainWindow_Filter_All,             Predicate = e => e.IsDeleted != true },
            };
            // Assigning through the property, not the field, is what starts the first search.
            SelectedFilter = _filters[0];
        }

        protected override void OnSetpayload(object payload)
        {
            // Any other payload type is ignored and the current patient and list are kept.
            if (payload is Worklist)
            {
                var worklist = payload as Worklist;
                // With no patient both values become null, and the search then falls back to the
                // period filter unless ExamUID is set.
                PatientName = worklist.Patient?.LastName;
                PatientCode = worklist.Patient?.Code;
                BuildFilterList();
            }
        }

        async void SearchExams()
        {
            try
            {
                // This early return is inside the try block, so the finally block still resets
                // IsBusy.
                if (SelectedFilter == null) { return; }
                IsBusy = true;
                // A fresh collection is assigned on every search, and the change notification
                // rebinds the view to it.
                Exams = new ObservableCollection<ExamViewModel>();

                System.Collections.Generic.IEnumerable<Exam> exams = null;
                // ExamUID has no setter call in this class, so only outside code can set it.
                if (!string.IsNullOrEmpty(PatientCode) || !string.IsNullOrEmpty(PatientName) || !string.IsNullOrEmpty(ExamUID))
                {
                    // Once the patient code, the name or the exam UID is set, the service's search is
                    // used and the selected period filter plays no part; the period predicate is
                    // used only when all are empty.
                    exams = await _examService.Search(new Telvevan.Core.Data.ExamFilter { Code = PatientCode, Name = PatientName, ExamUID = ExamUID });
                }
                else
                {
                    exams = await _examService.Query(SelectedFilter.Predicate, true);
                }

                // A null result from the service leaves the new list empty instead of failing.
                exams = exams?.OrderByDescending(e => e.Timestamp);
                if(exams != null)
                {
                    foreach (var e in exams)
                    {
                        Exams.Add(new ExamViewModel(_container, e, null));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the service call, is shown to the user, and
                // Exams keeps the items added before it.
                ShowErrorMessage(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        // Close popup and return the selected exam
        void ChooseExam()
        {
            // With no selection the command does nothing and the popup stays open.
            if (SelectedExam != null)
            {
                Close(true, SelectedExam);
            }
        }

        /// <summary>
        /// Label is the text shown for the choice, and Predicate is passed to the exam service's
        /// Query. This nested type is distinct from Telvevan.Core.Data.ExamFilter, which is why the
        /// search call uses the fully qualified name.
        /// </summary>
        public class ExamFilter
        {
            public string Label { get; set; }
            public Expression<Func<Exam, bool>> Predicate { get; set; }
        }
    }
}
