/*
 * View model for the exam report screen. It loads exams for a chosen date filter or a name/code
 * search, keeps one exam selected, and shows that exam's report through Telerik Reporting using a
 * UriReportSource built from configuration. In real-time mode, exam-change notifications insert,
 * update or reselect exams. Saving writes the exam first, then the linked worklist and the
 * patient; publishing saves pending edits, renders PDF or JPEG bytes and sends them to the exam
 * service, and recall reverses that. Comments can be produced by a Lua script run against the
 * selected exam and a comment dictionary that a timer reloads every five seconds, while per-view
 * settings live on a cloned configuration (_copy).
 */
namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using Telvevan.FibroViewLite.Client;
    using Telerik.Reporting;
    using Telvevan.Core.Presentation;
    using System.Linq;
    using Telvevan.Core.Data;
    using System.Threading.Tasks;
    using Telvevan.Core;
    using Telvevan.Core.Enums;
    using System.Threading;
    using Telerik.Reporting.Processing;
    using System.IO;
    using System.Collections;
    using Telvevan.Core.Modularity;
    using System.Windows;
    using System.Diagnostics;
    using System.Linq.Expressions;
    using Telerik.ReportViewer.Common;
    using System.Text;
    using System.Windows.Threading;
    using Telvevan.QRCode;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using Telvevan.FSConnect.Localization;
    using Telerik.ReportViewer.Wpf;
    using Telvevan.FibroViewLite.Plugin;
    using System.Globalization;
    using Forms = System.Windows.Forms;
    using System.Collections.Generic;
    using System.Reflection;
    using Telvevan.Scores;

    public class ExamReportDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Opens the bind-patient window for the selected exam through OnAssignPatient.
        /// OnCanAssignPatient enables it whenever an exam is selected, and SelectedExam's setter
        /// re-evaluates it on every change.
        /// </summary>
        public Telvevan.Core.Presentation.RelayCommand AssignPatientCommand { get; } 
        #region Fields
        /// <summary>
        /// Dictionary ID passed to TryGetExternalIDFromDisplayValue when UpdateWorklist maps a
        /// department name (apply or exam department) to its external code.
        /// </summary>
        private const int DeptDicId = 2;
        /// <summary>
        /// Dictionary ID passed to TryGetExternalIDFromDisplayValue when UpdateWorklist maps the
        /// operator or referring physician name to an external number.
        /// </summary>
        private const int UserDicId = 4;
        private ExamViewModel _selectedExam;
        /// <summary>
        /// Backing field of HandledExam, the list's selection. Drill-down navigation sets it to
        /// null directly, so the list deselects without the setter changing SelectedExam.
        /// </summary>
        private ExamViewModel _handledExam;
        private ObservableCollection<ExamViewModel> _exams = new ObservableCollection<ExamViewModel>();        
        private ReportSource _reportSource;
        /// <summary>
        /// SetValue records here, under the calling property's name, that a view setting was
        /// written. The entry is created on first write and set to true again afterwards.
        /// </summary>
        private readonly IDictionary<string, bool> _dirtyCheck = new Dictionary<string, bool>();
        /// <summary>
        /// Comment text produced by AutoCreateComment. It stays here until OnSaveExecuteInternal
        /// copies it into the exam whose UID is held in newCommentExamUID.
        /// </summary>
        private string newComment = string.Empty;
        private string newCommentExamUID;
        /// <summary>
        /// File streams that CreateStream opens during JPEG rendering. CloseStreams closes and
        /// empties the list before GetReport reads the rendered file.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// UID of the last Assigned or Published notification handled. When Plugin.AutoPublish is
        /// on, a repeat notification for the same UID is ignored, so one assignment does not
        /// trigger two publishes.
        /// </summary>
        private string lastExamUID = string.Empty;
        private IUserManager _userManager;
        /// <summary>
        /// Filled by LoadActivationInfo at login and by the service manager's Activated event.
        /// OnExamChanged drops every notification unless IsActivated is true, and NewExamArrived
        /// checks the device serial against it.
        /// </summary>
        private ActivationInfo _activationInfo;
        /// <summary>
        /// Backing field of PrevExamTime. The HasPrev getter writes it as a side effect.
        /// </summary>
        public DateTimeOffset? _prevExamTime;

        /// <summary>
        /// Backing field of NextExamTime. The HasNext getter writes it as a side effect.
        /// </summary>
        public DateTimeOffset? _nextExamTime;
        /// <summary>
        /// Configuration keys whose addition or change makes Configuration_Changed rebuild the
        /// report source of the selected exam once, after all changed keys have been examined.
        /// </summary>
        private string[] _refreshAffected = new string[] { "Report", "Institution", "InstitutionImagePath", "ReportTitle", "ReportTemplate", "Url", "QRCodeVersion", "ImageSignature", "ReportSignature" };
        private static readonly string LuaScript = "local result=\"\";\r\nlocal e = 0;\r\nlocal cap =0;\r\nif exam and Comments then  --判断exam和Commentss 是否为空\r\n\tif exam.Stiffness and exam.Stiffness~='-' then --判断E值是否为空\r\n\t\t e =clr.System.Convert.ToDouble( exam.Stiffness);--将E值转换成double类型，此处是调用C#的方法\r\n\t\t\tif e>=7.3 and e<=9.7 then\r\n\t\t\t\tresult = Comments[0];\r\n\t\t\tend\r\n\t\t\tif e>= 9.8 and e<= 12.4 then\r\n\t\t\t\tresult = Comments[1];\r\n\t\t\tend\r\n\t\t\tif e>=12.5 and e<= 17.5 then\r\n\t\t\t\tresult = Comments[2];\r\n\t\t\tend\r\n\t\t\tif e>17.5 then\r\n\t\t\t\tresult =Comments[3];\r\n\t\t\tend\r\n\telse\r\n\t\tresult =result..'\\r\\n'..\"E值为空\";\r\n\tend\r\n\t\r\n\tif exam.CAP and exam.CAP~='-' then --判断CAP值是否为空和-\r\n\t\t cap =clr.System.Convert.ToDouble( exam.CAP);\r\n\t\tif\tcap>=239 and cap<=259 then\r\n\t\t\tresult = result..Comments[4];\r\n\t\tend\r\n\t\tif cap>=260 and cap<=292 then\r\n\t\t\tresult =result..Comments[5];\r\n\t\tend\r\n\t\tif cap >292 then \r\n\t\t\tresult =result..Comments[6];\r\n\t\tend\r\n\telse \r\n\t\tresult = result..'\\r\\n'..\"CAP为空\";\r\n\t\r\n\tend\r\n\t\r\n\tif exam.CAP and exam.CAP~=nil and exam.Stiffness and exam.Stiffness~='-' and e<7.3 and cap<239 then\r\n\t\tresult =Comments[7];\r\n\tend\r\n\treturn result;\r\nend";
        #endregion
        private IExamService _examService;
        private IWorklistService _worklistSvc;
        private IPatientService _patientService;
        private IQRCodeService<Telvevan.QRCode.Message> _qrCode;
        /// <summary>
        /// Clone of the shared configuration, taken in the constructor and taken again when
        /// ExamViewSetting changes. The visibility properties read and write through it,
        /// Plugin.AutoPublish is read from it, and the report template manager is resolved against
        /// it.
        /// </summary>
        private IConfiguration _copy;
        private IReportTemplateManager _reportTemplateManager;
        private IDictionaryItemService _dictionaryItemService;
        private string _satatusMessage;        
        /// <summary>
        /// Raw publish flag. SetReportStatusReleated, PublishInternal and RecallInternal set it,
        /// and the CanPublish getter also requires a selected exam.
        /// </summary>
        private bool _canPublish;
        /// <summary>
        /// Raw recall flag, kept as the opposite of _canPublish by every method that sets both.
        /// </summary>
        private bool _canRecall;
        private readonly ILanguageManager _langManager;
        private INotificationService _examNotification;
        private IPluginManager _pluginManager;
        private readonly IDictionaryService _dictService;
        private ZoomMode _zoomMode;
        private ObservableCollection<ExamFilter> _filters;
        private ExamFilter _selectedFilter;
        private const string DictionaryName = "CommentDictionary";
        /// <summary>
        /// Items of the dictionary named CommentDictionary. LoadCommentsAsync replaces this
        /// collection on the UI thread, and the Lua script indexes it from 0. It stays null until
        /// the first load, and until then OnCreateComments returns null.
        /// </summary>
        public ObservableCollection<DictionaryItem> Comments;
        /// <summary>
        /// Fires every 5000 ms on a thread-pool thread, as System.Timers.Timer does, and reloads
        /// Comments each time.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Set by OnExamChanged for a NewExam notification. The SelectedExam setter uses it to
        /// prepare one automatic comment for the next exam selected with an empty comment.
        /// SelectExam, OnCreateCommentsCommand and AutoCreateComment clear it.
        /// </summary>
        private bool isNewExam = false;

        /// <summary>
        /// Initializes a new instance of the exam report detail view model.
        /// </summary>
        public ExamReportDetailViewModel(IServiceContainer scope)
			: base(scope)
        {
            // The clone must exist before the template manager is resolved with it and before any
            // visibility property is bound.
            _copy = _configuration.Clone();
            _langManager = scope.Resolve<ILanguageManager>();
            _examService = _container.Resolve<IExamService>();
            _worklistSvc = _container.Resolve<IWorklistService>();
            _qrCode = _container.Resolve<IQRCodeService<Telvevan.QRCode.Message>>();
            _patientService = _container.Resolve<IPatientService>();
            _examNotification = _container.Resolve<INotificationService>();
            _pluginManager = _container.Resolve<IPluginManager>();
            _dictService = _container.Resolve<IDictionaryService>();
            // Started here, so comment dictionary queries begin before login and repeat every five
            // seconds for the life of this instance.
            _timer = new System.Timers.Timer(5000);
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();

            this.SaveCommand = new RelayCommand(
                this.OnSaveExecute,
                this.OnSaveCanExecute);

            this.SearchExamCommand =
                        new RelayCommand(this.OnSearchExam, this.OnCanSearchExam);

            this.RefreshCommand =
                new RelayCommand(this.OnRefresh, this.OnCanRefresh);
            this.AssignPatientCommand = new RelayCommand(this.OnAssignPatient, this.OnCanAssignPatient);

            this.ExportExamCommand = new RelayCommand(this.Export, this.CanExport);
            this.NavigateToPrevExamCommand = new RelayCommand(this.NavigateToPrevExam);
            this.NavigateToNextExamCommand = new RelayCommand(this.NavigateToNextExam);
            this.PublishCommand = new RelayCommand(this.Publish, this.CanPublish);
            this.DeleteCommand = new RelayCommand(this.Delete, this.CanDelete);
            this.RecallCommand = new RelayCommand(this.Recall, this.CanRecall);
            this.PickCommentsCommand = new RelayCommand(this.OpenCommentsPicker, this.CanPickComments);
            this.AutoCreateCommentsCommand = new RelayCommand<ExamViewModel>(t => this.OnCreateCommentsCommand(t));
            this.SelectExamCommand = new RelayCommand<ExamViewModel>(t => this.SelectExam(t));
                                     
            this._serviceManager = this._container.Resolve<IServiceManager>();
            // Exam changes pushed by the notification service enter through OnExamChanged, which
            // routes them by change type.
            this._examNotification.OnExamChanged += OnExamChanged;
            // Keeps _activationInfo current when activation happens after login, so later
            // notifications pass the activation check.
            this._serviceManager.Activated += (s, e) => _activationInfo = e.ActivationInfo;
            _configuration.Changed += Configuration_Changed;
            this._userManager = this._container.Resolve<IUserManager>();
            // After login, Login runs on a background thread and loads activation info, then
            // exams, then report templates.
            _userManager.LoginSuccessedEvent += userinfo =>
            {
                base.ExecuteOnBackgroudThread(() =>
                {
                    this.Login();
                });
            };
            // The template manager receives the cloned configuration through the named parameter
            // "conf", not the shared one.
            this._reportTemplateManager = scope.Resolve<IReportTemplateManager>(new NamedParameter("conf", _copy));
            this._reportTemplateManager.Changed += ReportTemplateManager_Changed;
            _dictionaryItemService = scope.Resolve<IDictionaryItemService>();
            // SelectedUSImages starts as the empty collection from its field initializer. It gets
            // its handler here, and the property setter moves the handler whenever the collection
            // is replaced.
            if(SelectedUSImages != null)
            SelectedUSImages.CollectionChanged += SelectedUSImages_CollectionChanged;
        }
        /// <summary>
        /// Target of SelectExamCommand. Assigning SelectedExam runs the full selection path:
        /// report, status flags, history chart and ultrasound folders. If the exam still has no
        /// comment, is not ValidationInProgress and EnableAutoCreatComment is on, a comment is
        /// generated and saved at once.
        /// </summary>
        private void SelectExam(ExamViewModel t)
        {
            SelectedExam = t;
            isNewExam = false;
            if (t == null) return;
            if (string.IsNullOrEmpty(SelectedExam?.Comments) && SelectedExam?.ReportStatus != ReportStatus.ValidationInProgress && EnableAutoCreatComment)
            {
                SelectedExam.Comments = OnCreateComments(t);
                // OnSaveExecute is async void and returns at its first await. IsSaveComment is
                // therefore set before the update finishes.
                OnSaveExecute();
                SelectedExam.IsSaveComment = true;
            }
        }
        /// <summary>
        /// Runs on a timer thread. LoadCommentsAsync catches its own errors, so nothing escapes
        /// this async void handler.
        /// </summary>
        private async void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            await LoadCommentsAsync();
        }

        /// <summary>
        /// Target of AutoCreateCommentsCommand. It selects the exam, then regenerates the comment
        /// and saves it, whatever the exam's current comment and whatever EnableAutoCreatComment
        /// says.
        /// </summary>
        private void OnCreateCommentsCommand(ExamViewModel examViewModel)
        {
            this.SelectedExam = examViewModel;
            isNewExam = false;
            
            this.SelectedExam.Comments = OnCreateComments(this.SelectedExam);
            OnSaveExecute();

        }

        /// <summary>
        /// Runs the comment script against one exam and returns the script's first return value as
        /// a string. It returns null when the exam is null, when Comments has not been loaded yet,
        /// when the script returns nil, or when any step throws; a throw is first shown as an error
        /// notification. The script file is read again on every call, so edits to it take effect
        /// the next time a comment is generated.
        /// </summary>
        private string OnCreateComments(ExamViewModel examViewModel)
        {
            try
            {
                if (examViewModel == null) return null;
                if (this.Comments == null)
                {
                    return null;
                }
                string luaScript = string.Empty;
                // The script folder sits beside the executing assembly. It is created if absent,
                // so the write below does not fail.
                var directory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LuaScripts");
                string filepath = Path.Combine(directory, "LuaCode.lua");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                this._log.Info("OnAutoCreatComments path is :" + filepath);
                if (File.Exists(filepath))
                {
                    luaScript = File.ReadAllText(filepath);
                }
                else
                {
                    // A missing file is created empty. The empty-script branch below then fills it
                    // with the default script.
                    var fs = File.Create(filepath);
                    fs.Close();
                }
                // Covers both a newly created file and one left blank. The user is told, and the
                // built-in script is used and saved back as UTF-8 for next time.
                if (luaScript == string.Empty)
                {
                    ShowMessage("Lua Script is null.");
                    luaScript = LuaScript;
                    File.WriteAllText(filepath, luaScript, Encoding.UTF8);
                }
                // A new Lua engine is created for each call and disposed when the call ends.
                // Nothing carries over between runs.
                using (var lua = new Neo.IronLua.Lua())
                {
                    var g = lua.CreateEnvironment();
                    // The script sees the exam view model as global exam and the comment
                    // collection as global Comments, and reads their members directly.
                    g["exam"] = examViewModel;
                    g["Comments"] = this.Comments;
                    var result = g.DoChunk(luaScript, "test.lua");
                    // result[0] holds the first value returned by the chunk, which is the default
                    // script's result string.
                    if (result[0] != null)
                        return result[0].ToString();
                    else
                        return null;
                }
              
            }
            catch (Exception ex)
            {
                this.ShowErrorNotification(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the comment dictionary by name. SingleOrDefault throws when more than one
        /// dictionary has that name, and the catch shows that error. A missing dictionary clears
        /// the current items rather than leaving stale ones.
        /// </summary>
        private async Task LoadCommentsAsync()
        {
            try
            {

                var dict = (await this._dictService.Query(d => d.Name == DictionaryName)).SingleOrDefault();
                if (dict != null)
                {
                    var dictItems = dict.Items;
                    // The items are copied into a new collection on the UI thread at
                    // ApplicationIdle, because bound collections must change on the dispatcher
                    // thread. A null item list becomes an empty collection.
                    this.ExecuteOnUIThread((items => this.Comments = new ObservableCollection<DictionaryItem>(items ?? Enumerable.Empty<DictionaryItem>())), dictItems, DispatcherPriority.ApplicationIdle);
                }
                else
                    this.ExecuteOnUIThread(() => Comments?.Clear(), DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ex);
            }
        }
        /// <summary>
        /// Every change to the checked images rewrites SelectedExam.USImages as the full paths
        /// joined with ';', for example "a.png;b.png" for two checked files. GetReportSource and
        /// LoadUSImagesDirs read that string back.
        /// </summary>
        private void SelectedUSImages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this._selectedUSImages != null)
            {
                var sb = new StringBuilder();
                foreach (var image in _selectedUSImages)
                {
                    sb.Append(image.FullName);
                    sb.Append(';');
                }
                this.SelectedExam.USImages = sb.ToString().TrimEnd(';');
            }
        }
        #region Properties
        /// <summary>
        /// Handler for the report viewer's export-end event. It names the exported document
        /// "name_code", with null parts left empty, so name X and code 7 give "X_7" and a missing
        /// code gives "X_".
        /// </summary>
        public void ExportEndCommand(object obj, ExportEndEventArgs args)
        {
            var pCode = string.Empty;
            var pName = string.Empty;

            if (SelectedExam.PatientCode != null)
            {
                pCode = SelectedExam.PatientCode;
            }
            if (SelectedExam.Name != null)
            {
                pName = SelectedExam.Name;
            }
            args.DocumentName = pName + "_" + pCode;
        }
        # region ExecViewConf
        /// <summary>
        /// The visibility properties below share one pattern. Each reads and writes the cloned
        /// configuration under its ExamViewSetting.Visibility key, SetValue marks the property in
        /// _dirtyCheck through CallerMemberName, and Configuration_Changed raises all ten when
        /// ExamViewSetting changes.
        /// </summary>
        public string OutPatientCodeVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.OutPatientCodeVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.OutPatientCodeVisibility", value);
                this.OnPropertyChanged("OutPatientCodeVisibility");
            }
        }
        public string InPatientCodeVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.InPatientCodeVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.InPatientCodeVisibility", value);
                this.OnPropertyChanged("InPatientCodeVisibility");
            }
        }
        public string BedCodeVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.BedCodeVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.BedCodeVisibility", value);
                this.OnPropertyChanged("BedCodeVisibility");
            }
        }
        public string IndicationVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.IndicationVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.IndicationVisibility", value);
                this.OnPropertyChanged("IndicationVisibility");
            }
        }
        public string ApplyDeptVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.ApplyDeptVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.ApplyDeptVisibility", value);
                this.OnPropertyChanged("ApplyDeptVisibility");
            }
        }
        public string ExamDeptVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.ExamDeptVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.ExamDeptVisibility", value);
                this.OnPropertyChanged("ExamDeptVisibility");
            }
        }
        public string ReferringPhysicianVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.ReferringPhysicianVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.ReferringPhysicianVisibility", value);
                this.OnPropertyChanged("ReferringPhysicianVisibility");
            }
        }
        public string OperatorVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.OperatorVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.OperatorVisibility", value);
                this.OnPropertyChanged("OperatorVisibility");
            }
        }
        public string CheckUpNoVisibility
        {
            get
            {
                return this.GetValue<string>("ExamViewSetting.Visibility.CheckUpNoVisibility");
            }
            set
            {
                this.SetValue("ExamViewSetting.Visibility.CheckUpNoVisibility", value);
                this.OnPropertyChanged("CheckUpNoVisibility");
            }
        }
        public string ASTVisibility
        {
            get
            {
                return GetValue<string>("ExamViewSetting.Visibility.ASTVisibility");
            }
            set
            {
                SetValue("ExamViewSetting.Visibility.ASTVisibility", value);
                OnPropertyChanged("ASTVisibility");
            }
        }
        /// <summary>
        /// Read from the cloned configuration. It gates automatic comment creation in SelectExam
        /// and AutoCreateComment, and CanCreat exposes its negation.
        /// </summary>
        public bool EnableAutoCreatComment
        {
            get
            {
                return GetValue<bool>("EnableAutoCreatComment");
            }
            set
            {
                SetValue("EnableAutoCreatComment", value);
                OnPropertyChanged("EnableAutoCreatComment");
            }
        }
        #endregion

        /// <summary>
        /// Any change in the template manager reloads the template list on a thread-pool thread
        /// through LoadReportTemplate.
        /// </summary>
        private void ReportTemplateManager_Changed(object sender, EventArgs e)
        {
            this.LoadReportTemplate();
        }
        private ObservableCollection<ReportTemplateModel> _reportTemplates;

        /// <summary>
        /// Replaced as a whole by LoadReportTemplate from a thread-pool thread. The setter raises a
        /// change only when a different instance is assigned.
        /// </summary>
        public ObservableCollection<ReportTemplateModel> ReportTemplates
        {
            get
            {
                return this._reportTemplates;
            }

            set
            {
                if (this._reportTemplates != value)
                {
                    _reportTemplates = value;
                    OnPropertyChanged("ReportTemplates");
                }
            }
        }

        /// <summary>
        /// Unlike the visibility properties, this reads and writes the shared configuration. When
        /// an exam is selected, the setter rebuilds the report source, so the viewer switches
        /// template at once.
        /// </summary>
        public string ReportTemplate
        {
            get { return this._configuration.GetValue<string>("ReportTemplate"); }
            set
            {
                this._configuration.SetValue("ReportTemplate", value);
                this.OnPropertyChanged("ReportTemplate");
                if (SelectedExam != null)
                    this.SetReportSource();
            }
        }
        #region EventHandlers
        /// <summary>
        /// Builds the filter list once. Selecting its first entry starts loading exams when the
        /// service is connected.
        /// </summary>
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            this.BuildFilterList();
        }
        /// <summary>
        /// Login awaits this before loading exams, so activation checks in OnExamChanged and
        /// NewExamArrived have data to work with.
        /// </summary>
        private async Task LoadActivationInfo()
        {
            _activationInfo = await this._serviceManager.GetActivationInfoAsync();
        }
        /// <summary>
        /// Entry point for pushed exam changes, declared async void as an event handler.
        /// Notifications are dropped with an error when the product is not activated, and dropped
        /// silently in search mode (IsRealTime false), because the list then holds search results.
        /// The worklist is attached to the exam before dispatching. Any failure is logged and shown
        /// as a short message on the UI thread instead of escaping the handler.
        /// </summary>
        private async void OnExamChanged(object sender, ExamEventArgs e)
        {
            try
            {
                if (this._activationInfo?.IsActivated != true)
                {
                    this.ShowErrorMessage(new Exception(Resources.Error_NotActivated));
                    return;
                }
                if (!this.IsRealTime)
                {
                    return;
                }
                var exam = e.ExamChange.Exam;
                if (exam != null)
                {
                    // The exam's worklist is loaded here so the handlers below receive a complete
                    // exam.
                    if (!string.IsNullOrEmpty(exam?.WorklistUid))
                    {
                        exam.Worklist = await _worklistSvc.GetById(exam.WorklistUid);
                    }
                }
                switch (e.ExamChange.Type)
                {
                    case ExamChange.ExamChangeType.NewExam:
                        // Set before the exam is inserted, so the next selection of an exam with
                        // an empty comment prepares an automatic comment in the SelectedExam
                        // setter.
                        isNewExam = true;
                        await this.NewExamArrived(exam);
                        break;
                    case ExamChange.ExamChangeType.NewMeasuremnts:
                        await this.ExamUpdateArrived(exam);
                        break;
                    case ExamChange.ExamChangeType.Assigned:
                        await this.ExamAssigned(e.ExamChange);
                        break;
                    case ExamChange.ExamChangeType.Published:
                        this.ExamReportPublished(e.ExamChange);
                        break;
                }

                // The export command is re-evaluated because the list may have gone from empty to
                // non-empty or changed otherwise.
                this.ExecuteOnUIThread(() =>
                {
                    this.ExportExamCommand.RaiseCanExecuteChanged();
                }, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                this.ExecuteOnUIThread(() =>
                {
                    this._messageService.ShowMessage(ex.Message, 2000, 80);
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Handles a report published elsewhere. Under AutoPublish, a repeat for the last handled
        /// UID is ignored. A message with the report URL appears only when the published exam is
        /// not the selected one, and its action passes the URL to OpenReport.
        /// </summary>
        private void ExamReportPublished(Core.Data.ExamChange change)
        {
            if (lastExamUID == change.ExamUID && _copy.GetValue<bool>("Plugin.AutoPublish"))
                return;
            this.lastExamUID = change.ExamUID;
            if (change.ExamUID != this.SelectedExam?.UID)
            {

                var url = change.ReportUrl;
                var msg = Resources.Message_Publish_Report + Environment.NewLine + url;

                this.ExecuteOnUIThread(() => this._messageService.ShowMessage(msg, new Action<object>(this.OpenReport), 2000, 80, url), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Handles an exam being bound to a patient. Exams not in the current list are ignored. The
        /// exam and patient are loaded when the notification lacks them, the list entry is updated,
        /// and the exam is reselected. With Plugin.AutoPublish on, Publish is passed as the
        /// callback, so the report is published right after its source is rebuilt.
        /// </summary>
        private async Task ExamAssigned(Core.Data.ExamChange change)
        {
            if (lastExamUID == change.ExamUID && _copy.GetValue<bool>("Plugin.AutoPublish"))
                return;
            this.lastExamUID = change.ExamUID;
            var examVm = this.Exams?.FirstOrDefault(ee => ee.UID == change.ExamUID);
            if (examVm == null)
                return;
            var exam = change.Exam;
            if (change.Exam == null)
                exam = await this._examService.GetById(change.ExamUID);
            var pat = exam?.Patient;
            if (change.PatientId != null)
            {
                if (exam?.Patient == null)
                    pat = await this._patientService.GetById(change.PatientId.ToString());
            }

            // This update and the reselection below are queued at the same dispatcher priority.
            // They run in the order queued, so the exam is selected after its data has been
            // updated.
            this.ExecuteOnUIThread((e, p) => examVm.Update(e, p), exam, pat, DispatcherPriority.ApplicationIdle);
            this.ExecuteOnUIThread(() =>
            {
                if (_copy.GetValue<bool>("Plugin.AutoPublish"))
                {
                    var vm = this.Exams?.Where(e => e.UID == change.ExamUID).FirstOrDefault();
                    SetSelectedExam(vm, Publish);
                }
                else
                {
                    var vm = this.Exams?.Where(e => e.UID == change.ExamUID).FirstOrDefault();
                    SetSelectedExam(vm);
                }

            }, DispatcherPriority.ApplicationIdle);
            // The notification uses the patient's full name, falling back to the exam's last name
            // followed by its first name with no separator.
            base.ShowNotification(NotificationType.Information, string.Format(Resources.Label_ExamAssigned, pat?.FullName ?? (exam.LastName + exam.FirstName)));
        }
        /// <summary>
        /// Handles new measurements for an exam already in the list by updating its view model in
        /// place on the UI thread. Exams not in the list are ignored. The patient is fetched only
        /// when the exam has a patient ID but no loaded patient.
        /// </summary>
        private async Task ExamUpdateArrived(Exam item)
        {
            var examVm = this.Exams?.FirstOrDefault(ee => ee.UID == item.ExamUID);
            if (examVm == null)
                return;
            var pat = item.Patient;
            if (!string.IsNullOrEmpty(item.PatientId))
            {
                if (item.Patient == null)
                    pat = await this._patientService.GetById(item.PatientId);
            }

            this.ExecuteOnUIThread((e, p) => examVm.Update(e, p), item, pat, DispatcherPriority.ApplicationIdle);

            base.ShowNotification(NotificationType.Information, string.Format(Resources.Label_ExamUpdate, pat?.FullName ?? (item.LastName + item.FirstName)));
        }
        /// <summary>
        /// Handles a new exam. Exams from a device whose serial is not licensed are rejected with a
        /// message. Accepted exams are inserted at index 0, which keeps the newest first, matching
        /// the descending ExamTime order used when lists are loaded.
        /// </summary>
        private async Task NewExamArrived(Exam item)
        {
            string msg;
            if (!this.CheckIfDeviceIsLicensed(item.DeviceSerialNumber, this._activationInfo, out msg))
            {
                this.ExecuteOnUIThread((m) => this._messageService.ShowMessage(m, 2000, 80), msg, DispatcherPriority.ApplicationIdle);
                return;
            }
            var pat = item.Patient;
            if (!string.IsNullOrEmpty(item.PatientId))
            {
                if (item.Patient == null)
                    pat = await this._patientService.GetById(item.PatientId);
            }

            
            this.ExecuteOnUIThread((exam, p) =>
            {
                if (this.Exams == null)
                    this.Exams = new ObservableCollection<ExamViewModel>();
                this.Exams.Insert(0, new ExamViewModel(this._container, exam, p));
                this._messageService.ShowMessage(string.Format(Resources.Label_NewExamArrived, p?.FullName ?? (exam.LastName + exam.FirstName)), 2000, 80);
            }, item, pat, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Returns false with Error_DeviceSNEmpty for an empty serial. It also returns false with
        /// Error_LicenseInfoNotMatchDevice when the license is null or does not cover the serial;
        /// otherwise it returns true with an empty message.
        /// </summary>
        private bool CheckIfDeviceIsLicensed(string sn, ActivationInfo license, out string msg)
        {
            msg = string.Empty;
            if (string.IsNullOrEmpty(sn))
            {
                msg = Resources.Error_DeviceSNEmpty;
                return false;
            }
            var b = license?.IsDeviceLicensed(sn) ?? false;
            if (!b)
            {
                msg = Resources.Error_LicenseInfoNotMatchDevice;
            }
            return b;
        }
        #endregion
        #region Drill Down 

        /// <summary>
        /// True when the selected exam has an earlier entry in its patient's history, which
        /// SetHistoricalExamsChartData sorts by ascending date. Reading it also sets PrevExamTime.
        /// For history [A, B, C] with B selected, the index is 1, so PrevExamTime becomes A's local
        /// date. An exam missing from the history gives index -1 and false.
        /// </summary>
        public bool HasPrev
        {
            get
            {
                if (SelectedExam == null || SelectedExam.ChartViewModel == null || SelectedExam.ChartViewModel.HistoricalExams == null) return false;
                var exams = SelectedExam.ChartViewModel.HistoricalExams;
                var exam = exams.FirstOrDefault(x => x.ExamUID == SelectedExam.UID);
                var i = exams.IndexOf(exam);

                if (i > 0)
                {
                    var previousExam = exams.ElementAt(i - 1);
                    PrevExamTime = previousExam.Date?.ToLocalTime() ?? default(DateTimeOffset?);
                }
                else
                {
                    PrevExamTime = default(DateTimeOffset?);
                }
                return i > 0;
            }
        }

        /// <summary>
        /// Mirror of HasPrev toward later exams. Reading it sets NextExamTime. For history [A, B,
        /// C] with B selected, the index is 1 &lt; 2, so NextExamTime becomes C's local date. With
        /// C selected, it is null.
        /// </summary>
        public bool HasNext
        {
            get
            {
                if (SelectedExam == null || SelectedExam.ChartViewModel == null || SelectedExam.ChartViewModel.HistoricalExams == null) return false;
                var exams = SelectedExam.ChartViewModel.HistoricalExams;
                var exam = exams.FirstOrDefault(x => x.ExamUID == SelectedExam.UID);

                var i = exams.IndexOf(exam);

                if (i < exams.Count - 1)
                {
                    var nextExam = exams.ElementAt(i + 1);
                    NextExamTime = nextExam.Date?.ToLocalTime() ?? default(DateTimeOffset?);
                }
                else
                {
                    NextExamTime = default(DateTimeOffset?);

                }
                return i < exams.Count - 1;
            }
        }
        /// <summary>
        /// True when the selected exam's chart holds more than one historical exam, as
        /// SetHistoricalExamsChartData decides.
        /// </summary>
        public bool IsHistoricalExamChartVisable
        {
            get
            {
                return this.SelectedExam?.ChartViewModel?.IsHistoricalExamChartVisable == true;
            }
        }

        public DateTimeOffset? PrevExamTime
        {
            get
            {
                return _prevExamTime;
            }

            set
            {
                _prevExamTime = value;
                OnPropertyChanged(nameof(PrevExamTime));
            }
        }

        public DateTimeOffset? NextExamTime
        {
            get
            {
                return _nextExamTime;
            }

            set
            {
                _nextExamTime = value;
                OnPropertyChanged(nameof(NextExamTime));
            }
        }

        public RelayCommand NavigateToPrevExamCommand { get; }
        public RelayCommand NavigateToNextExamCommand { get; }
        public RelayCommand<ExamViewModel> AutoCreateCommentsCommand { get; set; }
        public RelayCommand<ExamViewModel> SelectExamCommand { get; set; }
        /// <summary>
        /// True when automatic comment creation is off, so the manual create action is offered only
        /// then.
        /// </summary>
        public  bool CanCreat
        {
            get
            {
                return EnableAutoCreatComment==false;
            }
        }
        /// <summary>
        /// Loads the previous historical exam fresh from the services, rather than from the Exams
        /// list, and selects it. The list selection is then cleared without going through the
        /// HandledExam setter, so SelectedExam keeps the loaded exam.
        /// </summary>
        private async void NavigateToPrevExam()
        {
            if (SelectedExam == null || SelectedExam.ChartViewModel == null || SelectedExam.ChartViewModel.HistoricalExams == null) return;
            var exams = SelectedExam.ChartViewModel.HistoricalExams;
            var exam = exams.FirstOrDefault(x => x.ExamUID == SelectedExam.UID);

            var i = exams.IndexOf(exam);

            if (i > 0)
            {
                var previousExam = exams.ElementAt(i - 1);
                var previousExamVm = await this.GetExamById(previousExam.ExamUID, previousExam.PatientID);
                SetSelectedExam(previousExamVm);
                this._handledExam = null;
                this.OnPropertyChanged(nameof(this.HandledExam));
            }
        }
        /// <summary>
        /// Same as NavigateToPrevExam, toward the next, later exam in the history.
        /// </summary>
        private async void NavigateToNextExam()
        {
            if (SelectedExam == null || SelectedExam.ChartViewModel == null || SelectedExam.ChartViewModel.HistoricalExams == null) return;
            var exams = SelectedExam.ChartViewModel.HistoricalExams;
            var exam = exams.FirstOrDefault(x => x.ExamUID == SelectedExam.UID);

            var i = exams.IndexOf(exam);

            if (i < exams.Count - 1)
            {
                var nextExam = exams.ElementAt(i + 1);
                var nextExamVm = await this.GetExamById(nextExam.ExamUID, nextExam.PatientID);
                SetSelectedExam(nextExamVm);
                this._handledExam = null;
                this.OnPropertyChanged(nameof(this.HandledExam));
            }
        }

        /// <summary>
        /// Builds a detached ExamViewModel from the services. The patient is requested only when a
        /// patient ID is given; otherwise the view model gets a null patient.
        /// </summary>
        private async Task<ExamViewModel> GetExamById(string examId, string patientId)
        {
            Patient patient = null;
            if (patientId != null)
            {
                patient = await this._patientService.GetById(patientId);
            }
            var exam = await this._examService.GetById(examId);
            return new ExamViewModel(this._container, exam, patient);
        }
        #endregion
        #region Login
        /// <summary>
        /// Activation is awaited first because exam notifications are checked against it. Exams and
        /// templates then load without being awaited here.
        /// </summary>
        private  async void Login()
        {
            await LoadActivationInfo();
            LoadExams();
            LoadReportTemplate();
        }
        /// <summary>
        /// Loads templates on a thread-pool thread, sorted by language with
        /// TemplateLanguageComparer and then by display name. Templates with a language get the
        /// SelectionName "[ desc ] name", where desc is the language's enum description; others
        /// show their display name. The lazy Select runs when the new ObservableCollection copies
        /// it, so every template is labelled before the list is published.
        /// </summary>
        private void LoadReportTemplate()
        {
            ThreadPool.QueueUserWorkItem(async o => 
            {
                var query = this._reportTemplateManager.GetReportTemplates()
                    .OrderBy(p => p.Language, new SettingViewModel.TemplateLanguageComparer())
                    .ThenBy(p => p.DisplayName);
                var data = query.Select(x => {
                    if (!string.IsNullOrEmpty(x.Language))
                    {
                        var lang = _enumHelper.GetEnumDescription(_langManager.GetLanguage(x.Language));
                        x.SelectionName = "[ " + lang + " ] " + x.DisplayName;
                    }
                    else {
                        x.SelectionName = x.DisplayName;                     
                    }
                    return x;
                });
                this.ReportTemplates = new ObservableCollection<ReportTemplateModel>(data); ;
            });
        }
        #endregion Login
        #region Exams loading

        /// <summary>
        /// Queries exams for the selected filter predicate and does nothing without a filter.
        /// Results become view models on the UI thread, ordered newest ExamTime first, and the
        /// count is shown. An empty result leaves the list as the SelectedFilter setter left it,
        /// which is empty.
        /// </summary>
        private async void LoadExams()
        {
            if (this.SelectedFilter == null) return;
            base.IsBusy = true;

            try
            {
                var exams = await this._examService.Query(this.SelectedFilter.Predicate, true);
                if (exams != null && exams.Any())
                {
                    this.ExecuteOnUIThread((exs) =>
                    {
                         
                        var data = exs.Select(e => new ExamViewModel(this._container, e, e.Patient));
                        this.Exams = new ObservableCollection<ExamViewModel>(data.OrderByDescending(e => e.ExamTime));
                        this._messageService.ShowMessage(string.Format(Resources.Label_ExamLoaded, this.Exams.Count), 2000, 80);
                        base.IsBusy = false;
                    }, exams, DispatcherPriority.ApplicationIdle);


                }

                this.ExecuteOnUIThread(() =>
                {
                    this.ExportExamCommand.RaiseCanExecuteChanged();
                }, DispatcherPriority.ApplicationIdle);
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ex);
            }
            finally
            {
                // This may run before the queued UI callback. The callback sets IsBusy to false
                // again when it runs.
                base.IsBusy = false;
            }
        }


        #endregion
        #region Private Methods
        /// <summary>
        /// Text displayed on the screen s Status label.
        /// </summary>
        public string SatatusMessage
        {
            get
            {
                return this._satatusMessage;
            }

            set
            {
                this._satatusMessage = value;
                this.OnPropertyChanged("SatatusMessage");
            }
        }
        #region Binding properities

        /// <summary>
        /// Filter list set once by BuildFilterList.
        /// </summary>
        public ObservableCollection<ExamFilter> Filters
        {
            get => this._filters;
            set
            {
                this._filters = value;
                this.OnPropertyChanged(nameof(this.Filters));
            }
        }
        /// <summary>
        /// A different filter clears the list and the selection, then reloads on a background
        /// thread when the service is connected. Setting null and then the same filter again forces
        /// a reload; OnRefresh and IsRealTimeChanged rely on this, and LoadExams ignores the null
        /// step.
        /// </summary>
        public ExamFilter SelectedFilter
        {
            get => this._selectedFilter;
            set
            {
                if (this._selectedFilter != value)
                {
                    this._selectedFilter = value;
                    this.ClearExamList();
                    this.SelectedExam = null;
                    if (this._serviceManager.IsConnected)
                    {
                        base.ExecuteOnBackgroudThread(this.LoadExams);
                    }
                    this.OnPropertyChanged(nameof(this.SelectedFilter));
                    this.SaveCommand.RaiseCanExecuteChanged();
                    this.ExportExamCommand.RaiseCanExecuteChanged();
                }
            }
        }
        public RelayCommand SaveCommand { get; }
        /// <summary>
        /// The current report source of the reportviewer
        /// </summary>
        public ReportSource ReportSource
        {
            get { return this._reportSource; }
            set
            {
                this._reportSource = value;
                this.OnPropertyChanged("ReportSource");
            }
        }

        /// <summary>
        /// Gets if the save comment button is active.
        /// </summary>
        public bool CanEdit
        {
            get { return this.SelectedExam != null; }
        }

        /// <summary>
        /// The collections of fibroscann exams
        /// </summary>
        public ObservableCollection<ExamViewModel> Exams
        {
            get { return this._exams; }
            set
            {
                this._exams = value;
                this.OnPropertyChanged(nameof(Exams));
                this.ExportExamCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Bound to the list's selected item. A new value also becomes SelectedExam.
        /// </summary>
        public ExamViewModel HandledExam
        {
            get => _handledExam;
            set
            {
                if (_handledExam != value)
                {
                    _handledExam = value;
                    SelectedExam = value;
                }
            }
        }

        /// <summary>
        /// Exposes only the date part of the exam's AST date. The setter writes only when the value
        /// differs and an exam is selected, but raises the change in every case, so the bound
        /// control falls back to the stored value.
        /// </summary>
        public DateTime? ASTDate
        {
            get
            {
                return this.SelectedExam?.ASTDate?.Date;
            }
            set
            {
                if (ASTDate != value && SelectedExam != null)
                {
                    SelectedExam.ASTDate = value;
                    
                }
                this.RaisePropertyChanged("ASTDate");
            }
        }
        /// <summary>
        /// Gets/sets the selected fibroscan exam
        /// </summary>
        public ExamViewModel SelectedExam
        {
            get { return this._selectedExam; }
            set
            {
                if (this._selectedExam != value)
                {
                    this._selectedExam = value;
                        
                    SetSelectedExam(SelectedExam);
                    if (_selectedExam == null)
                    {
                        return;
                    }
                    // Applies only to an exam without a comment that was selected after a NewExam
                    // notification and not yet saved with a comment. isNewExam is cleared so this
                    // happens once.
                    if (string.IsNullOrEmpty(this._selectedExam.Comments) && isNewExam == true && _selectedExam.IsSaveComment == false)
                    {
                        AutoCreateComment(this.SelectedExam);
                        isNewExam = false;
                    }
                    SetReportStatusReleated();
                    this.OnPropertyChanged("HandledExam");
                    this.OnPropertyChanged("SelectedExam");
                    RaisePropertyChanged("ASTDate");
                    this.SaveCommand.RaiseCanExecuteChanged();
                    this.AssignPatientCommand.RaiseCanExecuteChanged();
                    this.DeleteCommand.RaiseCanExecuteChanged();
                    this.RaisePropertyChanged("CanEdit");
                    Task.Factory.StartNew(SetHistoricalExamsChartData);
                    Task.Factory.StartNew(LoadUSImagesDirs);
                }
            }
        }

        /// <summary>
        /// Read from the shared configuration. Configuration_Changed raises it when EnableUSView
        /// changes.
        /// </summary>
        public bool EnableUS
        {
            get
            {
                return _configuration.GetValue<bool>("EnableUSView");
            }
        }
        public bool EnableAndShowUSImages
        {
            get
            {
                return EnableUS && ShowUSImages;
            }
        }
        private DirectoryInfo[] _dirs;
        private DirectoryInfo _selectedDir;
        private ObservableCollection<FileInfo> _USImages;
        private ObservableCollection<FileInfo> _selectedUSImages = new ObservableCollection<FileInfo>();
        /// <summary>
        /// True when the patient's ultrasound folder has at least one subfolder.
        /// </summary>
        public bool HasUSImages
        {
            get
            {
                return Dirs?.Any() ?? false;
            }
        }
        /// <summary>
        /// A new non-empty array also selects its first folder, and that selection loads the
        /// folder's images.
        /// </summary>
        public DirectoryInfo[] Dirs
        {
            get
            {
                return this._dirs;
            }

            set
            {
                if (this._dirs != value)
                {
                    this._dirs = value;
                    if (_dirs != null && _dirs.Length > 0) SelectedDir = _dirs[0];
                    this.RaisePropertyChanged();
                    this.RaisePropertyChanged(nameof(HasUSImages));
                }
            }
        }

        /// <summary>
        /// A different folder reloads USImages from it.
        /// </summary>
        public DirectoryInfo SelectedDir
        {
            get
            {
                return this._selectedDir;
            }
            set
            {
                if (this._selectedDir != value)
                {
                    this._selectedDir = value;
                    this.RaisePropertyChanged();
                    this.UpdateUSImages();
                }
            }
        }

        public ObservableCollection<FileInfo> USImages
        {
            get { return this._USImages; }
            set
            {
                if (this._USImages != value)
                {
                    this._USImages = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one. Removing
        /// before adding keeps a single subscription even if the handler was already attached.
        /// </summary>
        public ObservableCollection<FileInfo> SelectedUSImages
        {
            get { return this._selectedUSImages; }
            set
            {
                if (this._selectedUSImages != value)
                {
                    if (this._selectedUSImages != null)
                    {
                        this._selectedUSImages.CollectionChanged -= this.SelectedUSImages_CollectionChanged;
                    }
                    this._selectedUSImages = value;
                    if (this._selectedUSImages != null)
                    {
                        this._selectedUSImages.CollectionChanged -= this.SelectedUSImages_CollectionChanged;
                        this._selectedUSImages.CollectionChanged += this.SelectedUSImages_CollectionChanged;
                    }
                    this.RaisePropertyChanged();
                }
            }
        }
        private bool _showUSImages;
        public bool ShowUSImages
        {
            get
            {
                return this._showUSImages;
            }
            set
            {
                if (this._showUSImages != value)
                {
                    this._showUSImages = value;
                    this.RaisePropertyChanged();
                    this.RaisePropertyChanged(nameof(EnableAndShowUSImages));
                }
            }
        }

        /// <summary>
        /// Lists every file in the selected folder, newest creation time first. A null or missing
        /// folder gives an empty list.
        /// </summary>
        private void UpdateUSImages()
        {
            if (SelectedDir != null && SelectedDir.Exists)
            {
                var Images = SelectedDir.GetFiles().OrderByDescending(f => f.CreationTime);
                if (Images.Any()) USImages = new ObservableCollection<FileInfo>(Images);
                else this.USImages = new ObservableCollection<FileInfo>();
            }
            else
                this.USImages = new ObservableCollection<FileInfo>();
        }
        /// <summary>
        /// Runs on a background task after selection. Ultrasound images are looked up under the
        /// workspace folder "us", then a subfolder named after the patient's ID, then one subfolder
        /// per session. Checked images are restored by matching each path stored in the exam's
        /// USImages against the files of the selected folder. Each match is added on the UI thread,
        /// which in turn rewrites USImages through SelectedUSImages_CollectionChanged. A missing
        /// patient folder resets folders, images and checks.
        /// </summary>
        private void LoadUSImagesDirs()
        {
            try
            {
                var patient = SelectedExam?.Patient;
                if (patient == null) return;
                var prefixFolder = _container.Resolve<IWorkspace>().GetFolder("us");

                var dir = string.Format("{0}", patient.ID);
                dir = Path.Combine(prefixFolder.FullName, dir);
                if (Directory.Exists(dir))
                {
                    this.Dirs = new DirectoryInfo(dir).GetDirectories();
                    // The checks start from none, so images checked for the previous exam are not
                    // written into this one.
                    this.SelectedUSImages = new ObservableCollection<FileInfo>();
                    if (SelectedExam?.USImages != null)
                    {
                        var files = SelectedExam?.USImages.Split(';');
                        for (int i = 0; i < files.Length; i++)
                        {
                            var file = files[i];
                            if (!string.IsNullOrEmpty(file))
                            {
                                // A failure on one stored path is shown, and the loop goes on to
                                // the remaining paths.
                                try
                                {
                                    if (File.Exists(file))
                                    {
                                        var match = USImages?.FirstOrDefault(f =>
                                        {

                                            return f.FullName == file;
                                        });
                                        if (match != null)
                                        {
                                            if (SelectedUSImages?.Contains(match) == false)
                                                this.ExecuteOnUIThread(() => { SelectedUSImages?.Add(match); }, DispatcherPriority.ApplicationIdle);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.ShowErrorMessage(ex);
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.Dirs = null;
                    this.SelectedDir = null;
                    this.USImages = new ObservableCollection<FileInfo>();
                    this.SelectedUSImages = new ObservableCollection<FileInfo>();
                }
            }
            catch (Exception e)
            {
                this.ShowErrorMessage(e);
            }

        }
        /// <summary>
        /// Prepares a comment for an exam without one when EnableAutoCreatComment is on and the
        /// report is not in validation. The text is stored in newComment with the exam's UID rather
        /// than written into the exam. OnSaveExecuteInternal applies it at the next save of that
        /// same exam.
        /// </summary>
        void AutoCreateComment(ExamViewModel exam)
        {
            try
            {
                SelectedExam = exam;
                RaisePropertyChanged("SelectedExam");
               isNewExam = false;
                if (SelectedExam != null)
                {
                    if (string.IsNullOrEmpty(exam?.Comments) && EnableAutoCreatComment && SelectedExam?.ReportStatus != ReportStatus.ValidationInProgress)
                    {
                        newComment = string.Empty;
                        newComment = this.OnCreateComments(this.SelectedExam);
                        newCommentExamUID = this.SelectedExam.UID;
                        if (!string.IsNullOrEmpty(SelectedExam?.Comments))
                        {
                            SelectedExam.IsSaveComment = false;
                        }
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }

        }
        /// <summary>
        /// Public selection entry that also takes an optional callback. An exam without an assigned
        /// patient opens the bind-patient window on the UI thread, and BindPaitentResult builds the
        /// report afterwards. Otherwise the report source is built on a background task, and the
        /// callback, such as Publish from ExamAssigned, runs after ReportSource has been set on the
        /// UI thread.
        /// </summary>
        public void SetSelectedExam(ExamViewModel exam, Action callback = null)
        {
            this.SelectedExam = exam;
            if (this.SelectedExam == null)
            {
                this.ReportSource = null;
                return;
            }
            if (!this.SelectedExam.IsAssigned)
            {
                this.ExecuteOnUIThread(() =>
                {
                    this.OpenBindPatient(this.BindPaitentResult);
                }, DispatcherPriority.ApplicationIdle);
                return;
            }
            Task.Factory.StartNew(() => {
                this.SetReportSource(callback);
            });
            
        }
        /// <summary>
        /// Sets the publish and recall flags from the report status. ValidationInProgress allows
        /// recall only; NoReport, a null status and every other status allow publish only.
        /// </summary>
        private void SetReportStatusReleated()
        {
            if (this.SelectedExam == null)
                return;
            if (this.SelectedExam.ReportStatus != null)
            {
                switch (this.SelectedExam.ReportStatus)
                {
                    case ReportStatus.ValidationInProgress:
                        this.CanPublish = false;
                        this.CanRecall = true;
                        return;
                    case ReportStatus.NoReport:
                        this.CanPublish = true;
                        this.CanRecall = false;
                        return;
                }
            }
            this.CanPublish = true;
            this.CanRecall = false;
        }
        /// <summary>
        /// Builds the history chart for the selected exam from the patient's historical exams,
        /// sorted by ascending date. Missing CAP and stiffness values become 0, and each series
        /// receives only non-zero points: Y1 for CAP, Y2 for liver stiffness, Y3 for spleen
        /// stiffness. The chart is shown when more than one historical exam exists. Errors are
        /// logged only.
        /// </summary>
        private async void SetHistoricalExamsChartData()
        {
            try
            {
                var historicalExamCharantView = new HistoricalExamChartViewModel(_container);
                // The exam is taken once, so a selection made while the history loads does not get
                // this exam's chart.
                var selectedExam = this.SelectedExam;
                if (selectedExam != null)
                {
                    var exam = selectedExam.GetExam();
                    if (exam.PatientId != null)
                    {
                        var cv = _examService.GetHistoricalExamsByPatient(exam.PatientId);
                        foreach (var historical in (await cv).OrderBy(x => x.Date))
                        {
                            var historicalExam = 
                                new HistoricalExamViewModel(this._container, this)
                                {
                                    ExamUID = historical.ExamUID,
                                    Date = historical.Date?.ToLocalTime() ?? default(DateTimeOffset),
                                    PatientID = historical.PatientId,
                                    CAPMedian = (historical.CAP ?? 0),
                                    StiffnessMedian = (historical.StiffnessMedian ?? 0.00),
                                };

                            // A spleen (SP) exam moves its stiffness into the spleen series and
                            // zeroes CAP and liver stiffness. A spleen exam with stiffness 20
                            // therefore appears only in Y3, with value 20.
                            if (historical.ExamType == Core.Data.ExamType.SP)
                            {
                                historicalExam.CAPMedian = 0;
                                historicalExam.SpleenStiffnessMedian = historicalExam.StiffnessMedian;
                                historicalExam.StiffnessMedian = 0;
                            }

                            historicalExamCharantView.HistoricalExams.Add(historicalExam);

                            if (historicalExam.CAPMedian != 0)
                            {
                                historicalExamCharantView.Y1AxisData.Add(historicalExam);
                            }

                            if (historicalExam.StiffnessMedian != 0)
                            {
                                historicalExamCharantView.Y2AxisData.Add(historicalExam);
                            }

                            if (historicalExam.SpleenStiffnessMedian != 0)
                            {
                                historicalExamCharantView.Y3AxisData.Add(historicalExam);
                            }
                        }
                    }

                    historicalExamCharantView.SelectedExam = selectedExam;
                    historicalExamCharantView.IsHistoricalExamChartVisable = true == (historicalExamCharantView?.HistoricalExams.Count > 1);
                    selectedExam.ChartViewModel = historicalExamCharantView;
                }
                // The HasPrev and HasNext getters recompute PrevExamTime and NextExamTime when the
                // view reads them after this notification.
                this.RaisePropertyChanged("HasPrev");
                this.RaisePropertyChanged("HasNext");
                this.RaisePropertyChanged("IsHistoricalExamChartVisable");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

        }

        /// <summary>
        /// Callback of the bind-patient window. On OK with a Patient payload, the patient is
        /// applied, the report is rebuilt, the save command is refreshed and the history chart is
        /// reloaded. On cancel or any other payload, the report is still built for the current
        /// exam.
        /// </summary>
        private void BindPaitentResult(ChildWindowResult r)
        {
            if (r.Result == true && r.Payload is Patient)
            {
                this.ExecuteOnUIThread(() =>
                {
                    SelectedExam.UpdatePatient((Patient)r.Payload);
                    this.SetReportSource();
                    this.SaveCommand.RaiseCanExecuteChanged();
                    Task.Factory.StartNew(SetHistoricalExamsChartData);
                }, DispatcherPriority.ApplicationIdle);
            }
            else
            {
                this.SetReportSource();
            }
        }
        /// <summary>
        /// Runs once, returning at once when the filters already exist. Every filter excludes exams
        /// whose IsDeleted is not null. DateTime.Now sits inside each expression tree, so the
        /// cutoff is not fixed when the list is built. Selecting the first filter, Today, starts
        /// the initial load.
        /// </summary>
        public void BuildFilterList()
        {
            if (_filters != null) return;
            // We build the filter manually this time
            var fs = new ObservableCollection<ExamFilter>();
            fs.Add(new ExamFilter
            {
                Label = Resources.MainWindow_Filter_Today,
                Predicate = e => e.Date > DateTime.Now.Date && e.IsDeleted == null
            });

            fs.Add(new ExamFilter
            {
                Label = Resources.MainWindow_Filter_LastSevenDays,
                Predicate = e => e.Date > DateTime.Now.AddDays(-7) && e.IsDeleted == null
            });
            fs.Add(new ExamFilter
            {
                Label = Resources.MainWindow_Filter_LastThirtyDays,
                Predicate = e => e.Date > DateTime.Now.AddDays(-30) && e.IsDeleted == null
            });
            fs.Add(new ExamFilter
            {
                Label = Resources.MainWindow_Filter_LastOneYear,
                Predicate = e => e.Date > DateTime.Now.AddYears(-1) && e.IsDeleted == null
            });
            fs.Add(new ExamFilter
            {
                Label = Resources.MainWindow_Filter_All,
                Predicate = e => e.IsDeleted == null
            });
            this.Filters = fs;
            this.SelectedFilter = _filters[0];
        }

        public void PostStatusMessage()
        {
        }

        public DateTime? Today
        {
            get { return DateTime.Now.Date; }
        }

        public ZoomMode ZoomMode
        {
            get => _zoomMode;
            set
            {
                if (_zoomMode != value)
                {
                    _zoomMode = value;
                    OnPropertyChanged(nameof(ZoomMode));
                }
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Save is enabled while the selected exam reports unsaved changes.
        /// </summary>
        private bool OnSaveCanExecute()
        {
            return this.SelectedExam?.IsDirty ?? false;
        }

        /// <summary>
        /// Save changes to current exam
        /// </summary>
        private async void OnSaveExecute()
        {
            await OnSaveExecuteInternal();
        }

        /// <summary>
        /// Saves the selected exam to the exam service. If the exam is linked to a worklist, it
        /// then updates that worklist entry. If the patient was edited, it then updates the
        /// patient. The report is refreshed and the dirty state is cleared only when every step
        /// that runs succeeded.
        /// </summary>
        private async Task OnSaveExecuteInternal()
        {
            if (this.SelectedExam == null)
            {
                this.ReportSource = null;
                return;
            }
            // An AST date later than now blocks the save with an error notification, and nothing
            // is written.
            if (this.SelectedExam.ASTDate > DateTime.Now)
            {
                base.ShowNotification(NotificationType.Error, "AST检查时间不可以晚于当前时间。");
                return;
            }
            try
            {
                var success = false;
                try
                {                    
                        // A FAST score is computed only for non-spleen exams, with scores both
                        // allowed and enabled, and with AST, AST date and stiffness present. CAP
                        // comes from EnhancedCapMean for the enhanced algorithm and from CAPMedian
                        // otherwise; a CAP of 0 or missing skips the score. The score is rounded
                        // to two decimals and stamped with the current time. A failure here is
                        // logged and the save continues.
                        if (!SelectedExam.IsSpleenExam && _configuration.GetValue<bool>("CanEnableScores") && _configuration.GetValue<bool>("EnableScores"))
                        {
                            var exam = SelectedExam.GetExam();
                            if (exam.Ast != null && exam.AstDate != null && exam.StiffnessMedian != null)
                            {
                                var capMean = (exam.IsEnhancedAlgorithm == true) ? exam.EnhancedCapMean ?? 0 : exam.CAPMedian ?? 0;
                                if (capMean > 0)
                                {
                                    var score = ScoreCaculator.Fast((double)exam.StiffnessMedian, (double)capMean, (double)exam.Ast);
                                    exam.Fast = Math.Round(score.FAST, 2);
                                    exam.FastDate = DateTimeOffset.Now;
                                }
                            }
                        }                   
                     
                }
                catch (Exception ex)
                {
                    this._log.Error("Error calculating Scores", ex);
                }

                var model = SelectedExam.GetExam();
                // A comment generated by AutoCreateComment is kept in newComment until this point.
                // It is written only into the exam it was generated for, when that exam has no
                // comment yet and has not been saved with one.
                if (string.IsNullOrEmpty(model?.Comments) && SelectedExam?.IsSaveComment == false && SelectedExam.UID == newCommentExamUID)
                {
                    model.Comments = newComment;
                    SelectedExam.Comments = newComment;
                    SelectedExam.IsSaveComment = true;
                }
                // Later steps still run after an earlier failure, because results are combined
                // with &=. If the exam update succeeds and the worklist update fails, the patient
                // is still updated, but the report is not refreshed and the changes stay marked as
                // unsaved.
                success = await this._examService.Update(model);

                if (this.SelectedExam.IsWorklistLinked)
                {
                    success &= await this.UpdateWorklist(model);
                }
                if (this.SelectedExam.IsPatientChanged)
                {
                    success &= await this._patientService.Update(this.SelectedExam.Patient);
                }
                if (success)
                {
                    this.SetReportSource();
                    this.SelectedExam?.ResetObservableFields();
                    this.PublishCommand.RaiseCanExecuteChanged();
                    this.SaveCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                this.ShowErrorMessage(ex);
            }

        }

        /// <summary>
        /// Copies the exam's codes, indication and names onto its worklist entry. A changed name is
        /// looked up in the matching dictionary, and its code is replaced only when an external ID
        /// is found; otherwise the new name keeps the old code. A missing worklist counts as
        /// success. Exceptions are shown as a notification and return false, which fails the save.
        /// </summary>
        private async Task<bool> UpdateWorklist(Exam exam)
        {
            try
            {
                var worklist = await _worklistSvc.GetById(exam.WorklistUid);
                if (worklist != null)
                {
                    worklist.InPatientNo = exam.InPatientCode;
                    worklist.OutPatientNo = exam.OutPatientCode;
                    worklist.BedNo = exam.BedCode;
                    if (worklist.ApplyDeptName != exam.ApplyDept)
                    {
                        worklist.ApplyDeptName = exam.ApplyDept;
                        var externalId = await TryGetExternalIDFromDisplayValue(DeptDicId, exam.ApplyDept);
                        if (!string.IsNullOrEmpty(externalId))
                        {
                            worklist.ApplyDeptCode = externalId;
                        }
                    }
                    if (worklist.OpDeptName != exam.ExamDept)
                    {
                        worklist.OpDeptName = exam.ExamDept;                        
                        var externalId = await TryGetExternalIDFromDisplayValue(DeptDicId, exam.ExamDept);
                        if (!string.IsNullOrEmpty(externalId))
                        {
                            worklist.OpDeptCode = externalId;
                        }
                    }
                    worklist.Indication = exam.Indication;
                    if (worklist.OperatorName != exam.Operator)
                    {
                        worklist.OperatorName = exam.Operator;
                        var externalId = await TryGetExternalIDFromDisplayValue(UserDicId, exam.Operator);
                        if (!string.IsNullOrEmpty(externalId))
                        {
                            worklist.OperatorNo = externalId;
                        }
                    }
                    if (worklist.ApplyDocName != exam.ReferringPhysician)
                    {
                        worklist.ApplyDocName = exam.ReferringPhysician;                        
                        var externalId = await TryGetExternalIDFromDisplayValue(UserDicId, exam.ReferringPhysician);
                        if (!string.IsNullOrEmpty(externalId))
                        {
                            worklist.ApplyDocNo = externalId;
                        }
                    }
                    return await _worklistSvc.Update(worklist);
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ShowErrorNotification(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the external ID of the first item in dictionary dicId whose display value equals
        /// displayValue. An empty value, no match or a query error returns null, and an error is
        /// logged.
        /// </summary>
        private async Task<string> TryGetExternalIDFromDisplayValue(int dicId, string displayValue)
        {
            try
            {
                if (string.IsNullOrEmpty(displayValue))
                {
                    return null;
                }
                var query = await this._dictionaryItemService.Query(d => d.DictionaryID == dicId && d.DisplayValue == displayValue);
                return query?.FirstOrDefault()?.ExternalID;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        private void OnAssignPatient()
        {
            this.OpenBindPatient(this.BindPaitentResult);
        }

        private bool OnCanAssignPatient()
        {
            return this.SelectedExam != null;
        }

        /// <summary>
        /// Compares whole days of elapsed time. An exam 7 days and 23 hours old has Days = 7, which
        /// passes for days = 7. A null date returns false.
        /// </summary>
        private static bool WithInDays(Exam e, int days)
        {
            if (e.Date == null)
            {
                return false;
            }
            return (DateTimeOffset.Now - e.Date.Value).Days <= days;
        }

        /// <summary>
        /// The exam is read once, so a selection change during the build does not mix two exams.
        /// The source is built on the calling thread, often a background task, and only the
        /// assignment and the callback are queued to the UI thread.
        /// </summary>
        private void SetReportSource(Action callback = null)
        {
            var exam = SelectedExam;
            if (exam != null)
            {
                var src = this.GetReportSource(exam);
                this.ExecuteOnUIThread((s) =>
                {
                    // Going through null forces the report viewer to reload even when the new
                    // source matches the previous one.
                    this.ReportSource = null;
                    this.ReportSource = s;
                    callback?.Invoke();
                }, src, DispatcherPriority.ApplicationIdle);
            }
            else
            {
                this.ExecuteOnUIThread((s) => { this.ReportSource = s; }, (ReportSource)null, DispatcherPriority.ApplicationIdle);
            }
        }


        /// <summary>
        /// Builds the source the viewer and GetReport use. The template URI is ReportTemplate, or
        /// ReportTemplateSpleen for spleen exams, falling back to ReportTemplate when the spleen
        /// key is null. The report gets the exam's UID as ExamUid, plus USImage parameters from the
        /// exam's stored image paths numbered from 1, or six "blank.png" parameters when there are
        /// none.
        /// </summary>
        private UriReportSource GetReportSource(ExamViewModel exam)
        {
            var reportSource = new UriReportSource()
            {
                Uri = _configuration.GetStringValue("ReportTemplate"),
            };
            if (exam.IsSpleenExam)
            {
                reportSource.Uri = _configuration.GetStringValue("ReportTemplateSpleen") ?? _configuration.GetStringValue("ReportTemplate");
            }
            reportSource.Parameters.Add(new Parameter("ExamUid", exam.GetExam()?.ExamUID));
            if (!string.IsNullOrEmpty(exam.USImages))
            {
                var files = exam.USImages.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (files != null)
                {
                    for (int i = 1; i <= files.Length; i++)
                    {
                        reportSource.Parameters.Add(new Parameter($"USImage{i}", files[i - 1]));
                    }
                    // Slots after the stored images are filled with "blank.png" up to USImage6.
                    // With two images, USImage3 to USImage6 get the placeholder.
                    if (files.Length < 6)
                    {
                        for (int i = files.Length + 1; i <= 6; i++)
                        {
                            reportSource.Parameters.Add(new Parameter($"USImage{i}", "blank.png"));
                        }
                    }
                }
            }
            else
            {
                for (int i = 1; i <= 6; i++)
                {
                    reportSource.Parameters.Add(new Parameter($"USImage{i}", "blank.png"));
                }
            }

            return reportSource;
        }

        /// <summary>
        /// Empties the current collection in place rather than replacing it, and drops the report.
        /// </summary>
        private void ClearExamList()
        {
            Exams?.Clear();
            this.ReportSource = null;
        }

        /// <summary>
        /// Opens BindPatientView at 730×500 through a ChildWindowCommand resolved with these
        /// options. The selected exam is passed as the command parameter, and the given action
        /// receives the window's result.
        /// </summary>
        private void OpenBindPatient(Action<ChildWindowResult> action)
        {
            _container.Resolve<ChildWindowCommand>(
            new NamedParameter("options", new OpenWindowOptions
            {
                View = "BindPatientView",
                Size = new Size(730, 500),
                Title = Resources.Title_ChildWindow_Bind_Paitent,
                Callback = action
            })).Execute(this.SelectedExam);
        }

        /// <summary>
        /// Command bound to  "Search" button on the UI
        /// </summary>
        public RelayCommand SearchExamCommand { get; private set; }
        string _searchName = null;
        public string SearchName
        {
            get
            {
                return _searchName;
            }
            set
            {
                if (this._searchName != value)
                {
                    this._searchName = value;
                    this.RaisePropertyChanged("SearchName");
                }
            }
        }

        string _code = null;
        /// <summary>
        /// A non-empty code clears SearchName, so a search by code reaches FussyQuery with an empty
        /// name.
        /// </summary>
        public string SearchCode
        {
            get
            {
                return _code;
            }
            set
            {
                if (this._code != value)
                {
                    this._code = value;
                    this.RaisePropertyChanged("SearchCode");
                    if (!string.IsNullOrEmpty(_code)) { SearchName = string.Empty; }
                }
            }
        }
        /// <summary>
        /// Search and filter controls are mutually exclusive: search in search mode, filters in
        /// real-time mode.
        /// </summary>
        public bool IsSearchEnabled { get => !IsRealTime; }
        public bool IsFilterEnabled { get => IsRealTime; }
        public bool IsSpleenExam
        {
            get
            {
                return this._selectedExam?.IsSpleenExam == true;
            }
        }


        /// <summary>
        /// Starts in real-time mode, where the date filter drives the list and pushed exam changes
        /// are applied.
        /// </summary>
        bool _isRT = true;
        public bool IsRealTime
        {
            get
            {
                return this._isRT;
            }
            set
            {
                if (this._isRT != value)
                {
                    this._isRT = value;
                    IsRealTimeChanged(_isRT);
                    OnPropertyChanged(nameof(IsRealTime));
                }
            }
        }

        /// <summary>
        /// Switching to real-time clears the search fields and re-sets the same filter through null
        /// to reload the list. Switching to search mode clears the list so earlier filtered results
        /// do not mix with search results.
        /// </summary>
        private void IsRealTimeChanged(bool isRT) {
            RaisePropertyChanged(nameof(IsSearchEnabled));
            RaisePropertyChanged(nameof(IsFilterEnabled));
            this.SearchExamCommand.RaiseCanExecuteChanged();
            this.RefreshCommand.RaiseCanExecuteChanged();

            if (isRT)
            {
                this.SearchName = null;
                this.SearchCode = null;
                var filter = this.SelectedFilter;
                this.SelectedFilter = null;
                this.SelectedFilter = filter;
            }
            else
            {
                this.ClearExamList();
            }
            this.ExportExamCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// With both search fields empty, a message is shown and the method returns; finally still
        /// clears IsBusy and refreshes the export command. Otherwise it passes name and code to
        /// FussyQuery and shows the results.
        /// </summary>
        private async void OnSearchExam()
        {
            try
            {
                base.IsBusy = true;
                this.ClearExamList();
                IEnumerable<Exam> result = null;
                if (string.IsNullOrEmpty(SearchName) && string.IsNullOrEmpty(SearchCode))
                {
                    this.ExecuteOnUIThread(() =>
                    {
                        this._messageService.ShowMessage(Resources.Error_Empty_Input, 2000, 80);
                    }, DispatcherPriority.ApplicationIdle);
                    return;
                }
                result = await _examService.FussyQuery(SearchName, SearchCode);
                await this.PopulateResult(result);
            }
            catch (Exception e)
            {
                this.ShowErrorMessage(e);
            }
            finally
            {
                base.IsBusy = false;
                this.ExecuteOnUIThread(() => { this.ExportExamCommand.RaiseCanExecuteChanged(); }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Patients for all exams with a patient ID are fetched in one call. They are joined to the
        /// exams by comparing PatientId with the patient ID's string form. The group join keeps
        /// exams with no matching patient, with a null patient. Rows are ordered newest ExamTime
        /// first. An empty result shows a zero count.
        /// </summary>
        private async Task PopulateResult(IEnumerable<Exam> result)
        {

            if (result != null && result.Any())
            {
                IEnumerable<Patient> patients = Enumerable.Empty<Patient>();
                var patIds = result.Where(e => !string.IsNullOrEmpty(e.PatientId)).Select(e => e.PatientId);  // where patient id not null
                if (patIds.Any())
                {
                    patients = await _patientService.GetByIds(patIds);
                }
                this.ExecuteOnUIThread((exams, patientCollection) =>
                {
                    var data = from e in exams
                               join p in patientCollection on e.PatientId equals p.ID.ToString()
                               into ps
                               from p in ps.DefaultIfEmpty()
                               select new ExamViewModel(this._container, e, p);
                    this.Exams = new ObservableCollection<ExamViewModel>(data.OrderByDescending(e => e.ExamTime));
                    this._messageService.ShowMessage(string.Format(Resources.Label_ExamLoaded, this.Exams.Count), 2000, 80);
                    base.IsBusy = false;
                }, result, patients, DispatcherPriority.ApplicationIdle);

            }
            else
            {
                this._messageService.ShowMessage(string.Format(Resources.Label_ExamLoaded, 0), 2000, 80);
            }
        }


        /// <summary>
        /// Splits a full name on ASCII comma, full-width comma or space, and returns false only for
        /// empty input. With the language set to zh-CHS (also the default when unset), a single
        /// token longer than one character gives its first character to lastName and the rest to
        /// firstName, so "ABC" yields "A" and "BC". Otherwise PersonNameStyle picks the token
        /// indexes, and indexes beyond the tokens leave the name empty.
        /// </summary>
        private bool ParseName(string name, out string firstName, out string lastName)
        {
            var lang = _configuration.GetStringValue("Language") ?? "zh-CHS";
            firstName = string.Empty;
            lastName = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            var style = _configuration.GetEnumValue<PersonNameStyle>("PersonNameStyle");
            string seps = ",， ";
            var arr = name.Split(seps.ToArray(), StringSplitOptions.RemoveEmptyEntries);

            if (arr != null && arr.Length == 1)
            {
                if (arr[0]?.Length > 1 && lang == "zh-CHS")
                {
                    lastName = arr[0].Substring(0, 1);
                    firstName = arr[0].Substring(1);
                    return true;
                }
            }

            var f = 0;
            var l = 1;
            switch (style)
            {
                case PersonNameStyle.GivenFamily:
                    {
                        f = 0;
                        l = 1;
                        break;
                    }
                // Family-first styles swap the indexes, so "X, Y" gives lastName X and firstName
                // Y. Styles not listed keep the given-first order.
                case PersonNameStyle.FamilyGiven:
                    {
                        f = 1;
                        l = 0;
                        break;
                    }
                case PersonNameStyle.TradSimpleGivenFamily:
                    {
                        f = 0;
                        l = 1;
                        break;
                    }
                case PersonNameStyle.EasternWesternGivenFamily:
                    {
                        f = 1;
                        l = 0;
                        break;
                    }
            }
            if (arr != null && arr.Length - 1 >= f)
            {
                firstName = arr[f];
            }
            if (arr != null && arr.Length - 1 >= l)
            {
                lastName = arr[l];
            }
            return true;
        }

        private bool OnCanSearchExam()
        {
            return !this.IsRealTime;
        }

        public RelayCommand ExportExamCommand { get; set; }

        /// <summary>
        /// A CSV field as AppendFormat writes it, quoted with its quotes doubled when it holds a
        /// comma, a quote or a line break.
        /// </summary>
        internal static string CsvField(object value)
        {
            // Convert.ToString turns null into an empty field. For example, a,b becomes "a,b" in
            // quotes, and a"b becomes "a""b".
            var text = Convert.ToString(value);
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Exports the listed exams to a CSV file.
        /// </summary>
        private void Export()
        {
            if (Exams == null || Exams.Count == 0)
            {
                return;
            }
            this.ExecuteOnUIThread(() =>
            {
                this.IsBusy = true;
                this.ExportExamCommand.RaiseCanExecuteChanged();
            }, DispatcherPriority.ApplicationIdle);
            try
            {
               // exporting Exam data to CSV string
               StringBuilder sb= null;
                var elements = this.Exams?.ToArray();
                if ( elements != null)
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    // Initial capacity is a size estimate: for 100 exams, 100 × 18 × 20 = 36,000
                    // characters. The builder grows beyond that if needed.
                    sb = new StringBuilder(elements.Length * 18 * 20);
                    sb.AppendLine(Resources.Text_Export_Header_Csv);
                    for (int i = 0; i < elements.Length; i++)
                    {
                        var model = elements[i];
                        // Each row holds these 23 values in this order, each passed through
                        // CsvField. The header line comes from the Text_Export_Header_Csv
                        // resource.
                        sb.Append(string.Join(",", new object[] {
                            model.UID,
                            model.Name,
                            model.PatientCode,
                            model.DisplayGender,
                            model.DateOfBirthString,
                            model.ExamType,
                            model.ExamTime,
                           model.Stiffness,
                            model.StiffnessIQR,
                            model.StiffnessIQRToMedian,
                            model.CAP,
                            model.CAPIQR,
                            model.CAPc,
                            model.CAPSD,
                            model.AST,
                            model.ASTDate,
                            model.FASTScore,
                            model.ValidMeasurements,
                            model.TotalMeasurements,
                            model.Operator,
                            model.Physician,
                            model.Comments,
                            model.Source
                            }.Select(CsvField)));
                        sb.AppendLine();
                    }
                    sw.Stop();
                    this._log.Info(string.Format("Export content generated, elapsed:{0}", sw.ElapsedMilliseconds));

                    this.ExecuteOnUIThread((csvString) =>
                    {
                        Stream myStream = null;
                        Forms.SaveFileDialog saveDialog = new Forms.SaveFileDialog();
                        saveDialog.FileName = string.Format("exams_{0}.csv", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
                        saveDialog.InitialDirectory = @"C:\";
                        if (saveDialog.ShowDialog() == Forms.DialogResult.OK)
                        {
                            try
                            {
                                if ((myStream = saveDialog.OpenFile()) != null)
                                {
                                    byte[] convert = System.Text.Encoding.UTF8.GetBytes(csvString);
                                    // The three bytes EF BB BF are the UTF-8 byte order mark,
                                    // written before the text so readers detect the encoding.
                                    myStream.WriteByte(0xEF); myStream.WriteByte(0xBB); myStream.WriteByte(0xBF);
                                    myStream.Write(convert, 0, convert.Length);
                                    myStream.Close();
                                }
                                this._messageService.ShowMessage(Resources.Message_Export_Succeed, 2000, 80);
                            }
                            catch (Exception exc)
                            {
                                _messageService.ShowExceptionMessage(exc);
                                _log.Error(exc);
                            }
                        }
                    }, sb.ToString(), DispatcherPriority.ApplicationIdle);
                }

            }
            catch (Exception e)
            {
                this.ExecuteOnUIThread(() =>
                {
                    _messageService.ShowExceptionMessage(e);
                }, DispatcherPriority.ApplicationIdle);

                _log.Error(e);
            }
            finally
            {
                this.ExecuteOnUIThread(() =>
                 {
                     this.IsBusy = false;

                     this.ExportExamCommand.RaiseCanExecuteChanged();
                 }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Export needs a filter, no running operation and at least one listed exam.
        /// </summary>
        private bool CanExport()
        {
            return this.SelectedFilter != null && !this.IsBusy && Exams != null && Exams.Count > 0;
        }
        
        /// <summary>
        /// Examines every added or changed configuration key and collects whether the report needs
        /// a rebuild; it then rebuilds at most once, and only with an exam selected. A name-style
        /// change also refreshes every listed exam's name. An ExamViewSetting change re-clones
        /// _copy from the sender so the visibility properties read the new values. Errors are only
        /// logged.
        /// </summary>
        private void Configuration_Changed(object sender, ConfigurationChangedEventArgs e)
        {
            try
            {
                var refreshRequired = false;
                foreach (var item in e.Added.Union(e.Changed))
                {
                    if (item == "PersonNameStyle" && Exams != null)
                    {
                        refreshRequired = true;
                        foreach (var exam in Exams)
                        {
                            exam.UpdateNameStyle();
                        }
                    }
                    if (_refreshAffected.Contains(item))
                    {
                        refreshRequired = true;
                    }
                    if (item == "ReportTemplate")
                    {
                        RaisePropertyChanged(nameof(ReportTemplate));
                    }
                    if (item == "ExamViewSetting")
                    {
                        _copy = (sender as IConfiguration).Clone();
                        OnPropertyChanged("OutPatientCodeVisibility");
                        OnPropertyChanged("InPatientCodeVisibility");
                        OnPropertyChanged("BedCodeVisibility");
                        OnPropertyChanged("IndicationVisibility");
                        OnPropertyChanged("ApplyDeptVisibility");
                        OnPropertyChanged("ExamDeptVisibility");
                        OnPropertyChanged("ReferringPhysicianVisibility");
                        OnPropertyChanged("OperatorVisibility");
                        OnPropertyChanged("CheckUpNoVisibility");
                        OnPropertyChanged("ASTVisibility");
                    }
                    if (item == "EnableUSView") {
                        OnPropertyChanged(nameof(EnableUS));
                        OnPropertyChanged(nameof(EnableAndShowUSImages));
                    }
                }
                if (refreshRequired && SelectedExam != null)
                {
                    SetReportSource();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }
        #endregion

        #region Refresh
        public RelayCommand RefreshCommand { get; set; }

        /// <summary>
        /// The filter setter ignores an equal value, so passing through null forces LoadExams to
        /// run again with the same filter.
        /// </summary>
        private void OnRefresh()
        {
            this.ExecuteOnUIThread(() =>
            {
                var filter = this.SelectedFilter;
                this.SelectedFilter = null;
                this.SelectedFilter = filter;
            }, DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Refresh needs a filter and real-time mode.
        /// </summary>
        private bool OnCanRefresh()
        {
            return SelectedFilter != null && IsRealTime;
        }
        #endregion

        #region Publish

        public RelayCommand PublishCommand { get; set; }

        /// <summary>
        /// Read from the shared configuration. GetReport renders JPEG for the JPEG value and PDF
        /// for any other.
        /// </summary>
        public ReportPublishFormat ReportPublishFormat { get => _configuration.GetValue<ReportPublishFormat>("ReportPublishFormat"); }

        /// <summary>
        /// Publishing also needs a selected exam besides the raw flag.
        /// </summary>
        public bool CanPublish
        {
            get { return this._canPublish && this.SelectedExam != null; }
            set
            {
                if (this._canPublish != value)
                {
                    this._canPublish = value;
                    this.RaisePropertyChanged("CanPublish");
                }
            }
        }

        private T GetValue<T>(string key)
        {
            return this._copy.GetValue<T>(key);
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, for example "BedCodeVisibility",
        /// as the _dirtyCheck key.
        /// </summary>
        private void SetValue<T>(string key, T value, [CallerMemberName]string caller = "")
        {
            this._copy.SetValue(key, value);
            bool previous;
            if (this._dirtyCheck.TryGetValue(caller, out previous))
            {
                this._dirtyCheck[caller] = true;
            }
            else
            {
                this._dirtyCheck.Add(caller, true);
            }
        }

        /// <summary>
        /// Runs the publish on a thread-pool thread so rendering does not block the UI. Its
        /// progress and errors are reported through SetBusy and messages.
        /// </summary>
        private void Publish()
        {
            Task.Factory.StartNew(PublishInternal);
        }

        /// <summary>
        /// Pending edits are saved first so the report reflects them. The report is then rendered
        /// and sent with the exam UID, the patient ID (falling back to the exam's PatientId) and
        /// the format extension. On success the link is shown, and the exam moves to
        /// ValidationInProgress with recall enabled. When rendering yields no bytes, nothing is
        /// sent and no message appears.
        /// </summary>
        private async Task PublishInternal()
        {
            this.SetBusy(true, Resources.Message_Publish_Report_InProgress);
            try
            {
                if (this.SelectedExam != null)
                {
                    if (OnSaveCanExecute())
                    {
                        await this.OnSaveExecuteInternal();
                    }
                    var data = this.GetReport(this.SelectedExam, out var format, this.SelectedExam.IsSpleenExam);
                    if (data != null && data.Length > 0 && this.SelectedExam != null)
                    {
                        var report = new Core.Data.Report() { ExamId = this.SelectedExam.UID, PatientId = this.SelectedExam.Patient?.ID.ToString() ?? this.SelectedExam.PatientId, Format = format, ReportBinary = data };
                        var url = await this._examService.PublishReport(report);

                        // The service returns a path that is appended to Server.EndPoint without
                        // its trailing '/'. "&language=" and the current culture name, such as
                        // en-US, are added after it.
                        url = _configuration.GetStringValue("Server.EndPoint")?.TrimEnd('/') + url + "&language=" + CultureInfo.CurrentCulture.Name;

                        this.ExecuteOnUIThread((u) => {
                            var msg = Resources.Message_Publish_Report + Environment.NewLine + u;
                            this._messageService.ShowMessage(msg, new Action<object>(this.OpenReport), 2000, 80, u);
                        }, url, DispatcherPriority.ApplicationIdle);
                        this.CanPublish = false;
                        this.CanRecall = true;
                        if (SelectedExam != null)
                        {
                            SelectedExam.ReportStatus = ReportStatus.ValidationInProgress;
                            SelectedExam.GetExam().ReportStatus = ReportStatus.ValidationInProgress;
                        }
                    }
                
                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                this.ExecuteOnUIThread(() =>
                {
                    this._messageService.ShowExceptionMessage(ex);
                }, DispatcherPriority.ApplicationIdle);
            }
            finally
            {
                this.SetBusy(false);
                this.ExecuteOnUIThread(() =>
                {
                    // Delete is re-evaluated because CanDelete refuses exams in
                    // ValidationInProgress.
                    this.DeleteCommand.RaiseCanExecuteChanged();
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Hands the report URL to Process.Start. Failures are logged and shown, not thrown to the
        /// message service's action caller.
        /// </summary>
        private void OpenReport(object state)
        {
            try
            {
                var path = state as string;
                if (!string.IsNullOrEmpty(path))
                {
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _messageService.ShowExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Static, so rendering is serialized across all instances. The JPEG path relies on
        /// _filePath and _streams, which CreateStream sets during the render call.
        /// </summary>
        private static object _lockObj = new Object();

        /// <summary>
        /// Returns the rendered report bytes, or null on failure, with the file extension in
        /// format. JPEG renders through the IMAGE extension into a temp file; the streams are
        /// closed before the file is read and deleted. A failed render deletes any leftover file.
        /// PDF returns DocumentBytes unless the result has errors, in which case the first error is
        /// logged. Any exception is logged and returns null.
        /// </summary>
        private byte[] GetReport(ExamViewModel exam, out string format, bool isSpleenExam)
        {
            format = string.Empty;
            try
            {
                var reportSource = this.GetReportSource(exam);
                var reportProcessor = new ReportProcessor();
                var settings = new Hashtable();
                RenderingResult result = null;
                switch (this.ReportPublishFormat)
                {
                    case ReportPublishFormat.JPEG:
                        format = ".jpeg";
                        settings["OutputFormat"] = "JPEG";
                        string deviceInfo = string.Empty;
                        lock (_lockObj)
                        {
                            var success = reportProcessor.RenderReport("IMAGE", reportSource, settings, CreateStream, out deviceInfo);
                            this.CloseStreams();
                            if (success && File.Exists(this._filePath))
                            {
                                var data = File.ReadAllBytes(this._filePath);
                                File.Delete(this._filePath);
                                return data;
                            }
                            else
                            {
                                _log.Error("Publish jepg report failed.");
                                if (File.Exists(this._filePath))
                                {
                                    File.Delete(this._filePath);
                                }
                                return null;
                            }
                        }

                    default:
                        lock (_lockObj)
                        {
                            format = ".pdf";  
                            result = reportProcessor.RenderReport("PDF", reportSource, settings);
                        }
                        break;
                }
                if (result.HasErrors)
                {
                    _log.Error(result.Errors[0]);
                    return null;
                }
                return result.DocumentBytes;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Rendering callback for the JPEG path. It creates a temp file named
        /// name_yyyyMMddHHmmss.extension and tracks its stream for CloseStreams. Each call
        /// overwrites _filePath, so GetReport reads the file of the last stream created.
        /// </summary>
        private Stream CreateStream(string name,
                                    string extension,
                                    Encoding encoding,
                                    string mimeType)
        {
            var tempDir = Path.GetTempPath();
            _filePath = Path.Combine(tempDir, name + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "." + extension);
            FileStream fileStream = new FileStream(_filePath, FileMode.Create);
            _streams.Add(fileStream);
            return fileStream;
        }
        private void CloseStreams()
        {
            foreach (Stream stream in _streams)
            {
                stream.Close();
            }
            _streams.Clear();
        }
        private string _filePath;
        #endregion Publish

        #region Recall

        public RelayCommand RecallCommand { get; set; }

        public bool CanRecall
        {
            get { return this._canRecall && this.SelectedExam != null; }
            set
            {
                if (this._canRecall != value)
                {
                    this._canRecall = value;
                    this.RaisePropertyChanged("CanRecall");
                }
            }
        }

        /// <summary>
        /// Runs the recall on a thread-pool thread with the busy message shown.
        /// </summary>
        private void Recall()
        {
            Task.Factory.StartNew(RecallInternal);
        }

        /// <summary>
        /// A successful recall allows publishing again, disables recall, sets both the view model's
        /// and the exam's status to NoReport, and shows a message. A false result disables
        /// publishing and keeps recall enabled.
        /// </summary>
        private async Task RecallInternal()
        {
            try
            {
                this.SetBusy(true, Resources.Message_Recall_Report_InProgress);
                var result = await this._examService.RecallReport(this.SelectedExam.UID);
                this.CanPublish = result;
                this.CanRecall = !result;
                if (result)
                {
                    this.SelectedExam.GetExam().ReportStatus = ReportStatus.NoReport;
                    this.SelectedExam.ReportStatus = ReportStatus.NoReport;
                    this.ExecuteOnUIThread(() =>
                    {
                        _messageService.ShowMessage(Resources.Message_Recall_Report, 2000, 80);
                    }, DispatcherPriority.ApplicationIdle);

                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                this.ExecuteOnUIThread(() =>
                {
                    this._messageService.ShowExceptionMessage(ex);
                }, DispatcherPriority.ApplicationIdle);
            }
            finally
            {
                this.SetBusy(false);
            }
        }
        #endregion Recall

        #region Show Comments
        public RelayCommand PickCommentsCommand { get; }

        /// <summary>
        /// Comments can be picked only with an exam selected and no operation running.
        /// </summary>
        private bool CanPickComments()
        {
            return !this.IsBusy && this.SelectedExam != null;
        }

        private ChildWindowCommand _commentsWindowCommand;
        /// <summary>
        /// The picker command is resolved once and reused. It opens CommentsPickerView modally at
        /// 800×600 with the selected exam. On OK, the payload's string becomes the comment of
        /// whichever exam is selected when the window closes, and a null payload clears the
        /// comment.
        /// </summary>
        private void OpenCommentsPicker()
        {
            if (this._commentsWindowCommand == null)
                this._commentsWindowCommand = this._container.Resolve<ChildWindowCommand>(
                    new NamedParameter("options", new Core.Presentation.OpenWindowOptions()
                    {
                        View = "CommentsPickerView",
                        Size = new Size(800, 600),
                        Title = Resources.Label_ChooseComments,
                        OpenModal = true,
                        CanClose = true,
                        CanExecute = () => true,
                        Callback = r =>
                        {
                            if (r.Result == true && this.SelectedExam != null)
                            {
                                this.SelectedExam.Comments = r.Payload?.ToString();

                            }
                        }
                    }));
            this._commentsWindowCommand.Execute(this.SelectedExam);
        }
        #endregion

        #region Delete
        public RelayCommand DeleteCommand { get; set; }
        /// <summary>
        /// Asks for confirmation, then runs DeleteInternal on the thread pool and hands the task to
        /// Forget with the logger.
        /// </summary>
        private void Delete()
        {
            if (CustomMessageBox.Show(
                            Resources.ConfirmDeleteExam,
                            Resources.UserConfirm,
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Task.Run(DeleteInternal).Forget(_log);
            }

        }

        /// <summary>
        /// Deletes the selected exam by UID, and does nothing when there is none. After a
        /// successful delete, the list is reloaded: through OnRefresh in real-time mode, or by
        /// running the search again on the UI thread in search mode. Errors are shown as a
        /// notification.
        /// </summary>
        private async Task DeleteInternal()
        {
            try
            {
                this.IsBusy = true;
                var examId = this.SelectedExam?.GetExam()?.ExamUID;
                if (!string.IsNullOrEmpty(examId))
                {
                    var success = await _examService.Delete(examId);
                    if (success)
                    {
                        if (this.IsRealTime)
                        {
                            this.OnRefresh();
                        }
                        else
                        {
                            ExecuteOnUIThread(() => OnSearchExam(), DispatcherPriority.ApplicationIdle);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ShowErrorNotification(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A report in ValidationInProgress blocks deletion, so it must be recalled first.
        /// </summary>
        private bool CanDelete()
        {
            return this.SelectedExam != null && this.SelectedExam.ReportStatus != ReportStatus.ValidationInProgress;
        }
        #endregion


        #endregion
        #endregion
        /// <summary>
        /// One entry of the filter list. Predicate is an expression tree, which LoadExams passes to
        /// IExamService.Query.
        /// </summary>
        public class ExamFilter
        {
            public string Label { get; set; }
            public Expression<Func<Exam, bool>> Predicate { get; set; }
        }
    }
}
