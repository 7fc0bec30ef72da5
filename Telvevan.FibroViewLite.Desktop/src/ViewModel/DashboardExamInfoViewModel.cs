/*
 * Keeps a dashboard list of exams that have no patient id, along with two counts, and reloads it
 * when the view loads, when the service manager reports a connection or disconnection, and when
 * the notification service reports an exam change. Every trigger goes through LoadInternal, which
 * starts a load only while the service manager reports a connection and does not await it.
 * LoadExamInfo queries the exam service twice: it replaces Exams and Count from the first query
 * and TotalCount from the second, and shows any failure through ShowErrorMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class DashboardExamInfoViewModel : ViewModelBase
    {
        private IExamService _examService;
        private IUserManager _userManager;
        private INotificationService _examNotificationService;
        private IChildWindowService _childWindowService;
        private IServiceManager _serviceManager;

        private ObservableCollection<ExamViewModel> _exams;

        /// <summary>
        /// Exams is always replaced with a new collection rather than edited in place, so this
        /// setter is the single point where bindings learn of new data.
        /// </summary>
        public ObservableCollection<ExamViewModel> Exams
        {
            get { return _exams; }
            set
            {
                if (_exams != value)
                {
                    _exams = value;
                    RaisePropertyChanged("Exams");
                    // HasExams is computed from Exams, so it must be re-announced whenever Exams
                    // changes or bound controls keep showing the old empty/non-empty state.
                    RaisePropertyChanged("HasExams");
                }
            }
        }

        /// <summary>
        /// False both when Exams is null (before the first load) and when the latest load returned
        /// no exams.
        /// </summary>
        public bool HasExams
        {
            get => Exams != null && Exams.Count > 0;
        }

        public DashboardExamInfoViewModel(IServiceContainer scope) : base(scope)
        {
            _childWindowService = scope.Resolve<IChildWindowService>();

            _examService = scope.Resolve<IExamService>();
            _userManager = scope.Resolve<IUserManager>();
            _examNotificationService = scope.Resolve<INotificationService>();
            _serviceManager = _container.Resolve<IServiceManager>();

            _serviceManager.ServiceConnected += ServiceConnected;
            _serviceManager.ServiceDisconnected += ServiceDisconnected;

            _examNotificationService.OnExamChanged += OnExamArrived;
        }

        private void OnExamArrived(object sender, ExamEventArgs e)
        {
            LoadInternal();
        }

        private void ServiceDisconnected(object sender, EventArgs e)
        {
            LoadInternal();
        }

        private void ServiceConnected(object sender, EventArgs e)
        {
            LoadInternal();
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            LoadInternal();
        }

        private void LoadInternal()
        {
            if (_serviceManager.IsConnected)
            {
                // Nothing guards against overlap, so several triggers in quick succession each
                // start their own load, and the last one to finish sets the visible values.
                LoadExamInfo().Forget(_log);
            }
        }

        private async Task LoadExamInfo()
        {
            try
            {
                // Matches exams whose PatientId is null or an empty string.
                var exams = await _examService.Query(exam => string.IsNullOrEmpty(exam.PatientId));

                Count = exams.Count();

                var examVMs = exams.Select(e => new ExamViewModel(_container, e));
                // Sorted by ExamTime descending, so the newest exam comes first.
                Exams = new ObservableCollection<ExamViewModel>(examVMs.OrderByDescending(e => e.ExamTime));

                // Unlike the first query, this one counts every exam whose PatientId is not null,
                // which includes empty-string ids.
                var allExams = await _examService.Query(exam => exam.PatientId != null);
                TotalCount = allExams.Count();
            }
            catch (Exception ex)
            {
                // Values set before the failure stay in place: if only the second query throws,
                // the new Exams and Count are shown beside the previous TotalCount.
                ShowErrorMessage(ex);
            }
        }

        private int count;

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                // The equality check skips redundant change notifications when a reload yields the
                // same number.
                if (count != value)
                {
                    count = value;
                    RaisePropertyChanged("Count");
                }
            }
        }

        private int totalcount;

        public int TotalCount
        {
            get
            {
                return totalcount;
            }
            set
            {
                if (totalcount != value)
                {
                    totalcount = value;
                    RaisePropertyChanged("TotalCount");
                }
            }
        }
    }
}
