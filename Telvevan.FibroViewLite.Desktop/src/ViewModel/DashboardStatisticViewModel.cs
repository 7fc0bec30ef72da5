/*
 * Builds three chart data sets for the dashboard from the reporting service: exam counts over
 * time, a histogram of stiffness values and a histogram of CAP values. Loading starts when the
 * view loads (on a pool thread), when the service manager connects, and when the notification
 * service reports an exam change. Each path goes through LoadInternal, which proceeds only while
 * connected and turns exceptions into an error message. LoadStatsticsAndSetReportsAsync fetches
 * the three sources one after another and rebuilds a chart only if its own fetch succeeded. The
 * exam chart also depends on the selected interval and writes axis settings directly onto the
 * view, so it has no effect until OnViewLoaded has captured a DashboardStatisticView.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Telvevan.Core;
using Telerik.Windows.Data;
using Telerik.Charting;
using System.Collections.ObjectModel;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Desktop.View;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class DashboardStatisticViewModel : ViewModelBase
    {
        /// <summary>
        /// Grouping granularity for the exam chart; the Description attributes supply the label
        /// shown for each choice.
        /// </summary>
        public enum ExamStatisticInterval
        {
            [Description("日视图")]
            Date,

            [Description("月视图")]
            Month,

            [Description("年视图")]
            Year
        }

        private INotificationService _examNotificationService;
        private IReportingService _reportingService;
        private IServiceManager _serviceManager;

        private IEnumerable<double> _stiffnessStatisticsSource;
        private ObservableCollection<ScatterDataPoint> _stiffnessDataPoints = new ObservableCollection<ScatterDataPoint>();

        /// <summary>
        /// The raw exam statistics are kept after a fetch, so changing the interval can regroup
        /// them without calling the reporting service again.
        /// </summary>
        private IEnumerable<ExamStatistic> _examStatisticsSource;
        private ObservableCollection<CategoricalDataPoint> _examDataPoints = new ObservableCollection<CategoricalDataPoint>();

        private IEnumerable<double> _capStatisticsSource;
        private ObservableCollection<ScatterDataPoint> _capDataPoints = new ObservableCollection<ScatterDataPoint>();

        /// <summary>
        /// Per-source flags: while a fetch of one source is pending, another request for that
        /// source returns false at once instead of fetching again.
        /// </summary>
        private bool _isLoadingCapStatstics;
        private bool _isLoadingExamStastics;
        private bool _isLoadingStiffnessStatstics;
        private DashboardStatisticView _dashboardView;

        public DashboardStatisticViewModel(IServiceContainer container) : base(container)
        {
            _reportingService = container.Resolve<IReportingService>();
            _serviceManager = _container.Resolve<IServiceManager>();
            _examNotificationService = _container.Resolve<INotificationService>();

            _serviceManager.ServiceConnected += ServiceManager_ServiceConnected;
            _examNotificationService.OnExamChanged += OnExamChanged;
        }

        /// <summary>
        /// As an async void handler it has no caller to receive exceptions; LoadInternal's
        /// try/catch covers the whole await, so failures end up in ShowErrorMessage.
        /// </summary>
        private async void OnExamChanged(object sender, ExamEventArgs e)
        {
            await LoadInternal();
        }

        private async Task LoadInternal()
        {
            try
            {
                if (_serviceManager.IsConnected)
                {
                    await LoadStatsticsAndSetReportsAsync();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
        }

        private async void ServiceManager_ServiceConnected(object sender, EventArgs e)
        {
            await LoadInternal();
        }

        public ObservableCollection<ScatterDataPoint> StiffnessDataPoints
        {
            get
            {
                return _stiffnessDataPoints;
            }
            set
            {
                if (_stiffnessDataPoints != value)
                {
                    _stiffnessDataPoints = value;
                    RaisePropertyChanged("StiffnessDataPoints");
                }
            }
        }

        public ObservableCollection<ScatterDataPoint> CapDataPoints
        {
            get
            {
                return _capDataPoints;
            }
            set
            {
                if (_capDataPoints != value)
                {
                    _capDataPoints = value;
                    RaisePropertyChanged("CapDataPoints");
                }
            }
        }

        public ObservableCollection<CategoricalDataPoint> ExamDataPoints
        {
            get
            {
                return _examDataPoints;
            }
            set
            {
                if (_examDataPoints != value)
                {
                    _examDataPoints = value;
                    RaisePropertyChanged("ExamDataPoints");
                }
            }
        }

        private IEnumerable<EnumMemberViewModel> _examStatisticsIntervals;

        public IEnumerable<EnumMemberViewModel> ExamStatisticsIntervals
        {
            get
            {
                // Built on first access and cached, so every later read returns the same sequence.
                return _examStatisticsIntervals ?? (_examStatisticsIntervals = EnumDataSource.FromType<ExamStatisticInterval>());
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            // Stays null if the view is of any other type, and SetExamReport then does nothing.
            _dashboardView = _view as DashboardStatisticView;
            // Runs the load on a pool thread without waiting for it; the chart collections are
            // therefore assigned through ExecuteOnUIThread rather than directly.
            Task.Factory.StartNew(LoadInternal);
        }

        private ExamStatisticInterval _selectedExamStatisticsInterval;

        public ExamStatisticInterval SelectedExamStatiscsInterval
        {
            get { return _selectedExamStatisticsInterval; }
            set
            {
                if (_selectedExamStatisticsInterval != value)
                {
                    _selectedExamStatisticsInterval = value;
                    RaisePropertyChanged("SelectedExamStatiscsInterval");

                    // Regroups the already fetched exam statistics on the UI thread, because
                    // SetExamReport changes properties of the view's axis.
                    ExecuteOnUIThread(() =>
                    {
                        SetExamReport(SelectedExamStatiscsInterval);
                    });
                }
            }
        }

        private bool _isLoading;

        private async Task LoadStatsticsAndSetReportsAsync()
        {
            // Another trigger that arrives during a load returns immediately, and its change is
            // picked up only by a later trigger.
            if (!_isLoading)
            {
                _isLoading = true;

                // The fetches run in order: exams, then stiffness, then CAP. A failed fetch skips
                // only its own chart, which keeps its previous points.
                var loaded = await LoadExamStatsticsAsync();
                if (loaded)
                {
                    ExecuteOnUIThread(() =>
                    {
                        SetExamReport(SelectedExamStatiscsInterval);
                    });
                }

                loaded = await LoadStiffnessAsync();
                if (loaded)
                {
                    SetStifnessReport();
                }

                loaded = await LoadCapStatsticsAsync();
                if (loaded)
                {
                    SetCapReport();
                }

                _isLoading = false;
            }
        }

        private async Task<bool> LoadCapStatsticsAsync()
        {
            bool ret = false;

            // Returns false without fetching if a CAP fetch is already in progress, so the caller
            // leaves the chart as it is.
            if (_isLoadingCapStatstics == false)
            {
                try
                {
                    _isLoadingCapStatstics = true;

                    _capStatisticsSource = await _reportingService.GetCapStatistics();

                    // Reached only when the fetch returns. On an exception the empty catch absorbs
                    // it, the previous source is kept and the method returns false.
                    ret = true;
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Clearing the flag in finally ensures that a failed fetch does not block
                    // later fetches of this source.
                    _isLoadingCapStatstics = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same pattern as the CAP loader, applied to the stiffness values.
        /// </summary>
        private async Task<bool> LoadStiffnessAsync()
        {
            bool ret = false;

            if (_isLoadingStiffnessStatstics == false)
            {
                try
                {
                    _isLoadingStiffnessStatstics = true;

                    _stiffnessStatisticsSource = await _reportingService.GetStiffnessStatistics();

                    ret = true;
                }
                catch (Exception)
                {

                }
                finally
                {
                    _isLoadingStiffnessStatstics = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same pattern again, for the per-date exam statistics that feed the interval chart.
        /// </summary>
        private async Task<bool> LoadExamStatsticsAsync()
        {
            bool ret = false;

            if (_isLoadingExamStastics == false)
            {
                try
                {
                    _isLoadingExamStastics = true;

                    _examStatisticsSource = await _reportingService.GetExamStatistics();

                    ret = true;
                }
                catch (Exception)
                {

                }
                finally
                {
                    _isLoadingExamStastics = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// Requires both fetched exam data and the captured view; without either the call has no
        /// effect. The default label sends any unlisted interval value to daily grouping.
        /// </summary>
        public void SetExamReport(ExamStatisticInterval interval)
        {
            if (_examStatisticsSource != null && _dashboardView != null)
            {
                IEnumerable<IGrouping<DateTime, ExamStatistic>> groups;

                switch (interval)
                {
                    case ExamStatisticInterval.Date:
                    default:
                        // Daily grouping keys on ExamDate exactly as stored.
                        groups = _examStatisticsSource.GroupBy(es => es.ExamDate);
                        _dashboardView.examHAxis.DateTimeComponent = DateTimeComponent.Date;
                        _dashboardView.examHAxis.LabelFitMode = AxisLabelFitMode.MultiLine;
                        _dashboardView.examHAxis.LabelFormat = "yy-MM-dd";
                        break;

                    case ExamStatisticInterval.Month:
                        // Collapses each date to the first of its month, so exams on the 2nd and
                        // the 17th of the same month fall into one bar.
                        groups = _examStatisticsSource.GroupBy(es => new DateTime(es.ExamDate.Year, es.ExamDate.Month, 1));
                        _dashboardView.examHAxis.DateTimeComponent = DateTimeComponent.Month;
                        _dashboardView.examHAxis.LabelFitMode = AxisLabelFitMode.Rotate;
                        _dashboardView.examHAxis.LabelFormat = "yy-MM";
                        break;

                    case ExamStatisticInterval.Year:
                        // Collapses each date to January 1 of its year, giving one bar per year.
                        groups = _examStatisticsSource.GroupBy(es => new DateTime(es.ExamDate.Year, 1, 1));
                        _dashboardView.examHAxis.DateTimeComponent = DateTimeComponent.Year;
                        _dashboardView.examHAxis.LabelFitMode = AxisLabelFitMode.None;
                        _dashboardView.examHAxis.LabelFormat = "yyyy";
                        break;
                }

                // The query is lazy. It runs when the ObservableCollection is built on the UI
                // thread, and the bars follow the order in which each key first appears in the
                // source.
                var dataPoints = groups.Select(g => new CategoricalDataPoint()
                {
                    Category = g.Key,
                    Value = g.Sum(e => e.ExamCount),
                });

                ExecuteOnUIThread(() =>
                {
                    ExamDataPoints = new ObservableCollection<CategoricalDataPoint>(dataPoints);
                });
            }
        }

        private void SetCapReport()
        {
            if (_capStatisticsSource != null)
            {
                // Bins CAP values to whole numbers with Math.Round's default to-even rule: 249.6
                // and 250.4 both go to 250 (Y = 2), and 2.5 rounds to 2.
                var groups = _capStatisticsSource.GroupBy(cap => Math.Round(cap));

                // Each bin becomes a single point: its rounded value is both the label and X, and
                // the number of values in the bin is Y.
                var dataPoints = groups.Select(g => new ScatterDataPoint
                {
                    Label = g.Key,
                    XValue = g.Key,
                    YValue = g.Count(),
                });

                ExecuteOnUIThread(() =>
                {
                    CapDataPoints = new ObservableCollection<ScatterDataPoint>(dataPoints);
                });
            }
        }

        private void SetStifnessReport()
        {
            if (_stiffnessStatisticsSource != null)
            {
                // Bins stiffness to one decimal place, so 7.26 and 7.34 both land in the 7.3 bin
                // and give it a Y value of 2.
                var groups = _stiffnessStatisticsSource.GroupBy(stfns => Math.Round(stfns, 1));

                var dataPoints = groups.Select(g => new ScatterDataPoint
                {
                    Label = g.Key,
                    XValue = g.Key,
                    YValue = g.Count(),
                });

                ExecuteOnUIThread(() =>
                {
                    StiffnessDataPoints = new ObservableCollection<ScatterDataPoint>(dataPoints);
                });
            }
        }
    }
}
