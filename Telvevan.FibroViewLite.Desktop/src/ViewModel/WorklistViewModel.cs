/*
 * Drives the worklist screen: a date- and status-filtered exam list, a per-device schedule of
 * exams in progress, and commands that change exams or open dialogs and the ultrasound viewer.
 * Activation and view loading build the date filters and start Load, which fetches devices, keeps
 * the pending device task in getDevices, loads exams for the selected filter and ticked statuses,
 * and then rebuilds the schedule for the last visible range. RefreshScheduleViewRange awaits that
 * shared device task before it builds appointments, so the schedule stays empty until Load has
 * run. Server change notifications insert, refresh or remove single list items, show a message and
 * reload the schedule. A non-empty PatientUid switches to HIS search mode, in which filter changes
 * stop reloading the list.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ScheduleView;
using Telerik.Windows.Data;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    /// <summary>
    /// View model for the worklist screen: a filtered exam list, a per-device schedule, and
    /// commands for arrival, cancel, booking, recheck, HIS search, calling and the ultrasound
    /// viewer. The list and the schedule load separately, and both react to server change
    /// notifications.
    /// </summary>
    public class WorklistViewModel : Telvevan.Core.Presentation.ViewModelBase
    {
        /// <summary>
        /// Feature flags are read from this on every access by the Show properties and the
        /// CanExecute lambdas, so nothing here caches a flag value.
        /// </summary>
        private IConfiguration _configuration;

        /// <summary>
        /// Each service is resolved once in the constructor and kept for the life of the view
        /// model.
        /// </summary>
        private IWorklistService _worklistService;
        private IDeviceService _deviceService;
        private INotificationService _notificationService;
        /// <summary>
        /// Receives the CallingItem built by Calling; nothing else in this class uses it.
        /// </summary>
        private IHISCallingService _hisCallingService;


        /// <summary>
        /// Stays null until BuildFilters runs; BuildFilters uses that null as its "not built yet"
        /// test.
        /// </summary>
        private ObservableCollection<WorklistFilter> _filters;

        private WorklistFilter _selectedFilter;
        /// <summary>
        /// Rebuilt by each Load that finds devices, as a single resource type named "Device"
        /// holding one resource per active device.
        /// </summary>
        private ResourceTypeCollection _resourceTypes;
        /// <summary>
        /// Null before the first Load, an empty collection when the device service returns nothing,
        /// and otherwise only the devices whose Active flag is true.
        /// </summary>
        private ObservableCollection<Device> _devices;
        /// <summary>
        /// Null after ClearWorklist, before the first Load, or when the service returns null, so
        /// every code path that adds to or removes from it checks for null first.
        /// </summary>
        private ObservableCollection<WorklistItemViewModel> _worklists;
        private WorklistItemViewModel _selectedWorklist;
        /// <summary>
        /// The schedule's current selection; its setter mirrors an exam appointment into
        /// SelectedWorklist.
        /// </summary>
        private Appointment _selectedAppointment;
        /// <summary>
        /// The statuses the user has ticked; Load sends them to the server as ints, and the
        /// notification paths test new or refreshed items against them with Contains.
        /// </summary>
        private ObservableCollection<WorklistStatus> _selectedWorkListStatus;
        /// <summary>
        /// Built on the first read of AvailableWorklistStatus and reused after that.
        /// </summary>
        private IEnumerable<EnumMemberViewModel>? _availableWorklistStatus;

        /// <summary>
        /// Tracks whether the schedule is shown instead of the list; turning it on clears the list
        /// selection.
        /// </summary>
        private bool _showScheduleView;

        /// <summary>
        /// Services are resolved before the handlers are attached, and the commands exist before
        /// any notification or property setter can call RaiseCanExecuteChanged on them.
        /// </summary>
        public WorklistViewModel(IServiceContainer container) : base(container)
        {
            _configuration = container.Resolve<IConfiguration>();
            _worklistService = container.Resolve<IWorklistService>();

            _deviceService = container.Resolve<IDeviceService>();

            _notificationService = container.Resolve<INotificationService>();
            _hisCallingService = container.Resolve<IHISCallingService>();

            // From here on, server changes update the list one item at a time; the handler reads
            // Worklists through the null-conditional operator, so a notification that arrives
            // before Load only refreshes the schedule.
            _notificationService.OnWorklistChanged += NotificationService_OnWorklistChanged;

            // Both predicates read SelectedWorklist, so these commands are re-queried whenever the
            // selection or the selected exam changes.
            PatientArriveCommand = new RelayCommand(PatientArrive, CanPatientArrive, false);
            CancelAppointmentCommand = new RelayCommand(CancelAppointment, CanCancelAppointment, false);

            // The schedule reports its visible range through this command;
            // RefreshScheduleViewRange stores the parameter as a DateSpan, so a parameter of any
            // other type clears the stored range and skips the reload.
            VisibleRangeChangedCommand = new RelayCommand<object>(RefreshScheduleViewRange, false);
            // Changing the ticked statuses and pressing refresh both go through RefreshWorkLists,
            // which clears the list and reloads it from the server.
            SelectedWorkListStatusChangedCommand = new RelayCommand(RefreshWorkLists, false);

            RefreshWorkListsCommand = new RelayCommand(RefreshWorkLists, false);
            EditWorklistCommand = new RelayCommand(EditWorklist, false);

            // ReportWaiting and In are ticked at start; In is also the only status the schedule
            // shows, whatever is ticked.
            SelectedWorkListStatus = new ObservableCollection<WorklistStatus>()
            {
                WorklistStatus.ReportWaiting,
                WorklistStatus.In
            };

            // Only the handler below reacts to configuration changes; the Show properties
            // themselves read the current value on every get.
            _configuration.Changed += _configuration_Changed;
        }


        /// <summary>
        /// Only these four visibility flags are re-raised when configuration changes. Bindings to
        /// other configuration-backed properties keep their old value until something else
        /// refreshes them.
        /// </summary>
        private void _configuration_Changed(object? sender, ConfigurationChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(ShowFastCreate));
            this.RaisePropertyChanged(nameof(ShowNewAppointment));
            this.RaisePropertyChanged(nameof(ShowHISCalling));
            this.RaisePropertyChanged(nameof(ShowSearchFromHIS));
        }

        /// <summary>
        /// The null is cast to string so the call binds to the three-argument overload whose last
        /// parameter is a string.
        /// </summary>
        internal void ShowNotification(NotificationType notifyType, string msg)
        {
            ShowNotification(notifyType, msg, (string)null);
        }

        /// <summary>
        /// These hold the exam code and change type of the last notification shown, so an identical
        /// repeat is not shown again.
        /// </summary>
        string? LastExamCode = string.Empty;
        /// <summary>
        /// The stored state is the enum name from ToString, which is never empty, so the first
        /// notification for an exam is not suppressed by the initial empty values.
        /// </summary>
        string? LastExamSrtate = string.Empty;

        /// <summary>
        /// Runs once per server change. Because it is async void, a second notification can start
        /// while an earlier one is still awaiting, and both then read and write LastExamCode and
        /// LastExamSrtate.
        /// </summary>
        private async void NotificationService_OnWorklistChanged(object? sender, WorklistEventArgs e)
        {
            // The lookup runs before the switch, so New only fetches and inserts an exam that is
            // not already listed.
            WorklistItemViewModel? wl = Worklists?.FirstOrDefault(w => w.Uid == e.Change.UID);
            // A change type not listed below leaves wl as the lookup found it, so a listed exam
            // still gets a notification, using GetMessage's default text, and the schedule is
            // still refreshed.
            switch (e.Change.Type)
            {

                case WorklistChange.WorklistChangedType.New:
                    if (wl is null)
                    {
                        // wl becomes the new item view model even when its status is not ticked
                        // and it is not inserted, so a notification is still shown for it.
                        wl = await AddToWorklists(e.Change.UID);
                    }
                    break;

                // Arrived shares the refresh path of the cases that follow.
                case WorklistChange.WorklistChangedType.Arrived:

                case WorklistChange.WorklistChangedType.Received:
                case WorklistChange.WorklistChangedType.Deleted:
                case WorklistChange.WorklistChangedType.UnWorklist:
                case WorklistChange.WorklistChangedType.ReportReleased:
                case WorklistChange.WorklistChangedType.ReportRecalled:
                    // Deleted goes through this refresh path as well; an item leaves the list only
                    // when RefreshWorkList finds its new status outside the ticked set.
                    wl = await UpdateItemInWorklists(e.Change.UID);
                    break;

                case WorklistChange.WorklistChangedType.ActiveChanged:
                    // ActiveChanged takes the item off the list instead of refreshing it.
                    wl = await RemoveFromWorklists(e.Change.UID);
                    break;
            }

            // wl is null when the exam could not be found, was filtered out by date, or a helper
            // caught an error; then no notification is shown, but the schedule is still reloaded
            // below.
            if (wl is not null)
            {
                // A repeat of the same exam and the same change type returns here, which also
                // skips the schedule refresh below.
                if (LastExamCode == wl.Code && LastExamSrtate == e.Change.Type.ToString())
                {
                    return;
                }
                // The message is the display name in square brackets followed by localized text,
                // for example "[X]" followed by the patient-arrived text for an Arrived change.
                ShowNotification(NotificationType.Information, wl.Code ?? "", GetMessage(wl.FullName, e.Change.Type));

                // The pair is recorded only after a notification is actually shown.
                LastExamCode = wl.Code;
                LastExamSrtate = e.Change.Type.ToString();

                // Command states are re-queried at idle priority, after any queued list inserts
                // have run, so CanExecute sees the updated item.
                ExecuteOnUIThread(() =>
                {
                    PatientArriveCommand.RaiseCanExecuteChanged();
                    MakeAppointmentCommand.RaiseCanExecuteChanged();
                    CancelAppointmentCommand.RaiseCanExecuteChanged();
                    RecheckCommand.RaiseCanExecuteChanged();
                },
                    DispatcherPriority.ApplicationIdle);
            }

            // The schedule is reloaded for every change, using the last visible range the view
            // reported.
            RefreshScheduleViewRange(_range);
        }

        /// <summary>
        /// Every branch returns the name in square brackets followed by text, so a null name yields
        /// "[]" followed by the text. A type not listed falls to the default branch, which appends
        /// the enum member name.
        /// </summary>
        private string GetMessage(string? name, WorklistChange.WorklistChangedType type)
        {
            switch (type)
            {
                case WorklistChange.WorklistChangedType.New:
                    return "[" + name + "]" + Resources.Worklist_Message_AddWaitingRecord;

                case WorklistChange.WorklistChangedType.Arrived:
                    return "[" + name + "]" + Resources.Worklist_Message_PatientArrived;

                case WorklistChange.WorklistChangedType.Deleted:
                    return "[" + name + "]" + Resources.Worklist_Message_AppointmentCancelledSuccessfully;

                case WorklistChange.WorklistChangedType.Received:
                    return "[" + name + "]" + Resources.Worklist_Message_AppointmentSuccess;

                case WorklistChange.WorklistChangedType.ActiveChanged:
                    return "[" + name + "]" + Resources.Worklist_Message_WaitingRecordsRemoved;

                case WorklistChange.WorklistChangedType.ReportReleased:
                    return "[" + name + "]" + Resources.Worklist_Message_InspectionReportReleased;

                case WorklistChange.WorklistChangedType.UnWorklist:
                    return "[" + name + "]" + Resources.Worklist_Message_CheckCompleted;

                case WorklistChange.WorklistChangedType.ReportRecalled:
                    return "[" + name + "]" + Resources.Worklist_Message_InspectionReportRecalled;

                default:
                    return "[" + name + "]" + type.ToString();
            }
        }

        /// <summary>
        /// Contains no await, so it runs to completion before returning an already finished task.
        /// It returns the removed item so the handler can notify about it, or null when the exam
        /// was not listed, which suppresses the notification.
        /// </summary>
        private async Task<WorklistItemViewModel?> RemoveFromWorklists(string? uID)
        {
            try
            {
                var wl = Worklists?.FirstOrDefault(w => w.Uid == uID);

                if (wl is not null)
                {
                    Worklists?.Remove(wl);
                }

                return wl;
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            return null;
        }

        /// <summary>
        /// Refreshes a listed exam in place. For an unlisted exam it fetches the record by UID and
        /// inserts it if the filter's start date and the ticked statuses allow. It returns the item
        /// that should be announced, or null.
        /// </summary>
        private async Task<WorklistItemViewModel?> UpdateItemInWorklists(string? uID)
        {
            try
            {
                var wl = Worklists?.FirstOrDefault(w => w.Uid == uID);

                if (wl is not null)
                {
                    // RefreshWorkList is async void, so this returns before the refreshed data
                    // arrives, and the notification reads wl's fields as they are at this moment.
                    RefreshWorkList(wl);
                }
                else
                {
                    // The UID is assumed non-null here; the fetched record decides whether the
                    // exam belongs in the current list.
                    var wlInfo = await _worklistService.GetById(uID!);
                    // A filter with no From ("All") takes an unlisted exam of any time.
                    if ((wlInfo?.Ts?.LocalDateTime) >= (SelectedFilter?.TimeRange?.From ?? DateTimeOffset.MinValue))
                    {
                        // Reached only when Ts is set and not earlier than the filter's start; a
                        // null Ts lifts the comparison to false, so such an exam is neither
                        // inserted nor announced. For example, with the Today filter an exam
                        // stamped at 23:00 on the previous day stops at the check above.
                        wl = ToWorklistViewModel(wlInfo);
                        if (wlInfo?.Status is not null)
                        {
                            // The exam is inserted only when its status is one of the statuses the
                            // user has ticked.
                            if (SelectedWorkListStatus.Contains((WorklistStatus)wlInfo.Status))
                            {
                                // The insert is queued on the UI thread at idle priority, and the
                                // view model is passed as the callback argument so the lambda does
                                // not capture wl.
                                ExecuteOnUIThread(w =>
                                {
                                    if (Worklists is not null)
                                    {
                                        // Inserting at index 0 keeps newest first, matching the
                                        // descending Ts order used by Load.
                                        Worklists.Insert(0, w);
                                    }
                                }, wl, DispatcherPriority.ApplicationIdle);
                            }
                        }
                    }
                }

                // The item is returned even when its status is null or not ticked and it was not
                // inserted, so the caller still shows a notification for it.
                return wl;
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            return null;
        }

        /// <summary>
        /// This is fire-and-forget. Callers continue before the refresh completes.
        /// </summary>
        private async void RefreshWorkList(WorklistItemViewModel wl)
        {
            // Only the item object is updated here. When the item came from a schedule selection,
            // it is not in Worklists and the Remove below finds nothing.
            if (wl is not null)
            {
                // A null result leaves the item untouched, and an item whose refreshed status is
                // null also stays in the list.
                var refreshed = await wl.Refresh();

                if (refreshed is not null)
                {
                    if (refreshed.Status.HasValue)
                    {
                        // After a refresh, an item whose status has left the ticked set is dropped
                        // from the list.
                        if (!SelectedWorkListStatus.Contains((WorklistStatus)refreshed.Status))
                        {
                            // Remove works on whatever collection Worklists holds now; if a reload
                            // has replaced it meanwhile, the item is not found and nothing
                            // changes.
                            Worklists?.Remove(wl);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fetches the exam with a UID query, wraps it, and queues an insert at the top of the list
        /// when its status is ticked. It returns the wrapper so the handler can announce it, or
        /// null when the query found nothing or failed.
        /// </summary>
        private async Task<WorklistItemViewModel?> AddToWorklists(string? uID)
        {
            try
            {
                // SingleOrDefault throws if the query returns more than one match. The catch below
                // turns that into an error notification.
                var wl = (await _worklistService.Query(w => w.Uid == uID, true))?.SingleOrDefault();
                {
                    if (wl is not null)
                    {
                        // The wrapper is built before the status check, so an exam with a null or
                        // unticked status is returned for the notification even though it is not
                        // inserted.
                        var vw = ToWorklistViewModel(wl);

                        if (wl.Status is not null)
                        {
                            if (SelectedWorkListStatus.Contains((WorklistStatus)wl.Status))
                            {
                                ExecuteOnUIThread(w =>
                                {
                                    if (Worklists is not null)
                                    {
                                        Worklists.Insert(0, w);
                                    }
                                }, vw, DispatcherPriority.ApplicationIdle);
                            }
                        }

                        return vw;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            return null;
        }

        /// <summary>
        /// Cancel is enabled only when an exam is selected and the item itself reports that it can
        /// be cancelled.
        /// </summary>
        private bool CanCancelAppointment()
        {
            return SelectedWorklist?.CanCancel() ?? false;
        }

        /// <summary>
        /// Cancels the selected exam on the server. On success it refreshes the item and the
        /// schedule without waiting for them, and in every case it re-queries the toolbar commands
        /// once the UI is idle.
        /// </summary>
        private async void CancelAppointment()
        {
            try
            {
                IsBusy = true;
                if (await _worklistService.Cancel(SelectedWorklist?.Uid))
                {
                    // Both refreshes are started without being awaited, so IsBusy is cleared in
                    // finally before their data arrives.
                    RefreshWorkList(SelectedWorklist);
                    RefreshScheduleViewRange(_range);
                }
                else
                {
                    // On failure the item is kept and its state is left unchanged.
                    ShowNotification(NotificationType.Error, SelectedWorklist?.Code ?? "", "[" + SelectedWorklist?.FullName + "]预约取消失败。");
                }
                // This runs after both success and failure, so the buttons reflect the item's
                // state either way.
                ExecuteOnUIThread(() =>
                {
                    PatientArriveCommand.RaiseCanExecuteChanged();
                    MakeAppointmentCommand.RaiseCanExecuteChanged();
                    CancelAppointmentCommand.RaiseCanExecuteChanged();
                },
                    DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds the filters once the view is loaded; the first selection inside BuildFilters
        /// starts the initial Load.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            this.BuildFilters();
        }

        /// <summary>
        /// Creates five date filters: today, seven days, thirty days, one year, and all. It then
        /// selects the first one.
        /// </summary>
        private void BuildFilters()
        {
            // Filters are built only once. OnViewLoaded and every activation both call this
            // method.
            if (_filters is not null)
            {
                return;
            }

            // For example, the seven-day filter starts at midnight seven days back, so it covers
            // today and the seven calendar days before it. The "All" filter has neither From nor
            // To, so Load sends no bounds.
            Filters = new ObservableCollection<WorklistFilter>
            {
                new WorklistFilter
                {
                    // The day-based filters start at local midnight. The one-year filter starts
                    // from the current UTC instant.
                    Label = Resources.MainWindow_Filter_Today,
                    TimeRange = new TimeRange
                    {
                        From = DateTime.Today
                    }
                },
                 new WorklistFilter
                {
                     Label = Resources.MainWindow_Filter_LastSevenDays,
                    TimeRange = new TimeRange
                    {
                        From = DateTime.Today.AddDays(-7)
                    }
                },
                  new WorklistFilter
                {
                        Label = Resources.MainWindow_Filter_LastThirtyDays,
                    TimeRange = new TimeRange
                    {
                        From = DateTime.Today.AddDays(-30)
                    }
                },
                   new WorklistFilter
                {
                        Label = Resources.MainWindow_Filter_LastOneYear,
                    TimeRange = new TimeRange
                    {
                        From = DateTimeOffset.UtcNow.AddYears(-1)
                    }
                },
                    new WorklistFilter
                {
                        Label = Resources.MainWindow_Filter_All,
                    TimeRange = new TimeRange(),

                },
            };
            // Selecting the first filter goes through the setter, which starts a Load when search
            // is enabled.
            SelectedFilter = _filters[0];
        }

        /// <summary>
        /// The setter does no equality check and raises change notification on every assignment.
        /// </summary>
        public ObservableCollection<WorklistFilter> Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
                OnPropertyChanged(nameof(Filters));
            }
        }

        /// <summary>
        /// The setter compares by reference, so assigning the filter that is already selected does
        /// nothing; RefreshWorkListsCommand is the way to reload with the same filter.
        /// </summary>
        public WorklistFilter SelectedFilter
        {
            get
            {
                return _selectedFilter;
            }

            set
            {
                if (_selectedFilter != value)
                {
                    _selectedFilter = value;

                    // While a patient UID is entered, changing the filter does not reload, so HIS
                    // search results stay on screen.
                    if (IsSearchEnabled)
                    {
                        // The list is set to null first, so the view empties while Load runs on a
                        // background thread.
                        ClearWorklist();
                        ExecuteOnBackgroudThread(Load);
                    }

                    OnPropertyChanged(nameof(SelectedFilter));
                }

            }
        }

        /// <summary>
        /// Sets the list to null rather than emptying it, so any existing collection is left as it
        /// was and a new one is created by the next Load or Search.
        /// </summary>
        private void ClearWorklist()
        {
            Worklists = null;
        }

        /// <summary>
        /// Bound by the schedule view for its resource grouping; reassigned only when Load finds
        /// devices.
        /// </summary>
        public ResourceTypeCollection ResourceTypes
        {
            get
            {
                return _resourceTypes;
            }

            set
            {
                if (_resourceTypes != value)
                {
                    _resourceTypes = value;
                    RaisePropertyChanged(nameof(ResourceTypes));
                }
            }
        }

        /// <summary>
        /// Replaced as a whole by Load; item view models and appointments built later take this
        /// collection as it is at that time.
        /// </summary>
        public ObservableCollection<Device> Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    RaisePropertyChanged(nameof(Devices));
                }
            }
        }

        /// <summary>
        /// Reference comparison: assigning a new collection raises change notification, while
        /// inserts and removes reach the view through the collection's own events.
        /// </summary>
        public ObservableCollection<WorklistItemViewModel> Worklists
        {
            get
            {
                return _worklists;
            }

            set
            {
                if (_worklists != value)
                {
                    _worklists = value;
                    RaisePropertyChanged(nameof(Worklists));
                }
            }
        }

        /// <summary>
        /// Set from the list, by SelectedAppointment when a schedule item is picked, and cleared
        /// when the schedule view is switched on.
        /// </summary>
        public WorklistItemViewModel SelectedWorklist
        {
            get
            {
                return _selectedWorklist;
            }

            set
            {
                if (_selectedWorklist != value)
                {
                    // The field is assigned before any command is re-queried, because their
                    // CanExecute predicates read SelectedWorklist.
                    _selectedWorklist = value;
                    RaisePropertyChanged(nameof(SelectedWorklist));

                    // Every selection-dependent command is re-queried so toolbar buttons follow
                    // the new selection.
                    MakeAppointmentCommand.RaiseCanExecuteChanged();
                    PatientArriveCommand.RaiseCanExecuteChanged();

                    CallingCommand.RaiseCanExecuteChanged();
                    USViewCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Only the schedule view sets this; it maps the picked appointment onto SelectedWorklist
        /// so the same commands work in both views.
        /// </summary>
        public Appointment SelectedAppointment
        {
            get
            {
                return _selectedAppointment;
            }

            set
            {
                if (_selectedAppointment != value)
                {
                    _selectedAppointment = value;

                    RaisePropertyChanged(nameof(SelectedAppointment));

                    // An appointment of another kind, neither an ExamAppointment nor null, leaves
                    // SelectedWorklist as it was.
                    if (_selectedAppointment is ExamAppointment)
                    {
                        // A new item view model is built from the appointment's worklist. It is a
                        // different instance from any entry in Worklists.
                        SelectedWorklist = ToWorklistViewModel((_selectedAppointment as ExamAppointment)!.Worklist);
                    }
                    else if (_selectedAppointment is null)
                    {
                        SelectedWorklist = null;
                    }
                }
            }
        }

        /// <summary>
        /// Ticking a status mutates this collection in place instead of replacing it, so the setter
        /// does not fire; the reload comes from SelectedWorkListStatusChangedCommand.
        /// </summary>
        public ObservableCollection<WorklistStatus> SelectedWorkListStatus
        {
            get
            {
                return _selectedWorkListStatus;
            }
            set
            {
                if (_selectedWorkListStatus != value)
                {
                    _selectedWorkListStatus = value;
                    RaisePropertyChanged(nameof(SelectedWorkListStatus));
                }
            }
        }

        /// <summary>
        /// Built once from the WorklistStatus members, and the same sequence is reused on later
        /// reads.
        /// </summary>
        public IEnumerable<EnumMemberViewModel> AvailableWorklistStatus
        {
            get
            {
                return _availableWorklistStatus ?? (_availableWorklistStatus = EnumDataSource.FromType<WorklistStatus>());
            }
        }

        /// <summary>
        /// Both commands run RefreshWorkLists, which clears and reloads the list even in HIS search
        /// mode.
        /// </summary>
        public RelayCommand SelectedWorkListStatusChangedCommand { get; private set; }
        public RelayCommand RefreshWorkListsCommand { get; private set; }

        /// <summary>
        /// The setter compares values, so setting the same mode again does not clear the selection.
        /// </summary>
        public bool ShowScheduleView
        {
            get
            {
                return _showScheduleView;
            }

            set
            {
                if (_showScheduleView != value)
                {
                    _showScheduleView = value;

                    RaisePropertyChanged(nameof(ShowScheduleView));

                    // Switching to the schedule clears the list selection, so commands start
                    // disabled until an appointment is picked.
                    if (_showScheduleView)
                    {
                        SelectedWorklist = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the SelectedFilter setter, this does not check IsSearchEnabled, so it also
        /// replaces HIS search results with the filtered list.
        /// </summary>
        private void RefreshWorkLists()
        {
            ClearWorklist();
            ExecuteOnBackgroudThread(Load);
        }

        /// <summary>
        /// Each activation builds the filters if needed and reloads the list; deactivation does
        /// nothing here beyond the base class.
        /// </summary>
        protected override void OnActiveChanged(bool isActive)
        {
            base.OnActiveChanged(isActive);
            if (isActive)
            {
                this.BuildFilters();
                ExecuteOnBackgroudThread(Load);
            }
        }

        /// <summary>
        /// Runs on a background thread through ExecuteOnBackgroudThread and is async void, so
        /// callers never see its completion or its exceptions. When the connection is down it
        /// returns at once and leaves the list as it is, which is null right after a clear.
        /// </summary>
        private async void Load()
        {
            if (!IsConnected)
            {
                return;
            }

            // IsBusy covers the device fetch and the list fetch; the schedule refresh at the end
            // sets and clears it again on its own.
            IsBusy = true;

            try
            {
                // The pending device task is kept in a field so RefreshScheduleViewRange can wait
                // for devices before it builds appointments.
                getDevices = _deviceService.GetAll();

                var devices = await getDevices;
                // When no devices come back, Devices becomes empty but ResourceTypes keeps its
                // previous value.
                if (devices is not null && devices.Any())
                {
                    // Only devices with Active set to true are kept. A null Active counts as
                    // inactive.
                    Devices = new ObservableCollection<Device>(devices.Where(d => (d.Active ?? false)));

                    // The type name "Device" matches the type given to each resource in
                    // FsDeviceToAppointmentResource, which ties appointment resources to this
                    // group.
                    var rt = new ResourceType("Device");
                    foreach (var dv in Devices)
                    {
                        rt.Resources.Add(FsDeviceToAppointmentResource(dv));
                    }
                    ResourceTypes = new ResourceTypeCollection(rt);

                }
                else
                {
                    Devices = new ObservableCollection<Device>();
                }


                // Each ticked status is sent as its underlying integer value; with the default
                // ticks that is two values, for ReportWaiting and In.
                var statuses = SelectedWorkListStatus.Select(x => (int)x).ToArray();
                // Filter bounds are sent as UTC. A filter with no From or To passes null for that
                // bound.
                var worklists = await _worklistService.GetByRange(SelectedFilter?.TimeRange?.From?.UtcDateTime, SelectedFilter?.TimeRange?.To?.UtcDateTime, statuses);

                if (worklists is not null)
                {
                    // Exams without a patient are dropped. The rest are ordered newest first.
                    var source = worklists.Where(x => x.Patient is not null)
                        .OrderByDescending(x => x.Ts);
                    // Creating the collection enumerates the lazy sequence here, so each item view
                    // model is built once, with the device list just loaded.
                    Worklists = new ObservableCollection<WorklistItemViewModel>(ToWorklistViewModel(source));
                }
                else
                {
                    // A null result from the service empties the list view instead of keeping
                    // stale rows.
                    Worklists = null;
                }

                // The schedule is rebuilt after devices and exams are loaded; if the view has not
                // reported a range yet, RefreshScheduleViewRange stores nothing new and returns.
                RefreshScheduleViewRange(_range);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The item view model receives the loaded active devices, or null before the first Load;
        /// the fourth argument is null in both branches.
        /// </summary>
        private WorklistItemViewModel ToWorklistViewModel(Worklist w)
        {
            if (Devices is null)
            {
                return new WorklistItemViewModel(_container, w, null, null);
            }
            else
            {
                return new WorklistItemViewModel(_container, w, Devices, null);
            }
        }

        /// <summary>
        /// A lazy iterator; nothing is built until the sequence is enumerated.
        /// </summary>
        private IEnumerable<WorklistItemViewModel> ToWorklistViewModel(IEnumerable<Worklist> worklists)
        {
            foreach (var w in worklists)
            {
                yield return ToWorklistViewModel(w);
            }
        }

        /// <summary>
        /// Lazy: each appointment is built only as the caller enumerates. Every appointment is
        /// given a fixed 15-minute length, so a TimeBegin of 09:00 local time becomes 09:00 to
        /// 09:15.
        /// </summary>
        private IEnumerable<ExamAppointment> ToAppointment(IEnumerable<Worklist> worklists)
        {
            foreach (var w in worklists)
            {
                // TimeBegin is not null here because ShowInScheduleView has already filtered out
                // exams without it.
                var start = w.TimeBegin!.Value.LocalDateTime;
                var appointment = new ExamAppointment
                {
                    Subject = $"{w.Patient?.FullName}({w.Patient?.DisplayGender})",
                    Start = start,
                    End = start.AddMinutes(15),
                    Worklist = w
                };

                if (Devices is not null)
                {
                    // For example, "SN1;;SN2" splits into two serials because empty entries are
                    // dropped. A serial that matches no loaded device is skipped without error.
                    if (!string.IsNullOrEmpty(w.TargetDevice))
                    {
                        // TargetDevice may hold several serial numbers separated by ',', '|' or
                        // ';'. Each serial that matches a loaded device becomes a resource.
                        var sns = w.TargetDevice.Split(new[] { ',', '|', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < sns.Length; i++)
                        {
                            var deviceSN = sns[i];
                            // If two devices share a serial number, only the first one becomes a
                            // resource.
                            var dev = Devices.FirstOrDefault(dv => dv.SerialNumber == deviceSN);
                            if (dev is not null)
                            {
                                var resource = FsDeviceToAppointmentResource(dev);
                                appointment.Resources.Add(resource);
                            }
                        }
                    }
                }


                yield return appointment;
            }
        }

        /// <summary>
        /// Builds the schedule resource for one device under the "Device" type, so appointments and
        /// the resource group refer to devices by serial number.
        /// </summary>
        private static Resource FsDeviceToAppointmentResource(Device device)
        {
            // SerialNumber is the ResourceName, and the display name falls back to it when
            // DisplayName is null.
            return new Resource(device.DisplayName!, "Device")
            {
                DisplayName = device.DisplayName ?? device.SerialNumber,
                ResourceName = device.SerialNumber
            };
        }

        /// <summary>
        /// Starts as an empty collection; it becomes null only when a range query returns null.
        /// </summary>
        private ObservableCollection<ExamAppointment> appointments = new ObservableCollection<ExamAppointment>();
        public ObservableCollection<ExamAppointment> Appointments
        {
            get
            {
                return appointments;
            }
            set
            {
                if (appointments != value)
                {
                    appointments = value;
                    RaisePropertyChanged(nameof(Appointments));
                }
            }
        }


        public RelayCommand PatientArriveCommand { get; private set; }
        public RelayCommand CancelAppointmentCommand { get; private set; }

        /// <summary>
        /// Records arrival for the selected exam, or opens the edit dialog first when the exam has
        /// no target device. On a server result it refreshes the item and the schedule and
        /// re-queries the commands at idle priority.
        /// </summary>
        private async void PatientArrive()
        {
            try
            {
                // With no target device, arrival cannot be recorded yet, so the edit dialog opens
                // in AmendForEmitter mode.
                if (SelectedWorklist!.TargetDevice is null)
                {
                    // The dialog receives the item and the operation code as a tuple; IsBusy is
                    // not set on this branch.
                    EditAppointmentCommand?.Execute(Tuple.Create(SelectedWorklist, (int)EditAppointmentView.OperationType.AmendForEmitter));
                }
                else
                {
                    IsBusy = true;

                    // The arrival time is the local current time.
                    if (await _worklistService.PatientArrived(SelectedWorklist.Uid!, DateTimeOffset.Now, true, SelectedWorklist.TargetDevice?.SerialNumber))
                    {
                        // Refreshes run without being awaited, so the command states re-queried
                        // below may still see the old item state.
                        RefreshWorkList(SelectedWorklist!);
                        RefreshScheduleViewRange(_range);
                    }
                    else
                    {
                        ShowNotification(NotificationType.Information, SelectedWorklist.Code ?? "", "[" + SelectedWorklist.FullName + "]激活到诊失败。");
                    }
                    ExecuteOnUIThread(() =>
                    {
                        // Re-raising SelectedWorklist makes bindings re-read the same item after
                        // its refresh.
                        this.RaisePropertyChanged(nameof(SelectedWorklist));
                        PatientArriveCommand.RaiseCanExecuteChanged();
                        MakeAppointmentCommand.RaiseCanExecuteChanged();
                        CancelAppointmentCommand.RaiseCanExecuteChanged();
                    },
                        DispatcherPriority.ApplicationIdle);
                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Enabled only when an exam is selected and the item allows an arrival to be recorded.
        /// </summary>
        private bool CanPatientArrive()
        {
            return SelectedWorklist?.CanFirePatientArrived() ?? false;
        }

        public RelayCommand RecheckCommand
        {
            get
            {
                // The getter builds a new command on every read, so each binding or
                // RaiseCanExecuteChanged call gets its own instance.
                return new RelayCommand(async () =>
                {
                    // The server verification runs before anything opens, and a failed check
                    // leaves the list untouched.
                    if (SelectedWorklist is not null)
                    {
                        // RecheckVerify returning false means a recheck is not allowed, and only a
                        // warning is shown.
                        if (await _worklistService.RecheckVerify(SelectedWorklist?.Uid))
                        {
                            // The item is refreshed first so the new-appointment dialog starts
                            // from current server data; a null refresh opens nothing.
                            var worklist = await SelectedWorklist!.Refresh();
                            if (worklist is not null)
                            {
                                NewAppointmentCommand?.Execute(Tuple.Create(worklist, (int)EditAppointmentView.OperationType.Recheck));
                            }
                        }
                        else
                        {
                            ShowNotification(NotificationType.Warning, Resources.Worklist_Message_MakeAnotherAppointmentToConfirm, Resources.Worklist_Message_DontRepeatAppointment);
                        }
                    }
                }, CanRecheck, false);
            }
        }

        /// <summary>
        /// Enabled only when an exam is selected and the item allows a recheck.
        /// </summary>
        private bool CanRecheck()
        {
            return SelectedWorklist?.CanRecheck() ?? false;
        }


        /// <summary>
        /// Cache for MakeAppointmentCommand, filled on first read.
        /// </summary>
        private RelayCommand? _openAppointment;
        /// <summary>
        /// The device fetch started by the most recent Load; null until then.
        /// RefreshScheduleViewRange awaits it, and each Load replaces it.
        /// </summary>
        private Task<IEnumerable<Device>>? getDevices;

        /// <summary>
        /// First read happens at the latest in the SelectedWorklist setter, which calls
        /// RaiseCanExecuteChanged on this command; the dialog is modal, fixed at 624 by 468.
        /// </summary>
        public RelayCommand MakeAppointmentCommand
        {
            get
            {
                if (_openAppointment == null)
                {
                    // The child window command is resolved on first use and reused after that. Its
                    // CanExecute follows the selected item.
                    _openAppointment = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "MakeAppointmentView",
                            Size = new Size(624, 468),
                            Title = Resources.Label_SelectAppointmentDate,
                            OpenModal = true,
                            CanClose = true,
                            CanExecute = CanOpenAppointment,
                            Callback = MakeAppointmentCallback
                        }));
                }
                return _openAppointment;
            }
        }

        /// <summary>
        /// Acts only when the dialog returns true with an item view model as payload; a cancelled
        /// dialog changes nothing.
        /// </summary>
        private async void MakeAppointmentCallback(ChildWindowResult result)
        {
            if (result.Result == true && result.Payload is WorklistItemViewModel)
            {
                try
                {
                    IsBusy = true;
                    var wl = (result.Payload as WorklistItemViewModel)!;
                    // The payload item is refreshed without being awaited, so IsBusy is cleared in
                    // finally before the new data arrives.
                    RefreshWorkList(wl);
                    RefreshScheduleViewRange(_range);
                    ExecuteOnUIThread(() =>
                    {
                        this.RaisePropertyChanged(nameof(SelectedWorklist));
                        PatientArriveCommand.RaiseCanExecuteChanged();
                        MakeAppointmentCommand.RaiseCanExecuteChanged();
                        CancelAppointmentCommand.RaiseCanExecuteChanged();
                    },
                        DispatcherPriority.ApplicationIdle);
                }
                catch (Exception ex)
                {
                    ShowErrorNotification(ex);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Cache for FastCreateCommand, filled on first read.
        /// </summary>
        private RelayCommand? _newPatient;


        /// <summary>
        /// CanExecute reads EnableWorklistFastCreation each time it is queried, so toggling the
        /// setting takes effect at the next re-query.
        /// </summary>
        public RelayCommand FastCreateCommand
        {
            get
            {
                if (_newPatient == null)
                {
                    _newPatient = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "QuickCreatPatientView",
                            Size = new Size(800, 600),
                            Title = Resources.Title_ChildWindow_Create_Paitent,
                            Callback = PatientCreated,
                            CanExecute = () => _configuration.GetValue<bool>("EnableWorklistFastCreation")

                        }));
                }
                return _newPatient;
            }
        }

        /// <summary>
        /// Each flag reads configuration on every get; only the first four are re-raised by
        /// _configuration_Changed.
        /// </summary>
        public bool ShowFastCreate => _configuration.GetValue<bool>($"EnableWorklistFastCreation");
        public bool ShowNewAppointment => _configuration.GetValue<bool>($"EnableNewAppointment");
        public bool ShowHISCalling => _configuration.GetValue<bool>($"EnableCalling");
        public bool ShowSearchFromHIS => _configuration.GetValue<bool>($"EnableSearchHIS");
        public bool ShowUSView => _configuration.GetValue<bool>($"EnableUSView");

        /// <summary>
        /// Handles two payload kinds from the quick-create dialog: a Patient creates a new exam
        /// that is marked arrived and then opens the viewer, and a Worklist only offers to open the
        /// viewer after the user confirms.
        /// </summary>
        private async void PatientCreated(ChildWindowResult obj)
        {
            if (obj.Result == true && obj.Payload is Patient p)
            {
                {
                    // The exam is filled in locally and sent once to Create; the list picks it up
                    // through a server notification or the next reload.
                    var wl = new Worklist();

                    wl.PatientId = p.ID;
                    // A quick-created exam starts and arrives at the same UTC instant, and is
                    // marked arrived and active at once.
                    var now = (DateTimeOffset.UtcNow);
                    wl.TimeArrival = now;
                    wl.TimeBegin = now;
                    wl.IsArrived = true;
                    wl.Active = true;

                    // A configured device serial takes precedence. Otherwise all active devices
                    // are joined with commas, for example "SN1,SN2".
                    var deviceSN = _configuration.GetStringValue($"WorklistFastCreation.TargetDevice");
                    if (!string.IsNullOrEmpty(deviceSN))
                    {
                        wl.TargetDevice = deviceSN;
                    }
                    else
                    {
                        // If no configured serial exists and no devices are loaded, TargetDevice
                        // stays unset.
                        if (Devices is not null)
                        {
                            if (Devices.Any(d => d.Active == true))
                            {
                                var sb = new StringBuilder();
                                // Devices already holds only active devices, so this filter keeps
                                // the same set; with serials A and B the builder holds "A,B," and
                                // TrimEnd removes the final comma to give "A,B".
                                foreach (var d in Devices.Where(d => d.Active == true))
                                {
                                    sb.Append(d.SerialNumber);
                                    sb.Append(',');
                                }
                                wl.TargetDevice = sb.ToString().TrimEnd(',');
                            }
                        }
                    }

                    // ContinueWith consumes any fault, so the await never throws. Both
                    // notifications are raised from the continuation's thread.
                    await _worklistService.Create(wl)
                        .ContinueWith(t =>
                        {
                            // t.Exception is the AggregateException that wraps the failure from
                            // Create.
                            if (t.IsFaulted)
                            {
                                ShowErrorNotification(t.Exception);
                                return;
                            }

                            // The two-argument notification carries only the last name and fixed
                            // text.
                            ShowNotification(NotificationType.Information, "[" + p.LastName + "]预约创建成功！");
                        });

                    // The viewer opens after the create call finishes, whether or not creation
                    // succeeded.
                    if (p is not null && ShowUSView)
                    {
                        // A second null check on p; the pattern match above has already ensured
                        // that p is not null.
                        StartUSView(p);
                    }
                }
            }
            else if (obj.Result == true)
            {
                // Reached for a confirmed dialog whose payload is not a Patient; only a Worklist
                // with a patient, and only with the viewer enabled, gets the OK/Cancel question.
                if (obj.Payload is Worklist wl)
                {
                    if (wl.Patient is not null && ShowUSView)
                    {
                        if (CustomMessageBox.Show("选择确认开起超声引导。", "是否开起超声引导", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            StartUSView(wl.Patient);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Launches the external ultrasound viewer for one patient, passing the patient details and
        /// a new storage folder on the command line. Any failure, including killing the old
        /// processes, ends in an error message and no launch.
        /// </summary>
        private void StartUSView(Patient p)
        {
            try
            {
                // Running viewer processes are killed first, so only one viewer instance is ever
                // open.
                foreach (var process in (from pr in Process.GetProcesses() where pr.ProcessName == "Telvevan.FSConnect.US" select pr))
                {
                    process.Kill();
                }
                StringBuilder file = new();
                // The path is built as the Programs special folder, then "\TELVEVAN\", then the
                // .appref-ms file name.
                file.Append(System.Environment.GetFolderPath(Environment.SpecialFolder.Programs));
                file.Append(@"\");
                file.Append(@"TELVEVAN");
                file.Append(@"\");
                // The viewer is launched through its ClickOnce application reference under the
                // Start Menu programs folder.
                file.Append(@"Telvevan.FSConnect.US.appref-ms");

                var command = file.ToString();
                // Arguments are pipe-separated: name|gender|birth date|pid|folder, quoted as the one
                // argument the viewer reads. Spaces are removed from the name, so "Ann Lee" becomes
                // "AnnLee"; the folder path keeps its own.
                var args = @$"{p.FullName?.Replace(" ", "")}|{ParseGender(p.Gender)}|{p.DateOfBirth?.ToString("yyyy-MM-dd")}|{ParsePid(p)}|{ParseFolder(p)}";
                // For example, a patient "Ann Lee" with Gender F, no birth date, Code "P1" and no
                // DICOM UID gives "AnnLee|0||P1|" followed by the folder path. The whole string is
                // wrapped in one pair of double quotes.
                Process.Start(command, "\"" + args + "\"");

            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Returns the identifier placed in the fourth field of the viewer arguments.
        /// </summary>
        private string ParsePid(Patient p)
        {
            // The DICOM patient UID is preferred, then the patient code. If neither is set, the
            // field is left empty.
            if (!string.IsNullOrEmpty(p.DicomPatientUid))
            {
                return $"{p.DicomPatientUid}";
            }
            else if (!string.IsNullOrEmpty(p.Code))
            {
                return $"{p.Code}";
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The patient ID is formatted with interpolation, so a null ID gives an empty string, null
        /// is returned and the last argument field is empty. Each launch creates a timestamped
        /// subfolder; two launches within the same second reuse it, because creating an existing
        /// subdirectory does not fail.
        /// </summary>
        private string ParseFolder(Patient p)
        {
            var directory = this._container.Resolve<IWorkspace>().GetFolder("us");
            var id = $"{p.ID}";
            if (!string.IsNullOrEmpty(id))
            {

                // A new folder us\<patient ID>\<yyyyMMdd_HHmmss> is created on every launch.
                return directory.CreateSubdirectory(id).CreateSubdirectory(DateTime.Now.ToString("yyyyMMdd_HHmmss")).FullName;
            }
            return null;
        }

        /// <summary>
        /// Maps the patient gender to the viewer's second argument field.
        /// </summary>
        private string ParseGender(Gender? gender)
        {
            switch (gender)
            {
                // The viewer expects "1" for male and "0" for female. An unknown or null gender is
                // passed as empty.
                case Gender.M:
                    return "1";
                case Gender.F:
                    return "0";

                default:
                    return "";

            }
        }

        /// <summary>
        /// Cache for NewAppointmentCommand, filled on first read.
        /// </summary>
        private RelayCommand? _newAppointment;

        /// <summary>
        /// MakeAppointmentCommand is enabled only when an exam is selected and the item allows a
        /// new appointment.
        /// </summary>
        private bool CanOpenAppointment()
        {
            return SelectedWorklist?.CanMakeAppointment() ?? false;
        }

        /// <summary>
        /// No callback is set, so closing this dialog starts no refresh here; list changes come
        /// from the notification handler or a manual refresh. Recheck opens this dialog with a
        /// Recheck operation code.
        /// </summary>
        public RelayCommand NewAppointmentCommand
        {
            get
            {
                if (_newAppointment == null)
                {
                    _newAppointment = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "NewAppointmentView",
                            Size = new Size(800, 630),
                            Title = Resources.Worklist_Action_NewAppointment,
                            OpenModal = true,
                            CanClose = true,
                            CanExecute = () => _configuration.GetValue<bool>("EnableNewAppointment")

                        }));
                }
                return _newAppointment;
            }
        }

        private RelayCommand? _editAppointment;

        /// <summary>
        /// Shares the NewAppointmentView with NewAppointmentCommand but sets no CanExecute;
        /// PatientArrive and EditWorklist pass it an item and operation code as a tuple.
        /// </summary>
        public RelayCommand EditAppointmentCommand
        {
            get
            {
                if (_editAppointment == null)
                {
                    _editAppointment = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "NewAppointmentView",
                            Size = new Size(800, 630),
                            Title = Resources.Worklist_Action_EditAppointment,
                            OpenModal = true,
                            CanClose = true,
                            Callback = (result) =>
                            {
                                // The list reloads whenever the dialog closes, whatever its
                                // result.
                                RefreshWorkLists();
                            }
                        }));
                }
                return _editAppointment;
            }
        }



        /// <summary>
        /// Created in the constructor and bound by the schedule to report its visible range.
        /// </summary>
        public RelayCommand<object> VisibleRangeChangedCommand
        {
            get;
            set;
        }
        /// <summary>
        /// The last visible range the schedule reported; null until the view first reports one.
        /// </summary>
        private DateSpan? _range;
        /// <summary>
        /// Rebuilds Appointments for a visible range. Callers other than the view command pass
        /// _range, so they reuse the stored range.
        /// </summary>
        private async void RefreshScheduleViewRange(object parameter)
        {
            // The range is stored before the early returns, so later callers that pass _range
            // reuse the last visible range.
            _range = parameter as DateSpan;

            // Until Load has started fetching devices, no schedule is built.
            if (getDevices is null)
            {
                return;
            }

            // Devices are awaited, because ToAppointment and ShowInScheduleView read Devices.
            await getDevices;

            // Checked after the device wait, so a range that was cleared meanwhile, or a lost
            // connection, stops the reload.
            if (_range is null || !IsConnected)
            {
                return;
            }

            // Busy is set only when a query actually runs.
            IsBusy = true;
            try
            {
                // This queries by begin time with no status filter. Status and device are filtered
                // on the client.
                var worklists = await _worklistService.GetByRangeTimeBegin(_range.Start.ToUniversalTime(), _range.End.ToUniversalTime(), null);
                // A null result sets Appointments to null directly, while a non-null result is
                // assigned through the UI thread at idle priority.
                if (worklists is not null)
                {
                    var query = worklists.Where(w => ShowInScheduleView(w));

                    ExecuteOnUIThread(() =>
                    {
                        // The query is lazy, so filtering and appointment building run on the UI
                        // thread inside this callback.
                        Appointments = new ObservableCollection<ExamAppointment>(ToAppointment(query));
                    },
                        DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    Appointments = null;
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Needs a begin time, status In, and a TargetDevice equal to an active device's serial
        /// number; before Devices is loaded, the Any result is null, so the exam is not shown.
        /// </summary>
        private bool ShowInScheduleView(Worklist w)
        {
            // Only exams whose TargetDevice equals one active device's serial number exactly are
            // shown in the schedule.
            return w.TimeBegin is not null && w.Status == WorklistStatus.In && Devices?.Any(d => d.SerialNumber == w.TargetDevice) == true;
        }

        /// <summary>
        /// Created in the constructor; opens the edit dialog for the selected exam.
        /// </summary>
        public RelayCommand EditWorklistCommand { get; set; }
        /// <summary>
        /// Refreshes the selected exam first so the edit dialog starts from current data; the
        /// dialog's callback reloads the whole list when it closes.
        /// </summary>
        private async void EditWorklist()
        {
            if (SelectedWorklist is not null)
            {
                var wl = await SelectedWorklist.Refresh();
                if (wl is not null)
                {
                    EditAppointmentCommand?.Execute(Tuple.Create(wl, (int)EditAppointmentView.OperationType.Amend));
                }
            }
        }


        /// <summary>
        /// Backing field for PatientUid; the text the user typed for HIS search.
        /// </summary>
        private string? _patientID;
        /// <summary>
        /// The setter raises notifications on every assignment, even when the value is unchanged.
        /// </summary>
        public string? PatientUid
        {
            get { return _patientID; }
            set
            {
                _patientID = value;
                RaisePropertyChanged(nameof(PatientUid));
                // A non-empty PatientUid switches the screen to HIS search mode, which disables
                // filter-driven reloads.
                RaisePropertyChanged(nameof(IsSearchEnabled));
                SearchCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True while no patient UID is entered, meaning filter changes may reload the list.
        /// </summary>
        public bool IsSearchEnabled => string.IsNullOrEmpty(PatientUid);

        private RelayCommand? _searchCmd;
        /// <summary>
        /// Created on first read; the PatientUid setter reads it, so typing creates it if the view
        /// has not.
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                if (_searchCmd == null)
                {
                    _searchCmd = new RelayCommand(Search, CanSearch, false);
                }
                return _searchCmd;
            }
        }
        /// <summary>
        /// Search is enabled only when a patient UID is entered, the opposite of IsSearchEnabled.
        /// </summary>
        private bool CanSearch()
        {
            return !string.IsNullOrEmpty(PatientUid);
        }

        /// <summary>
        /// Replaces the list with HIS results for PatientUid, in the order returned.
        /// </summary>
        private async void Search()
        {
            try
            {
                IsBusy = true;
                var listWL = await _worklistService.QueryHIS(PatientUid);
                if (listWL != null)
                {

                    // An empty but non-null result gives a count of 0, an empty list, and the
                    // "found" message formatted with 0.
                    int count = listWL.Count();
                    // HIS results replace the list as returned, without the status or time
                    // filters.
                    this.Worklists = new ObservableCollection<WorklistItemViewModel>(ToWorklistViewModel(listWL));

                    ShowNotification(NotificationType.Information, string.Format(Resources.Message_PatientInfo_Found, count));
                }
                else
                {
                    ShowNotification(NotificationType.Information, Resources.Message_PatientInfo_NotFound);
                }

            }
            catch (Exception exc)
            {
                ShowErrorMessage(exc);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private RelayCommand? _callingCmd;

        public RelayCommand CallingCommand
        {
            get
            {
                if (_callingCmd == null)
                {
                    _callingCmd = new RelayCommand(Calling, CanCalling, false);
                }
                return _callingCmd;
            }
        }

        /// <summary>
        /// Only a selection is required here; a selected exam without a patient passes this check
        /// and fails inside Calling.
        /// </summary>
        private bool CanCalling()
        {
            return SelectedWorklist != null;
        }

        /// <summary>
        /// Builds a CallingItem from the selected exam, its patient and the calling configuration,
        /// optionally renders the content as a template, and queues it.
        /// </summary>
        private void Calling()
        {
            try
            {
                string? worklistUid = SelectedWorklist?.Uid;
                Patient? patient = SelectedWorklist?.Patient;
                // Either setting may be missing; a null content is queued as null and skips
                // template rendering.
                string? contenten = _configuration.GetStringValue("CallingContent");
                string? location = _configuration.GetStringValue("CallingLocation");
                string? checkinNo = SelectedWorklist?.CheckinNo;
                CallingItem item = new CallingItem();
                // A null patient throws here. The catch only logs it and shows no notification.
                item.Name = patient!.LastName;
                item.Code = patient.Code;
                item.Content = contenten;
                item.Location = location;
                item.WorklistUid = worklistUid;
                item.TimeStamp = DateTimeOffset.Now;
                item.Contact = GetPhoneTail(patient.Contact);
                item.CheckinNo = checkinNo;
                // The content is rendered as a DotLiquid template only when it contains "{{".
                // Template variables refer to CallingItem property names.
                if (contenten != null && contenten.Contains("{{"))
                {
                    item.Content = ParseDotLiquidData(contenten, item);
                }
                // The success notification follows Queue directly, so a Queue exception skips it
                // and is only logged by the catch.
                _hisCallingService.Queue(item);
                ShowNotification(NotificationType.Information, "叫号信息发送成功。");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Cache for USViewCommand, filled on first read.
        /// </summary>
        private RelayCommand? _USViewCommand;
        public RelayCommand USViewCommand
        {
            get
            {
                if (_USViewCommand == null)
                {
                    _USViewCommand = new RelayCommand(USView, CanUSView, false);
                }
                return _USViewCommand;
            }
        }

        /// <summary>
        /// Only a selection is required; USView itself skips an exam without a patient.
        /// </summary>
        private bool CanUSView()
        {
            return SelectedWorklist != null;
        }


        /// <summary>
        /// Opens the viewer for the selected exam's patient, after StartUSView has killed any
        /// running viewer.
        /// </summary>
        private void USView()
        {
            if (SelectedWorklist is not null)
            {
                if (SelectedWorklist.Patient is not null)
                {
                    StartUSView(SelectedWorklist.Patient);
                }
            }
        }

        /// <summary>
        /// Null or empty input is returned as it is.
        /// </summary>
        private string? GetPhoneTail(string? contact)
        {
            if (!string.IsNullOrEmpty(contact))
            {
                if (contact.Length >= 4)
                {
                    // Only the last four characters are kept, each preceded by a space:
                    // "13800001234" gives " 1 2 3 4". A value shorter than four characters is
                    // returned unchanged.
                    string tail = contact.Substring(contact.Length - 4, 4);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < tail.Length; i++)
                    {
                        sb.Append(" ");
                        sb.Append(tail[i]);
                    }
                    return sb.ToString();
                }
            }
            return contact;
        }

        /// <summary>
        /// The template is parsed anew on each call, and the item's properties are exposed to it as
        /// a hash.
        /// </summary>
        private static string ParseDotLiquidData(string src, object data)
        {
            DotLiquid.Template temp = DotLiquid.Template.Parse(src);
            return temp.Render(DotLiquid.Hash.FromAnonymousObject(data));
        }
    }
}
