/*
 * Backs the desktop main window, acting as both its view model and the single view container that
 * child views report to. The constructor resolves module views from the service container and
 * files each into a named region list. It also wires handlers for scanner, web client, server,
 * notification and user events, and starts a five-second timer that polls the server for disk
 * usage. Once the child window service reports ready, the login window opens and the service
 * connect, disconnect and user status handlers are attached; these open the activation and network
 * windows and refresh the status-bar texts. Notifications added to the shared collection are
 * removed again after a short delay on the stored dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Modularity;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Desktop.BarCodeScanner;
using Telvevan.FibroViewLite.Desktop.View;
using Telvevan.FSConnect.DataManagement.View;
using Telvevan.FSConnect.Localization;
using Garvoza.FSConnect.LogManagementModule;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    /// <summary>
    /// Several pieces of state are shared between handlers: _isLoginView gates the network window
    /// and the language bar, _activationWindowOpened keeps a second activation window from opening,
    /// and IsServerConnected decides which status-bar texts are produced.
    /// </summary>
    public class MainViewModel : ViewModelBase, IViewContainer
    {
        #region Properties

        /// <summary>
        /// The setter raises change notification only when the reference differs. The constructor
        /// may assign this property twice: first the directly resolved log view, then a named
        /// module view. Each distinct assignment notifies.
        /// </summary>
        public IView LogManagementView
        {
            get { return logMgrView; }
            set
            {
                if (logMgrView != value)
                {
                    logMgrView = value;
                    RaisePropertyChanged(nameof(LogManagementView));
                }
            }
        }

        /// <summary>
        /// Unlike most view properties here, this setter raises change notification on every
        /// assignment, even when the same view is set again. The constructor can replace it with a
        /// named module view.
        /// </summary>
        public IView DataManagementView
        {
            get { return _dataManagementView; }
            set
            {
                _dataManagementView = value;
                RaisePropertyChanged(nameof(DataManagementView));
            }
        }

        /// <summary>
        /// Like DataManagementView, this setter notifies on every assignment without comparing with
        /// the current view.
        /// </summary>
        public IView DataStatisticsView
        {
            get { return _dataStatisticsView; }
            set
            {
                _dataStatisticsView = value;
                RaisePropertyChanged(nameof(DataStatisticsView));
            }
        }

        public IView DeviceManagementView
        {
            get { return _deviceMgrView; }
            set
            {
                if (_deviceMgrView != value)
                {
                    _deviceMgrView = value;
                    RaisePropertyChanged(nameof(DeviceManagementView));
                }
            }
        }

        /// <summary>
        /// Calling counts as enabled only when the general "EnableCalling" flag and the
        /// "EnableClientCalling" flag are both true; either one false gives false.
        /// </summary>
        public bool IsClientCallingEnabled()
        {
            bool enabled = _configuration.GetValue<bool>("EnableCalling");
            bool clientEnabled = _configuration.GetValue<bool>("EnableClientCalling");
            return enabled && clientEnabled;
        }

        /// <summary>
        /// The flag is cleared and saved locally first, then pushed to the configuration service.
        /// Because the method is async void, callers cannot await it. Any exception, including one
        /// from the remote call after the local save has already happened, is only logged, so the
        /// local value can be false while the service keeps its previous one.
        /// </summary>
        public async void DisableClientCalling()
        {
            try
            {
                _configuration.SetValue<bool>("EnableClientCalling", false);
                _configuration.Save();
                await _configService.SetBool("EnableClientCalling", false);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// The EDC view is reloaded with the given address only when it is a BrowserView; any other
        /// view type, or no view at all, leaves it untouched.
        /// </summary>
        public void RefreshEDC(string url)
        {
            if (EDCView is BrowserView)
            {
                ((BrowserView)EDCView).Refresh(url);
            }
        }

        public IView DictionaryManagementView
        {
            get { return _dictionaryMgrView; }
            set
            {
                if (_dictionaryMgrView != value)
                {
                    _dictionaryMgrView = value;
                    RaisePropertyChanged(nameof(DictionaryManagementView));
                }
            }
        }

        public IView WorklistView
        {
            get { return _worklistView; }
            set
            {
                if (_worklistView != value)
                {
                    _worklistView = value;
                    RaisePropertyChanged(nameof(WorklistView));
                }
            }
        }

        public IView EDCView
        {
            get { return _edcView; }
            set
            {
                if (_edcView != value)
                {
                    _edcView = value;
                    RaisePropertyChanged(nameof(EDCView));
                }
            }
        }

        public IView ClinicalStudyView
        {
            get { return _clinicalStudyView; }
            set
            {
                if (_clinicalStudyView != value)
                {
                    _clinicalStudyView = value;
                    RaisePropertyChanged(nameof(ClinicalStudyView));
                }
            }
        }

        public IView EditPatientView
        {
            get { return _editPatientView; }
            set
            {
                if (_editPatientView != value)
                {
                    _editPatientView = value;
                    RaisePropertyChanged(nameof(EditPatientView));
                }
            }
        }

        /// <summary>
        /// if can open fileFileData
        /// </summary>
        bool _canDropFile;
        /// <summary>
        /// True while files may be dropped onto the window. A successful login sets it, logout
        /// clears it, and UploadFile clears it for the duration of an upload and sets it again
        /// afterwards.
        /// </summary>
        public bool CanDropFile
        {
            get { return _canDropFile; }
            set
            {
                if (_canDropFile != value)
                {
                    _canDropFile = value;
                    RaisePropertyChanged(nameof(CanDropFile));
                }
            }
        }

        /// <summary>
        /// Read from configuration on every get; no change notification is ever raised for it.
        /// </summary>
        public string AppName
        {
            get { return _configuration.GetStringValue("AppName"); }
        }
        string _drviceName = null;
        /// <summary>
        /// Filled by the disk timer from the server's DiskName value.
        /// </summary>
        public string DrviceName
        {
            get { return _drviceName; }
            set
            {
                _drviceName = value;
                RaisePropertyChanged(nameof(DrviceName));
            }
        }
        string _DiskSpace = null;
        /// <summary>
        /// Filled by the disk timer from the server's DiskSpace text, exactly as the server sends
        /// it.
        /// </summary>
        public string DiskSpace
        {
            get { return _DiskSpace; }
            set
            {
                _DiskSpace = value;
                RaisePropertyChanged(nameof(DiskSpace));
            }
        }
        double percentage = 0;
        /// <summary>
        /// Filled by the disk timer from the server's Percentage value; the setter notifies on
        /// every tick, even when the value is unchanged.
        /// </summary>
        public double Percentage
        {
            get { return percentage; }
            set
            {
                percentage = value;
                RaisePropertyChanged(nameof(Percentage));
            }
        }

        /// <summary>
        /// Resolved once in the constructor and, unlike the views, not registered in any region.
        /// </summary>
        public DashboardViewModel DashboardViewModel { get; set; }
        public IView ExamReportDetailView { get; set; }

        public IChildWindowService ChildWindowService
        {
            get { return _childWindowService; }
            set
            {
                _childWindowService = value;
                OnPropertyChanged("ChildWindowService");
            }
        }
        #endregion
        #region regions

        /// <summary>
        /// Backing list for Notifications. ShowNotification adds entries; AutoRemove and
        /// RemoveNotification take them out by ID.
        /// </summary>
        ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();
        /// <summary>
        /// Maps a region name to its views in registration order. AddView fills it, and ActiveView
        /// reads it to switch IsActive on the views' data contexts.
        /// </summary>
        IDictionary<string, IList<IView>> _regions = new Dictionary<string, IList<IView>>();

        #endregion

        #region Private fields
        BarCodeScannerService _scannerService;
        private IView logMgrView;
        private IView _dataManagementView;
        private IView _dataStatisticsView;
        IView _deviceMgrView;
        IView _dictionaryMgrView;
        IView _worklistView;
        IView _edcView;
        IView _clinicalStudyView;
        IView _editPatientView;
        bool _isServerConnected;
        ActivationInfo _activationInfo;
        IWebClient _webClient;
        IChildWindowService _childWindowService;
        IExamService _examService;
        IConfigurationService _configService;
        ILanguageManager _langManager;
        IUserManager _userManager;
        INotificationService _notification;
        DispatcherTimer dispatcherTimer;
        ChildWindowCommand _settingChildWindowCommand;
        ChildWindowCommand _networkWindowCommand;
        /// <summary>
        /// Set after the activation window is opened from the ServiceConnected handler and cleared
        /// by that window's callback. Repeated connect events while the window is up therefore
        /// don't open it again.
        /// </summary>
        bool _activationWindowOpened;
        ChildWindowCommand _activationChildWindowCommand;
        ChildWindowCommand _loginChildWindowCommand;
        ICommand _logoutCommand;
        ICommand _closeCommand;
        /// <summary>
        /// True from the moment OpenLoginCommand is read until the login window's callback runs.
        /// While true, a disconnect does not open the network window, and ShowLanguageBar returns
        /// true.
        /// </summary>
        bool _isLoginView;
        string _statusBarMessage;
        string _serverConnectStatusMessage;
        string _activationStatusMessage;
        ChildWindowCommand _clinicalWindowCommand;
        IView _connectivityView;
        IView _messageMgrView;
        IView _messageTemplateMgrView;
        #endregion
        #region constructor

        /// <summary>
        /// Registration order matters: views added to a region first come first in its list. Named
        /// module views are resolved after the built-in ones and may replace the log and data view
        /// properties.
        /// </summary>
        public MainViewModel(IServiceContainer scope, IChildWindowService childWindowService)
            : base(scope)
        {
            //Add modules view to their regions            
            ExamReportDetailView = _container.Resolve<ExamReportDetailView>();
            // Added first, so it heads the Main region list ahead of the worklist and patient
            // views.
            AddView(REGION_MAIN, ExamReportDetailView);

            DashboardViewModel = _container.Resolve<DashboardViewModel>();

            WorklistView = _container.Resolve<WorklistView>();
            AddView(REGION_MAIN, WorklistView);

            EditPatientView = _container.Resolve<PatientManagementView>();
            AddView(REGION_MAIN, EditPatientView);

            // The dictionary view goes straight into the Configuration region, which is then
            // shared with the optional device, log and data module views.
            DictionaryManagementView = _container.Resolve<FSConnect.DictionaryManagement.DictionaryManagementView>();

            AddView(REGION_CONFIGURATION, DictionaryManagementView);

            // The directly resolved log view is placed in its own LogMagr region. A later named
            // module view may replace the property while this one stays registered there.
            LogManagementView = _container.Resolve<LogManagementView>();
            AddView(REGION_LogMagr, LogManagementView);

            // Both data views share the DataManagement region, which SelectedDataManagementView
            // and SelectedMainView toggle.
            DataManagementView = _container.Resolve<DataManagementView>();
            DataStatisticsView = _container.Resolve<DataStatisticsView>();

            AddView(REGION_DataMagr, DataManagementView);
            AddView(REGION_DataMagr, DataStatisticsView);

            _examService = _container.Resolve<IExamService>();
            _childWindowService = _container.Resolve<IChildWindowService>();
            //Service provider
            _serviceManager = _container.Resolve<IServiceManager>();
            //my language
            _langManager = _container.Resolve<ILanguageManager>();
            // The display language is read once at start. Choosing another one later goes through
            // OnDisplayLanguageChanged and a restart, not a live switch.
            DisplayLanguage = _configuration.GetEnumValue<Language>("DisplayLanguage");

            // Read once here; Init uses it to decide whether the main window loses its chrome.
            IsTabletMode = _configuration.GetValue<bool>("TabletMode");
            //connectivity module
            _userManager = _container.Resolve<IUserManager>();
            //config servcie
            _configService = scope.Resolve<IConfigurationService>();
            // Replaces the configuration reference with the one from this scope. Every later
            // configuration read and save in this class goes through this instance.
            _configuration = scope.Resolve<IConfiguration>();
            // The login window and service watching wait for this event because both need the
            // child window service to show windows.
            _childWindowService.Ready += ChildWindowService_Ready;

            _webClient = _container.Resolve<IWebClient>();
            // A rejected request from the web client is routed into logout, which brings the login
            // window back.
            _webClient.UnauthorizeAccessEvent += WebClient_UnauthorizeAccessEvent;

            _serviceManager.Activated += ServiceManager_Activated;

            _notification = _container.Resolve<INotificationService>();
            _notification.OnServerEventArrived += OnServerEventArrived;

            // Barcode scanner
            _scannerService = _container.Resolve<BarCodeScannerService>();
            _scannerService.ScanDataReceived += ScannerService_ScanDataReceived;

            //Connectivity Management Module
            IView view;
            // Optional module views are looked up by registered name. A name that isn't registered
            // is skipped, so each region holds only the modules that are present.
            if(_container.TryResolveNamed<IView>("ConnectivityModuleConnectivityManagementView",out view))
            {
                ConnectivityManagementView =view;
                AddView(REGION_CONNECTIVITY, ConnectivityManagementView);
            }
            if (_container.TryResolveNamed<IView>("ConnectivityModuleMessageManagementView", out view))
            {
                MessageManagementView = view;
                AddView(REGION_CONNECTIVITY, MessageManagementView);
            }
            if (_container.TryResolveNamed<IView>("ConnectivityModuleMessageTemplateManagementView", out view))
            {
                MessageTemplateManagementView = view;
                AddView(REGION_CONNECTIVITY, MessageTemplateManagementView);
            }


            if (_container.TryResolveNamed<IView>("DeviceManagementModuleDeviceManagementView", out view))
            {
                DeviceManagementView = view;
                AddView(REGION_CONFIGURATION, DeviceManagementView);
            }
            // When this named view exists, it replaces LogManagementView and is added to the
            // Configuration region. The view resolved earlier stays in the LogMagr list.
            if (_container.TryResolveNamed<IView>("LogManagementModuleDeviceManagementView", out view))
            {
                LogManagementView = view;
                AddView(REGION_CONFIGURATION, LogManagementView);
            }
            // When this named view exists, it replaces DataManagementView and is added to
            // Configuration. The view resolved earlier stays in the DataManagement region.
            if (_container.TryResolveNamed<IView>("DataManagementModuleDataManagementView", out view))
            {
                DataManagementView = view;
                AddView(REGION_CONFIGURATION, DataManagementView);
            }
            // When this named view exists, it likewise replaces DataStatisticsView and is added to
            // Configuration, while the earlier view stays in the DataManagement region.
            if (_container.TryResolveNamed<IView>("DataManagementModuleDataStatisticsView", out view))
            {
                DataStatisticsView = view;
                AddView(REGION_CONFIGURATION, DataStatisticsView);
            }
            if (_container.TryResolveNamed<IView>("ClinicalResearchModuleClinicStudyView", out view))
            {
                ClinicalStudyView = view;
                AddView(REGION_MAIN, ClinicalStudyView);
            }
            //Clinical Research
            if (_container.TryResolveNamed<IView>("ClinicalResearchModuleEDCView", out view))
            {
                EDCView = view;
                AddView(REGION_MAIN, EDCView);
            }

            // Login and logout only toggle CanDropFile here; the login window itself is driven by
            // OpenLoginCommand and LogoutCommand.
            _userManager.LoginSuccessedEvent += UserManager_LoginSuccessedEvent;
            _userManager.LogoutSuccessedEvent += UserManager_LogoutSuccessedEvent;

            // The timer ticks on the dispatcher of the thread that creates it, so the disk
            // properties are set on that thread. It starts immediately and polls every five
            // seconds for the life of the view model.
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = TimeSpan.FromSeconds(5);
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();
        }
        #endregion
        /// <summary>
        /// The tick handler is async void and the timer does not wait for it. If the server is
        /// slower than five seconds, several disk requests can be in flight at once, and the last
        /// one to finish sets the figures.
        /// </summary>
        private async void DispatcherTimer_Tick(object sender, EventArgs e)
        {

            try
            {
                // Trailing slashes are trimmed from the endpoint so exactly one slash joins it to
                // the path; for example, endpoint "srv/" and path "disk" give "srv/disk". If the
                // endpoint setting is null, ?. yields null and the URL becomes "/" followed by the
                // path.
                string DiskUrl = _configuration.GetValue<string>("Server.EndPoint")?.TrimEnd('/') + "/" + _configuration.GetStringValue("OtherSetting.Server.DiskUrl");
                var disk = await _webClient.Post<FSConnect.ServerManagementModule.Http.DiskInfo>(DiskUrl);
                // A missing response or an empty Value leaves the previous disk figures on screen.
                if (disk == null || disk.Value == null)
                {
                    return;
                }
                DiskSpace = disk.Value.DiskSpace;
                DrviceName = disk.Value.DiskName;
                Percentage = disk.Value.Percentage;
            }
            catch (Exception ex)
            {
                // Any failure, including a bad URL or an unreachable server, is shown as an error
                // message on every tick where it happens.
                ShowErrorMessage(ex);
            }
        }
        /// <summary>
        /// Each scan builds a fresh command for the registration window. ReuseWindowIfOpened lets a
        /// scan that arrives while that window is already open go to the existing window instead of
        /// a new one; the callback does nothing.
        /// </summary>
        private void ScannerService_ScanDataReceived(object sender, ScanDataReceivedEventArgs e)
        {
            var cmd = _container.Resolve<ChildWindowCommand>(
                new NamedParameter("options", new OpenWindowOptions
                {
                    FullScreen = false,
                    View = "MainDesktopModuleRegistrationView",
                    Size = new Size(600, 360),
                    Title = string.Empty,
                    OpenModal = true,
                    CanClose = true,
                    Callback = (r) =>
                    {

                    },
                    ReuseWindowIfOpened = true
                }));

            // Scan events may arrive off the UI thread, so the command runs there, with the
            // scanned content as its parameter.
            ExecuteOnUIThread(() =>
            {
                cmd.Execute(e.Content);
            });

        }

        void UserManager_LoginSuccessedEvent(UserInfo userinfo)
        {
            CanDropFile = true;
        }

        void UserManager_LogoutSuccessedEvent(UserInfo obj)
        {
            CanDropFile = false;
        }
        /// <summary>
        /// Only the two backup events produce a notification; every other server event type is
        /// ignored.
        /// </summary>
        private void OnServerEventArrived(object sender, ServerEventArgs e)
        {
            switch (e.EventType)
            {
                case ServerEventType.DataBackupStarted:
                    ShowNotification(NotificationType.Information, Resources.Main_Message_DateBaseBcakuping);
                    break;
                case ServerEventType.DataBackupCompleted:
                    ShowNotification(NotificationType.Information, Resources.Main_Message_dataBaseBackupComplete);
                    break;
            }
        }

        /// <summary>
        /// Every view resolves to this same container. Each call replaces Dispatcher with a wrapper
        /// around the given object's dispatcher, so the last view to look it up decides which
        /// dispatcher AutoRemove posts to; a null object gives a wrapper around null.
        /// </summary>
        protected override IViewContainer FindViewContainer(DependencyObject obj)
        {
            //there is only one viewcontainer
            Dispatcher = new DispatcherWrapper(obj?.Dispatcher);
            return this;
        }

        /// <summary>
        /// The new activation info is stored before the status text is rebuilt from it.
        /// </summary>
        private void ServiceManager_Activated(object sender, ActivationEventArgs e)
        {
            ActivationInfo = e.ActivationInfo;
            RefreshActivationInfo();
        }

        void WebClient_UnauthorizeAccessEvent()
        {
            //relogin
            LogoutCommand?.Execute(null);
        }

        /// <summary>
        /// Reading OpenLoginCommand sets _isLoginView before the service handlers exist, so a
        /// disconnect that arrives while login is shown does not open the network window.
        /// </summary>
        async void ChildWindowService_Ready(object sender, EventArgs e)
        {
            OpenLoginCommand?.Execute(State_Login);

            _log.Info("start to Watch Service Status on MainView ChildWindowService is ready.");
            // WatchServiceStatus only attaches handlers. Each Ready event adds another full set,
            // so each later connect or disconnect runs once per set.
            await WatchServiceStatus();

        }

        public string VersionString
        {
            get { return GetDeploymentVersion(); }
        }

        public string LoginInfo
        {
            get { return GetLoginInfo(); }
        }

        /// <summary>
        /// The command is created on first read and reused afterwards, so every open uses the same
        /// options.
        /// </summary>
        public ICommand OpenSettingCommand
        {
            get
            {
                if (_settingChildWindowCommand == null)
                {
                    _settingChildWindowCommand = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "SettingView",
                            Size = new Size(1020, 620),
                            Title = Resources.MainWindow_Button_Setting,
                            OpenModal = true,
                            CanClose = true
                        }));
                }
                return _settingChildWindowCommand;
            }
        }

        /// <summary>
        /// The network window cannot be closed by the user. A true result from it opens the login
        /// window again.
        /// </summary>
        public ICommand OpenNetworkViewCommand
        {
            get
            {
                if (_networkWindowCommand == null)
                {
                    _networkWindowCommand = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "NetworkView",
                            Size = new Size(600, 360),
                            OpenModal = true,
                            CanClose = false,
                            Callback = (r) =>
                            {
                                if (r.Result == true)
                                {
                                    OpenLoginCommand.Execute(State_Login);
                                }
                            }

                        }));
                }
                return _networkWindowCommand;
            }
        }
        /// <summary>
        /// The command is cached like the others; its callback clears _activationWindowOpened when
        /// the window closes, so the next failed activation check can open it again.
        /// </summary>
        public ICommand OpenActivationCommand
        {
            get
            {
                if (_activationChildWindowCommand == null)
                {
                    _activationChildWindowCommand = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "ActivationView",
                            Size = new Size(600, 360),
                            Title = Resources.Title_ChildWindow_Activation_Wizard,
                            OpenModal = true,
                            CanClose = true,
                            Callback = (r) =>
                            {
                                _activationWindowOpened = false;

                            }
                        }));
                }
                return _activationChildWindowCommand;
            }
        }
        const string State_Login = "Login";
        /// <summary>
        /// Reading this property sets _isLoginView and raises ShowLanguageBar on every read, not
        /// only when the command runs. Even the ?. null checks in LogoutCommand and
        /// ChildWindowService_Ready count as reads.
        /// </summary>
        public ICommand OpenLoginCommand
        {
            get
            {
                if (_loginChildWindowCommand == null)
                {
                    _loginChildWindowCommand = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            FullScreen = true,
                            View = "LoginView",
                            Size = new Size(600, 360),
                            Title = string.Empty,
                            OpenModal = true,
                            CanClose = false,
                            Callback = (r) =>
                            {
                                // Runs when the login window closes: the flag is cleared and
                                // LoginInfo and ShowLanguageBar are refreshed, so the status texts
                                // show the new user and the language bar hides.
                                _isLoginView = false;
                                RaisePropertyChanged("LoginInfo");
                                RaisePropertyChanged("ShowLanguageBar");
                            }

                        }));
                }
                _isLoginView = true;
                RaisePropertyChanged("ShowLanguageBar");
                return _loginChildWindowCommand;
            }
        }

        /// <summary>
        /// The login window is opened before Logout is called, so the window and _isLoginView are
        /// already in place when the logout event clears CanDropFile.
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                if (_logoutCommand == null)
                {
                    _logoutCommand = new RelayCommand(() =>
                    {
                        OpenLoginCommand?.Execute(State_Login);
                        _userManager.Logout();
                    });
                }
                return _logoutCommand;
            }
        }

        /// <summary>
        /// The command is cached; executing it asks for confirmation before the application shuts
        /// down.
        /// </summary>
        public ICommand CloseWindowCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(CloseWindow);
                }
                return _closeCommand;
            }
        }

        const string REGION_CONFIGURATION = "Configuration";
        const string REGION_CONNECTIVITY = "Connectivity";
        const string REGION_MAIN = "Main";
        const string REGION_LogMagr = "LogMagr";
        const string REGION_DataMagr = "DataManagement";


        /// <summary>
        /// Shutdown happens only after an explicit Yes; No or closing the box keeps the application
        /// running.
        /// </summary>
        private void CloseWindow()
        {
            if (CustomMessageBox.Show(Resources.ConfirmCloseWindow, Resources.UserConfirm, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ExecuteOnUIThread(Close);
            }
        }

        private void Close()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Change notification is raised only on a real change. The disconnect and connect handlers
        /// set it before UpdateStatusBar reads it.
        /// </summary>
        public bool IsServerConnected
        {
            get { return _isServerConnected; }
            set
            {
                if (_isServerConnected != value)
                {
                    _isServerConnected = value;
                    OnPropertyChanged("IsServerConnected");
                }
            }
        }
        /// <summary>
        /// 激活信息
        /// </summary>
        public ActivationInfo ActivationInfo
        {
            get { return _activationInfo; }
            set
            {
                if (_activationInfo != value)
                {
                    _activationInfo = value;
                    OnPropertyChanged("ActivationInfo");
                }
            }
        }

        /// <summary>
        /// Despite the Task signature, nothing here is awaited; the method only subscribes three
        /// handlers and returns at once.
        /// </summary>
        private async Task WatchServiceStatus()
        {
            _serviceManager.ServiceDisconnected += (s, a) =>
             {
                 // The flag is cleared before UpdateStatusBar runs, so both status tasks see the
                 // disconnected state.
                 IsServerConnected = false;
                 ShowMessage(Resources.Message_Service_Disconnected);
                 UpdateStatusBar();

                 ExecuteOnUIThread(() =>
                 {
                     // While the login window is shown, a disconnect does not open the network
                     // window.
                     if (!_isLoginView)
                     {
                         OpenNetworkViewCommand?.Execute(this);
                     }
                 });
             };
            // The handler is an async lambda; activation is queried again on every connect.
            _serviceManager.ServiceConnected += async (s, a) =>
             {
                 IsServerConnected = true;
                 var activationInfo = await _serviceManager.GetActivationInfoAsync();
                 // Comparing with != true treats missing activation info the same as not
                 // activated.
                 if (activationInfo?.IsActivated != true)
                 {
                     ExecuteOnUIThread(() =>
                     {
                         if (!_activationWindowOpened)
                         {
                             // The flag is set after Execute, on the UI thread, and is cleared
                             // only by the activation window's callback.
                             OpenActivationCommand?.Execute(@"QueryActivationInfoOnOpen");
                             _activationWindowOpened = true;
                         }
                     });
                 }
                 else
                 {
                     // The status bar is refreshed only when activated. While activation is
                     // pending, the previous texts stay.
                     UpdateStatusBar();
                 }
             };
            _userManager.StatusChagned += (s, e) =>
              {
                  // Only a status change to Logon refreshes the status bar; lock and logout
                  // changes do not.
                  if (_userManager?.CurrentUser?.Status == UserStatus.Logon)
                  {
                      UpdateStatusBar();
                  }
              };
        }

        /// <summary>
        /// Built from the current user. For example, UserName "admin" and RoleName "Operator" with
        /// status Logon give "admin(Operator) " followed by the logged-on text. Any other status,
        /// or no user at all, gives the not-logged-in text, or an empty string if that resource is
        /// missing.
        /// </summary>
        private string GetLoginInfo()
        {
            switch (_userManager?.CurrentUser?.Status)
            {
                case UserStatus.Logon:
                    return _userManager?.CurrentUser?.UserName + "(" + _userManager?.CurrentUser?.RoleName + ") " + Resources.LoginView_Status_Logon;
                case UserStatus.Locked:
                    return _userManager?.CurrentUser?.UserName + "(" + _userManager?.CurrentUser?.RoleName + ") " + Resources.LoginView_Status_Locked;
            }
            return Resources.LoginView_Status_NotLogin ?? string.Empty;
        }

        /// <summary>
        /// A network-deployed application reports its deployment version; otherwise the executing
        /// assembly's version is used. Either way the result is "v" followed by the version.
        /// </summary>
        private static string GetDeploymentVersion()
        {
            var ver = System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed
              ? System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion
              : System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            return string.Format("v{0}", ver);
        }

        public string StatusBarMessage
        {
            get { return _statusBarMessage; }
            set
            {
                if (_statusBarMessage != value)
                {
                    _statusBarMessage = value;
                    RaisePropertyChanged("StatusBarMessage");
                }
            }
        }
        public string ServerConnectStatusMessage
        {
            get { return _serverConnectStatusMessage; }
            set
            {
                if (_serverConnectStatusMessage != value)
                {
                    _serverConnectStatusMessage = value;
                    RaisePropertyChanged("ServerConnectStatusMessage");
                }
            }
        }
        public string ActivationStatusMessage
        {
            get { return _activationStatusMessage; }
            set
            {
                if (_activationStatusMessage != value)
                {
                    _activationStatusMessage = value;
                    RaisePropertyChanged("ActivationStatusMessage");
                }
            }
        }

        void SetServerConnectStatusMessage(string m)
        {
            this.ServerConnectStatusMessage = m;
        }


        /// <summary>
        /// Starts two independent background tasks, so their UI updates can land in either order.
        /// The first builds the shared-folder text, the second the connection text.
        /// </summary>
        private void UpdateStatusBar()
        {
            ExecuteOnBackgroudThread(async () =>
            {
                try
                {
                    string text = string.Empty;

                    if (IsServerConnected)
                    {
                        string sharefolder = await GetShareFolderInfo();

                        // An empty share-folder name ends the task early and leaves
                        // StatusBarMessage as it was.
                        if (string.IsNullOrEmpty(sharefolder))
                        {
                            return;
                        }

                        text = Resources.MainWindow_Label_ShareFolder + " " + sharefolder;


                    }
                    else
                    {
                        // When disconnected, the share-folder text is cleared.
                        text = string.Empty;
                    }
                    _log.Debug(text);
                    ExecuteOnUIThread((string m) =>
                    {
                        StatusBarMessage = m;
                    }, text);


                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });
            ExecuteOnBackgroudThread(async () =>
            {
                try
                {


                    string text = string.Empty;

                    if (IsServerConnected)
                    {
                        // When connected, the text names the endpoint in parentheses after the
                        // connected label.
                        text = Resources.Server_Connect_Status_Connected + "(" + _serviceManager.GetServiceEndpoint() + ")";
                    }
                    else
                    {
                        text = Resources.Server_Connect_Status_Disconnected ?? string.Empty;
                    }
                    ExecuteOnUIThread((string m) =>
                    {
                        ServerConnectStatusMessage = m;
                    }, text);


                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            });

        }

        /// <summary>
        /// Built by plain concatenation. A null ActivationInfo or License leaves the issued-to part
        /// empty and ends the text with "()".
        /// </summary>
        private void RefreshActivationInfo()
        {
            string text = Resources.Label_Activation_Status + Resources.Activation_Item_IssueTo
                + ActivationInfo?.License?.IssueTo
                + "(" + ActivationInfo?.License?.FibroScanDevices + ")";

            ExecuteOnUIThread((string m) =>
            {
                ActivationStatusMessage = m;
            }, text);
        }

        /// <summary>
        /// The result is read through dynamic binding. If it is null or has no Name member, a
        /// binder exception is thrown, which UpdateStatusBar's catch logs.
        /// </summary>
        private async Task<string> GetShareFolderInfo()
        {
            return ((dynamic)await _configService.GetInfo("share")).Name;
        }



        public void Close(bool? result)
        {
        }

        public ObservableCollection<Notification> Notifications
        {
            get { return _notifications; }
            set { _notifications = value; }
        }

        /// <summary>
        /// The notification is added to the shared collection, and its removal is scheduled without
        /// awaiting. The ID is returned so callers can remove it earlier through
        /// RemoveNotification.
        /// </summary>
        int IViewContainer.ShowNotification(NotificationType type, string title, string content)
        {
            var notification = new Notification(this, type, title, content);
            Notifications.Add(notification);
            AutoRemove(notification).Forget();
            return notification.ID;
        }
        /// <summary>
        /// Error notifications stay five seconds and all others two. The removal is then posted to
        /// the stored Dispatcher at Background priority, so FindViewContainer must have set
        /// Dispatcher before the delay ends.
        /// </summary>
        private async Task AutoRemove(Notification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }

            if (notification.Type == NotificationType.Error)
            {
                await Task.Delay(5000);
            }
            else
            {
                await Task.Delay(2000);
            }
            // Removal goes by ID, so a notification that was already removed by hand is simply not
            // found.
            await Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action<Notification>((n) => { RemoveNotification(n.ID); }), notification);
        }

        /// <summary>
        /// An unknown ID is ignored; otherwise the first notification with that ID is removed.
        /// </summary>
        public void RemoveNotification(int id)
        {
            Notification noti = Notifications.FirstOrDefault(n => n.ID == id);
            if (noti != null)
            {
                Notifications.Remove(noti);
            }
        }

        /// <summary>
        /// Cached like the other window commands; its callback does nothing.
        /// </summary>
        public ICommand OpenClinicalCommand
        {
            get
            {
                if (_clinicalWindowCommand == null)
                {
                    _clinicalWindowCommand = _container.Resolve<ChildWindowCommand>(
                        new NamedParameter("options", new OpenWindowOptions
                        {
                            View = "ClinicalResearchModuleClinicalResearchView",
                            Size = new Size(1024, 600),
                            Title = Resources.Title_ChildWindow_Clinical_Research,
                            OpenModal = true,
                            CanClose = true,
                            Callback = (r) =>
                            {

                            }
                        }));
                }
                return _clinicalWindowCommand;
            }
        }

        #region Connectivity Module

        public IView ConnectivityManagementView
        {
            get { return _connectivityView; }
            set
            {
                if (_connectivityView != value)
                {
                    _connectivityView = value;
                    RaisePropertyChanged(nameof(ConnectivityManagementView));
                }
            }
        }
        public IView MessageManagementView
        {
            get { return _messageMgrView; }
            set
            {
                if (_messageMgrView != value)
                {
                    _messageMgrView = value;
                    RaisePropertyChanged(nameof(MessageManagementView));
                }
            }
        }
        public IView MessageTemplateManagementView
        {
            get { return _messageTemplateMgrView; }
            set
            {
                if (_messageTemplateMgrView != value)
                {
                    _messageTemplateMgrView = value;
                    RaisePropertyChanged(nameof(MessageTemplateManagementView));
                }
            }
        }

        public object Payload { get; set; }

        public string Title { get; set; }
        public IDispatcher Dispatcher { get; private set; }
        #endregion
        #region  Language 
        object _selectedConfigurationView;
        object _selectedDataManagementView;
        object _selectedConnectivityView;

        object _selectedMainView;
        bool _isTabletMode;

        /// <summary>
        /// Choosing a configuration tab makes the matching view's data context active and every
        /// other one in that region inactive.
        /// </summary>
        public object SelectedConfigurationView
        {
            get { return _selectedConfigurationView; }
            set
            {
                if (_selectedConfigurationView != value)
                {
                    _selectedConfigurationView = value;
                    ActiveView(REGION_CONFIGURATION, _selectedConfigurationView as IActiveAware);
                    RaisePropertyChanged(nameof(SelectedConfigurationView));
                }
            }
        }

        /// <summary>
        /// Same pattern as SelectedConfigurationView, applied to the DataManagement region.
        /// </summary>
        public object SelectedDataManagementView
        {
            get
            {
                return _selectedDataManagementView;
            }
            set
            {
                if (_selectedDataManagementView != value)
                {
                    _selectedDataManagementView = value;
                    ActiveView(REGION_DataMagr, _selectedDataManagementView as IActiveAware);
                    RaisePropertyChanged(nameof(SelectedDataManagementView));
                }
            }
        }

        /// <summary>
        /// Same pattern, applied to the Connectivity region.
        /// </summary>
        public object SelectedConnectivityView
        {
            get { return _selectedConnectivityView; }
            set
            {
                if (_selectedConnectivityView != value)
                {
                    _selectedConnectivityView = value;
                    ActiveView(REGION_CONNECTIVITY, _selectedConnectivityView as IActiveAware);
                    RaisePropertyChanged(nameof(SelectedConnectivityView));
                }
            }
        }

        /// <summary>
        /// The same selection is applied to both the Main and DataManagement regions. Data views
        /// whose data context is not the selected object are deactivated, so switching main tabs
        /// turns them off.
        /// </summary>
        public object SelectedMainView
        {
            get { return _selectedMainView; }
            set
            {
                if (_selectedMainView != value)
                {
                    _selectedMainView = value;
                    ActiveView(REGION_MAIN, _selectedMainView as IActiveAware);
                    ActiveView(REGION_DataMagr, _selectedMainView as IActiveAware);
                    RaisePropertyChanged(nameof(SelectedMainView));
                }
            }
        }

        /// <summary>
        /// Set once from configuration in the constructor. The setter notifies on every assignment,
        /// but Init reads it only when the view is initialised.
        /// </summary>
        public bool IsTabletMode
        {
            get { return _isTabletMode; }
            set
            {
                _isTabletMode = value;
                RaisePropertyChanged("IsTabletMode");
            }
        }

        /// <summary>
        /// Each read creates a new command instance.
        /// </summary>
        public ICommand SelectedLanguageChangedCommand
        {
            get { return new RelayCommand(OnDisplayLanguageChanged); }
        }

        /// <summary>
        /// The language bar is shown only while the login window is up.
        /// </summary>
        public bool ShowLanguageBar
        {
            get { return _isLoginView; }
        }

        public Language DisplayLanguage
        {
            get { return _displayLanguage; }
            set
            {
                if (_displayLanguage != value)
                {
                    _displayLanguage = value;
                    RaisePropertyChanged(nameof(DisplayLanguage));
                }
            }
        }
        Language _displayLanguage;


        IEnumerable<Telerik.Windows.Data.EnumMemberViewModel> _displayLanguages;
        /// <summary>
        /// Built once from the Language enum and cached for later reads.
        /// </summary>
        public IEnumerable<Telerik.Windows.Data.EnumMemberViewModel> DisplayLanguages
        {
            get
            {
                if (_displayLanguages == null)
                {
                    _displayLanguages = Telerik.Windows.Data.EnumDataSource.FromType<Language>();
                }
                return _displayLanguages;
            }
        }

        /// <summary>
        /// True when the saved language differs from the one the language manager is running;
        /// OnDisplayLanguageChanged saves the new choice and restarts.
        /// </summary>
        public bool DisplayLanguageChanged
        {
            get
            {
                return _configuration?.GetEnumValue<Language>("DisplayLanguage") != _langManager.CurrentLanguage;
            }
        }

        /// <summary>
        /// The prompt is looked up in the chosen language's culture, so the user reads it in the
        /// language they just picked. The choice is then saved and the application restarted.
        /// </summary>
        private void OnDisplayLanguageChanged()
        {
            var lang = this.DisplayLanguage;

            var culture = _langManager.GetCulture(lang);

            var msg = Resources.ResourceManager.GetString("Message_RestartToChangeLanguage", culture);
            var caption = Resources.ResourceManager.GetString("Watermark_SelectDisplayLanguage", culture);
            CustomMessageBox.Show(msg, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            // Saved before the restart so the new instance reads the chosen language in its
            // constructor.
            _configuration.SetValue<string>("DisplayLanguage", lang.ToString());
            _configuration.Save();
            // Restart starts a new instance, and the WPF shutdown that follows ends this one.
            System.Windows.Forms.Application.Restart();
            Application.Current.Shutdown();
        }

        #endregion

        #region Activities

        /// <summary>
        /// For each view in the region, only a data context that implements IActiveAware is
        /// touched: the one equal to activeAware is made active and every other is made inactive. A
        /// null activeAware deactivates all of them, and an unknown region does nothing.
        /// </summary>
        private void ActiveView(string region, IActiveAware activeAware)
        {
            IList<IView> views;
            if (_regions.TryGetValue(region, out views))
            {
                foreach (var item in views)
                {
                    IActiveAware activeItem = item.DataContext as IActiveAware;

                    if (activeItem != null)
                    {
                        if (activeItem != activeAware)
                        {
                            activeItem.IsActive = false;
                        }
                        else
                        {
                            activeAware.IsActive = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first use of a region creates its empty list and then recurses once to add the view.
        /// Nothing stops the same view from being added twice.
        /// </summary>
        private void AddView(string region, IView view)
        {
            IList<IView> views;
            if (_regions.TryGetValue(region, out views))
            {
                views.Add(view);
            }
            else
            {
                _regions.Add(region, new List<IView>());
                AddView(region, view);
            }
        }

        #endregion
        #region Drag file
        /// <summary>
        /// Only .fibx and .fibx2 files are uploaded, with extensions compared regardless of case.
        /// For example, "a.fibx", "notes.txt" and "b.FIBX2" give two uploads, and the text file is
        /// skipped silently.
        /// </summary>
        public async Task UploadFile(string[] files)
        {
            try
            {
                IsBusy = true;
                // File dropping is blocked while uploads run, and the finally block turns it back
                // on whatever the outcome.
                CanDropFile = false;

                BusyContent = Resources.Label_UploadingExamFile;

                int uploaded = 0;

                foreach (string file in files)
                {
                    string ext = Path.GetExtension(file);
                    if (string.Equals(".fibx", ext, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(".fibx2", ext, StringComparison.OrdinalIgnoreCase))
                    {
                        object ret = await _examService.UploadExamFile(file);
                        // Only a boxed true counts as a success; false, null or any other returned
                        // value is not counted.
                        if (object.Equals(true, ret))
                        {
                            uploaded++;
                        }
                    }
                }

                // The success notice appears only if at least one upload returned true. An
                // exception stops the loop, so files after the failing one are not tried.
                if (uploaded > 0)
                {
                    ShowNotification(NotificationType.Information, Resources.Label_UploadExamFileSuccess);
                }
            }
            catch (Exception ex)
            {
                ShowErrorNotification(ex);
            }
            finally
            {
                IsBusy = false;
                CanDropFile = true;
            }
        }

        #endregion

        #region 界面模式
        /// <summary>
        /// In tablet mode a view that is a Window loses its title bar and border; any other view is
        /// left as the base class set it up.
        /// </summary>
        public override void Init(IView view)
        {
            base.Init(view);
            if (IsTabletMode)
            {
                Window w = view as Window;
                if (w != null)
                {
                    w.WindowStyle = WindowStyle.None;
                }

            }
        }
        #endregion
    }
}
