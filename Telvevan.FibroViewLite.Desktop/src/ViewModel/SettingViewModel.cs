/*
 * Backs a WPF settings screen. Every bound setting reads and writes a cloned configuration, _copy,
 * by key path, and SetValue records the changed property's name in _dirtyCheck. The constructor
 * clones the configuration and resolves services. It then fills the report templates and
 * activation info (Init) and the device and visibility choices (Load) on worker threads, passing
 * collection changes to the UI thread. OnViewLoaded pulls a few values from the configuration
 * service and clears the dirty marks. SaveChanges writes the clone back and sends only the dirty
 * server-side keys through SaveServerChange, while Reset throws the clone away and starts over.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using Telvevan.Core.Enums;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FibroViewLite.Desktop.BarCodeScanner;
using Telvevan.FibroViewLite.Plugin;
using Telvevan.FSConnect.Localization;
using Telvevan.QRCode;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Telerik.Windows.Data;
using message = Telvevan.Core;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
	public class SettingViewModel : ViewModelBase
	{
		/// <summary>
		/// Sorts template language codes by an integer key. Null gets -1, the current UI culture
		/// name gets 0, and any other code gets the absolute value of its string hash. For example,
		/// with culture "en-US", a template with no language sorts first, "en-US" templates come
		/// next, and other languages follow in hash order, which keeps equal codes together.
		/// </summary>
		public class TemplateLanguageComparer : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				string name = System.Globalization.CultureInfo.CurrentCulture.Name;
				int xKey = (x == null) ? (-1) : ((x != name) ? Math.Abs(x.GetHashCode()) : 0);
				int yKey = (y == null) ? (-1) : ((y != name) ? Math.Abs(y.GetHashCode()) : 0);
				return xKey.CompareTo(yKey);
			}
		}

		/// <summary>
		/// Keys are the property names captured by SetValue's CallerMemberName. Only the presence
		/// of a key matters, since IsDirty tests ContainsKey. The map is cleared after a successful
		/// save, in Reset and after the server values load.
		/// </summary>
		private IDictionary<string, bool> _dirtyCheck = new Dictionary<string, bool>();

		/// <summary>
		/// Working clone of the shared configuration, and every getter and setter goes through it.
		/// The shared configuration changes only when SaveChanges calls ApplyChanges, so Cancel can
		/// drop edits by cloning again.
		/// </summary>
		private IConfiguration _copy;

		private IDeviceService _deviceService;

		private readonly ILanguageManager _langManager;

		private IConfigurationService _configService;

		/// <summary>
		/// Built over _copy, so templates added with save: false exist only in the clone until it
		/// is saved. Reset replaces this manager along with the clone.
		/// </summary>
		private IReportTemplateManager _reportTemplateManager;

		private IClientWorkspace _clientWorkSpace;

		/// <summary>
		/// Key under which NewReportTemplateCallback stores the whole template list in the clone.
		/// </summary>
		private const string ReportTemplatesSourceConfigKey = "ReportTemplatesSource";

		private BarCodeScannerService _barCodeScannerService;

		/// <summary>
		/// Serial numbers of all devices reported by the device service, filled by Load.
		/// </summary>
		private IEnumerable<string> targetDevicesName;

		/// <summary>
		/// Serial numbers chosen by the user. SaveChanges joins them with commas into
		/// TargetDevices.
		/// </summary>
		private ObservableCollection<string> selectedTargerName;

		private ObservableCollection<string> _portNames;

		private ObservableCollection<ReportTemplateModel> _reportTemplates;

		private int _selectedIndex;

		/// <summary>
		/// One entry per key of the visibility map, built by Load. SelectedCheckVisibleName holds
		/// the names currently marked Visible.
		/// </summary>
		private ObservableCollection<ItemViewModel> checkVisibles;

		private ObservableCollection<string> selectedCheckVisibleName;

		/// <summary>
		/// Built lazily from an enum type by the matching property, then reused.
		/// </summary>
		private IEnumerable<EnumMemberViewModel> _qrcodeVersions;

		private IEnumerable<EnumMemberViewModel> _personNameStyles;

		private IEnumerable<EnumMemberViewModel> _displayLanguages;

		private ActivationInfo _activationInfo;

		/// <summary>
		/// Created on first access and reused, unlike the file commands, which are rebuilt on every
		/// get.
		/// </summary>
		private ChildWindowCommand _activationWindowCommand;

		private ChildWindowCommand _eulaWindowCommand;

		/// <summary>
		/// Choice list for the retention check interval, in minutes. 1440 is one day.
		/// </summary>
		public int[] RetentionCheckIntervalMinutesItems
		{
			get;
			set;
		} = new int[7]
		{
			0,
			60,
			90,
			180,
			360,
			720,
			1440
		};


		/// <summary>
		/// Choice list for message retention, in days.
		/// </summary>
		public int[] RetentionInDaysItems
		{
			get;
			set;
		} = new int[4]
		{
			7,
			30,
			60,
			90
		};


		/// <summary>
		/// Pattern for the settings below. The getter reads _copy at the key path. The setter
		/// writes the value there through SetValue, which marks this property name dirty, and then
		/// raises change notification. Only the names listed in SaveServerChange are also sent to
		/// the server.
		/// </summary>
		public bool IsAutoPublish
		{
			get
			{
				return GetValue<bool>("Plugin.AutoPublish");
			}
			set
			{
				SetValue("Plugin.AutoPublish", value);
				OnPropertyChanged("IsAutoPublish");
			}
		}

		public IEnumerable<string> TargetDevicesName
		{
			get
			{
				return targetDevicesName;
			}
			set
			{
				targetDevicesName = value;
			}
		}

		public ObservableCollection<string> SelectedTargerName
		{
			get
			{
				return selectedTargerName;
			}
			set
			{
				selectedTargerName = value;
			}
		}

		public ObservableCollection<string> PortNames
		{
			get
			{
				return _portNames;
			}
			set
			{
				if (_portNames != value)
				{
					_portNames = value;
					OnPropertyChanged("PortNames");
				}
			}
		}

		public ObservableCollection<ReportTemplateModel> ReportTemplates
		{
			get
			{
				return _reportTemplates;
			}
			set
			{
				if (_reportTemplates != value)
				{
					_reportTemplates = value;
					OnPropertyChanged("ReportTemplates");
				}
			}
		}

		/// <summary>
		/// Mirrors EnableAutoPrint, whose setter raises the notification for this name.
		/// </summary>
		public bool ShowAutoPrintOptions => EnableAutoPrint;

		public int SelectedIndex
		{
			get
			{
				return _selectedIndex;
			}
			set
			{
				if (_selectedIndex != value)
				{
					_selectedIndex = value;
					OnPropertyChanged("SelectedIndex");
				}
			}
		}

		public string BarCodeScannerPortName
		{
			get
			{
				return GetValue<string>("BarCodeScannerPortName");
			}
			// The new port is saved at once and opened on a worker thread, so a slow or missing
			// serial port does not freeze the UI. A port that fails to open is logged by Open.
			set
			{
				SetValue("BarCodeScannerPortName", value);
				Task.Run(delegate
				{
					TryOpenPort(value);
				});
				OnPropertyChanged("BarCodeScannerPortName");
			}
		}

		/// <summary>
		/// Runs on the worker started by the BarCodeScannerPortName setter. Any exception from Open
		/// becomes an error notification instead of an unobserved task fault.
		/// </summary>
		private void TryOpenPort(string portname)
		{
			try
			{
				_barCodeScannerService.Open(portname);
			}
			catch (Exception exception)
			{
				ShowErrorNotification(exception);
			}
		}

		/// <summary>
		/// Maps each check name to the text "Visible" or "Collapsed". Load builds the checklist
		/// from this map, and SaveCheckSetting rewrites its values.
		/// </summary>
		public Dictionary<string, object> CheckVisibilitySettings
		{
			get
			{
				return GetValue<Dictionary<string, object>>("ExamViewSetting.Visibility");
			}
			set
			{
				SetValue("ExamViewSetting.Visibility", value);
			}
		}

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

		public ObservableCollection<ItemViewModel> CheckVisibles
		{
			get
			{
				return checkVisibles;
			}
			set
			{
				checkVisibles = value;
			}
		}

		public ObservableCollection<string> SelectedCheckVisibleName
		{
			get
			{
				return selectedCheckVisibleName;
			}
			set
			{
				selectedCheckVisibleName = value;
			}
		}

		/// <summary>
		/// Rewrites every key of the visibility map from the current selection. A key whose name
		/// occurs in the comma-joined selected names gets "Visible", and any other key gets
		/// "Collapsed". With no map it returns without changes. SaveChanges calls it before
		/// ApplyChanges.
		/// </summary>
		private void SaveCheckSetting()
		{
			string selectedNames = string.Join(",", SelectedCheckVisibleName);
			List<string> keys = CheckVisibilitySettings?.Keys.ToList();
			if (keys == null)
			{
				return;
			}
			foreach (string item in keys)
			{
				if (selectedNames.Contains(item))
				{
					CheckVisibilitySettings[item] = "Visible";
				}
				else
				{
					CheckVisibilitySettings[item] = "Collapsed";
				}
			}
		}

		public string DataFolder
		{
			get
			{
				return GetValue<string>("DataFolder");
			}
			set
			{
				SetValue("DataFolder", value);
				OnPropertyChanged("DataFolder");
			}
		}

		public string Url
		{
			get
			{
				return GetValue<string>("Url");
			}
			set
			{
				SetValue("Url", value);
				OnPropertyChanged("Url");
			}
		}

		public string ServerUrl
		{
			get
			{
				return GetValue<string>("ServerUrl");
			}
			set
			{
				SetValue("ServerUrl", value);
				OnPropertyChanged("ServerUrl");
			}
		}

		public string UrlPatientInfo
		{
			get
			{
				return GetValue<string>("UrlPatientInfo");
			}
			set
			{
				SetValue("UrlPatientInfo", value);
				OnPropertyChanged("UrlPatientInfo");
			}
		}

		public string Institution
		{
			get
			{
				return GetValue<string>("Institution");
			}
			set
			{
				SetValue("Institution", value);
				OnPropertyChanged("Institution");
			}
		}

		public string InstitutionId
		{
			get
			{
				return GetValue<string>("InstitutionId");
			}
			set
			{
				SetValue("InstitutionId", value);
				OnPropertyChanged("InstitutionId");
			}
		}

		public string Physician
		{
			get
			{
				return GetValue<string>("Physician");
			}
			set
			{
				SetValue("Physician", value);
				OnPropertyChanged("Physician");
			}
		}

		public string PhysicianCode
		{
			get
			{
				return GetValue<string>("PhysicianCode");
			}
			set
			{
				SetValue("PhysicianCode", value);
				OnPropertyChanged("PhysicianCode");
			}
		}

		public string InstitutionImagePath
		{
			get
			{
				return GetValue<string>("InstitutionImagePath");
			}
			set
			{
				SetValue("InstitutionImagePath", value);
				OnPropertyChanged("InstitutionImagePath");
			}
		}

		public string ImageSignature
		{
			get
			{
				return GetValue<string>("ImageSignature");
			}
			set
			{
				SetValue("ImageSignature", value);
				OnPropertyChanged("ImageSignature");
			}
		}

		public string ReportTemplate
		{
			get
			{
				return GetValue<string>("ReportTemplate");
			}
			set
			{
				SetValue("ReportTemplate", value);
				OnPropertyChanged("ReportTemplate");
			}
		}

		public string ReportTemplateSpleen
		{
			get
			{
				return GetValue<string>("ReportTemplateSpleen");
			}
			set
			{
				SetValue("ReportTemplateSpleen", value);
				OnPropertyChanged("ReportTemplateSpleen");
			}
		}

		public string ReportTitle
		{
			get
			{
				return GetValue<string>("ReportTitle");
			}
			set
			{
				SetValue("ReportTitle", value);
				OnPropertyChanged("ReportTitle");
			}
		}

		public string ReportSignature
		{
			get
			{
				return GetValue<string>("ReportSignature");
			}
			set
			{
				SetValue("ReportSignature", value);
				OnPropertyChanged("ReportSignature");
			}
		}

		public string PersonNameStyle
		{
			get
			{
				return GetValue<string>("PersonNameStyle");
			}
			set
			{
				SetValue("PersonNameStyle", value);
				OnPropertyChanged("PersonNameStyle");
			}
		}

		public string QRCodeVersion
		{
			get
			{
				return GetValue<string>("QRCodeVersion");
			}
			set
			{
				SetValue("QRCodeVersion", value);
				OnPropertyChanged("QRCodeVersion");
			}
		}

		public string DisplayLanguage
		{
			get
			{
				return GetValue<string>("DisplayLanguage");
			}
			// The setter also raises DisplayLanguageChanged, so anything bound to that flag
			// re-evaluates.
			set
			{
				SetValue("DisplayLanguage", value);
				OnPropertyChanged("DisplayLanguage");
				OnPropertyChanged("DisplayLanguageChanged");
			}
		}

		public string TargetDevices
		{
			get
			{
				return GetValue<string>("TargetDevices");
			}
			set
			{
				// No change notification is raised here. SaveChanges sets this just before
				// applying the clone.
				SetValue("TargetDevices", value);
			}
		}

		public bool EnableAutoPrint
		{
			get
			{
				return GetValue<bool>("Plugin.AutoPrint.Enabled");
			}
			set
			{
				SetValue("Plugin.AutoPrint.Enabled", value);
				OnPropertyChanged("EnableAutoPrint");
				RaisePropertyChanged("ShowAutoPrintOptions");
			}
		}

		public bool EnableAutoExportImage
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.ExportImage");
			}
			set
			{
				SetValue("Plugin.AutoExport.ExportImage", value);
				OnPropertyChanged("EnableAutoExportImage");
			}
		}

		public bool EnableAutoExportXml
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.ExportXml");
			}
			set
			{
				SetValue("Plugin.AutoExport.ExportXml", value);
				OnPropertyChanged("EnableAutoExportXml");
			}
		}

		public bool EnableAutoExportJson
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.ExportJson");
			}
			set
			{
				SetValue("Plugin.AutoExport.ExportJson", value);
				OnPropertyChanged("EnableAutoExportJson");
			}
		}

		public string AutoExportOutput
		{
			get
			{
				return GetValue<string>("Plugin.AutoExport.Output");
			}
			set
			{
				SetValue("Plugin.AutoExport.Output", value);
				OnPropertyChanged("AutoExportOutput");
			}
		}

		public bool AutoExportOptionsNewExam
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.OptionsNewExam");
			}
			set
			{
				SetValue("Plugin.AutoExport.OptionsNewExam", value);
				OnPropertyChanged("AutoExportOptionsNewExam");
			}
		}

		public bool AutoExportOptionsExamUpdated
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.OptionsExamUpdated");
			}
			set
			{
				SetValue("Plugin.AutoExport.OptionsExamUpdated", value);
				OnPropertyChanged("AutoExportOptionsExamUpdated");
			}
		}

		public bool AutoExportOptionsExamAssigned
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.OptionsExamAssigned");
			}
			set
			{
				SetValue("Plugin.AutoExport.OptionsExamAssigned", value);
				OnPropertyChanged("AutoExportOptionsExamAssigned");
			}
		}

		public bool AutoExportOptionsReportPublished
		{
			get
			{
				return GetValue<bool>("Plugin.AutoExport.OptionsReportPublished");
			}
			set
			{
				SetValue("Plugin.AutoExport.OptionsReportPublished", value);
				OnPropertyChanged("AutoExportOptionsReportPublished");
			}
		}

		public bool EnableEDC
		{
			get
			{
				return GetValue<bool>("EnableEDC");
			}
			set
			{
				SetValue("EnableEDC", value);
				OnPropertyChanged("EnableEDC");
			}
		}

		public string EDCUrl
		{
			get
			{
				return GetValue<string>("EDCUrl");
			}
			set
			{
				SetValue("EDCUrl", value);
				OnPropertyChanged("EDCUrl");
			}
		}

		public bool EnableESCloud
		{
			get
			{
				return GetValue<bool>("Plugin.ESCloud.Enabled");
			}
			set
			{
				SetValue("Plugin.ESCloud.Enabled", value);
				OnPropertyChanged("EnableESCloud");
			}
		}

		public bool EnableAutoFTP
		{
			get
			{
				return GetValue<bool>("Plugin.FTPUpload.Enabled");
			}
			set
			{
				SetValue("Plugin.FTPUpload.Enabled", value);
				OnPropertyChanged("EnableAutoFTP");
			}
		}

		public bool EnableBindExamPatient
		{
			get
			{
				return GetValue<bool>("Plugin.BindExamPatient.Enabled");
			}
			set
			{
				SetValue("Plugin.BindExamPatient.Enabled", value);
				OnPropertyChanged("EnableBindExamPatient");
			}
		}

		public string FTPPassword
		{
			get
			{
				return GetValue<string>("Plugin.FTPUpload.Password");
			}
			set
			{
				SetValue("Plugin.FTPUpload.Password", value);
				OnPropertyChanged("FTPPassword");
			}
		}

		public string FTPServer
		{
			get
			{
				return GetValue<string>("Plugin.FTPUpload.Server");
			}
			set
			{
				SetValue("Plugin.FTPUpload.Server", value);
				OnPropertyChanged("FTPServer");
			}
		}

		public string FTPUsername
		{
			get
			{
				return GetValue<string>("Plugin.FTPUpload.Username");
			}
			set
			{
				SetValue("Plugin.FTPUpload.Username", value);
				OnPropertyChanged("FTPUsername");
			}
		}

		public string FTPDomain
		{
			get
			{
				return GetValue<string>("Plugin.FTPUpload.Domain");
			}
			set
			{
				SetValue("Plugin.FTPUpload.Domain", value);
				OnPropertyChanged("FTPDomain");
			}
		}

		public int MaxAttempts
		{
			get
			{
				return GetValue<int>("Connectivity.MaxAttempts");
			}
			set
			{
				SetValue("Connectivity.MaxAttempts", value);
				OnPropertyChanged("MaxAttempts");
			}
		}

		public int ErrorRetryInterval
		{
			get
			{
				return GetValue<int>("Connectivity.ErrorRetryInterval");
			}
			set
			{
				SetValue("Connectivity.ErrorRetryInterval", value);
				OnPropertyChanged("ErrorRetryInterval");
			}
		}

		public ReportPublishFormat ReportPublishFormat
		{
			get
			{
				return GetValue<ReportPublishFormat>("ReportPublishFormat");
			}
			set
			{
				SetValue("ReportPublishFormat", value);
				OnPropertyChanged("ReportPublishFormat");
			}
		}

		public bool EnableNewAppointment
		{
			get
			{
				return GetValue<bool>("EnableNewAppointment");
			}
			set
			{
				SetValue("EnableNewAppointment", value);
				OnPropertyChanged("EnableNewAppointment");
			}
		}

		public bool EnableWorklistFastCreation
		{
			get
			{
				return GetValue<bool>("EnableWorklistFastCreation");
			}
			set
			{
				SetValue("EnableWorklistFastCreation", value);
				OnPropertyChanged("EnableWorklistFastCreation");
			}
		}

		public int RetentionCheckIntervalMinutes
		{
			get
			{
				return GetValue<int>("ChannelMessage.RetentionCheckIntervalMinutes");
			}
			set
			{
				SetValue("ChannelMessage.RetentionCheckIntervalMinutes", value);
				OnPropertyChanged("RetentionCheckIntervalMinutes");
			}
		}

		public int RetentionInDays
		{
			get
			{
				return GetValue<int>("ChannelMessage.RetentionInDays");
			}
			set
			{
				SetValue("ChannelMessage.RetentionInDays", value);
				OnPropertyChanged("RetentionInDays");
			}
		}

		public bool SaveRawMessageToDisk
		{
			get
			{
				return GetValue<bool>("ChannelMessage.SaveRawMessageToDisk");
			}
			set
			{
				SetValue("ChannelMessage.SaveRawMessageToDisk", value);
				OnPropertyChanged("SaveRawMessageToDisk");
			}
		}

		public bool EnableUSView
		{
			get
			{
				return GetValue<bool>("EnableUSView");
			}
			set
			{
				SetValue("EnableUSView", value);
				OnPropertyChanged("EnableUSView");
			}
		}

		public bool EnableSearchHIS
		{
			get
			{
				return GetValue<bool>("EnableSearchHIS");
			}
			set
			{
				SetValue("EnableSearchHIS", value);
				OnPropertyChanged("EnableSearchHIS");
			}
		}

		/// <summary>
		/// The key path is "EnableScores", while the dirty mark goes under this property's name,
		/// "EnableFASTScore".
		/// </summary>
		public bool EnableFASTScore
		{
			get
			{
				return GetValue<bool>("EnableScores");
			}
			set
			{
				SetValue("EnableScores", value);
				OnPropertyChanged("EnableFASTScore");
			}
		}

		/// <summary>
		/// Read-only values from the clone. With no setter, they are never marked dirty.
		/// </summary>
		public bool CanEnableFASTScore => GetValue<bool>("CanEnableScores");

		public bool CanEnableUSView => GetValue<bool>("CanEnableUSView");

		public RelayCommand CheckFTPCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Turning this off also sets ReportSignature to null, which marks that property dirty as
		/// well.
		/// </summary>
		public bool ShowSignature
		{
			get
			{
				return GetValue<bool>("ShowSignature");
			}
			set
			{
				SetValue("ShowSignature", value);
				if (!value)
				{
					ReportSignature = null;
				}
				OnPropertyChanged("ShowSignature");
			}
		}

		/// <summary>
		/// Turning this off clears ImageSignature through its setter, so the stored image path is
		/// dropped from the clone too.
		/// </summary>
		public bool UseImageSignature
		{
			get
			{
				return GetValue<bool>("UseImageSignature");
			}
			set
			{
				SetValue("UseImageSignature", value);
				if (!value)
				{
					ImageSignature = null;
				}
				OnPropertyChanged("UseImageSignature");
			}
		}

		public bool IncludePhysicianCommentInQRCode
		{
			get
			{
				return GetValue<bool>("IncludePhysicianCommentInQRCode");
			}
			set
			{
				SetValue("IncludePhysicianCommentInQRCode", value);
				OnPropertyChanged("IncludePhysicianCommentInQRCode");
			}
		}

		public bool EnableClientCalling
		{
			get
			{
				return GetValue<bool>("EnableClientCalling");
			}
			set
			{
				SetValue("EnableClientCalling", value);
				OnPropertyChanged("EnableClientCalling");
			}
		}

		public bool EnableCalling
		{
			get
			{
				return GetValue<bool>("EnableCalling");
			}
			set
			{
				SetValue("EnableCalling", value);
				OnPropertyChanged("EnableCalling");
			}
		}

		public string CallingContent
		{
			get
			{
				return GetValue<string>("CallingContent");
			}
			set
			{
				SetValue("CallingContent", value);
				OnPropertyChanged("CallingContent");
			}
		}

		public string CallingLocation
		{
			get
			{
				return GetValue<string>("CallingLocation");
			}
			set
			{
				SetValue("CallingLocation", value);
				OnPropertyChanged("CallingLocation");
			}
		}

		/// <summary>
		/// CheckFTPCommand can run only while a server name is set.
		/// </summary>
		private bool OnCanCheckFTP()
		{
			return !string.IsNullOrEmpty(FTPServer);
		}

		private async void OnCheckFTP()
		{
			try
			{
				FtpWebRequest req = (FtpWebRequest)WebRequest.Create("ftp://" + FTPServer);
				req.Credentials = new NetworkCredential(FTPUsername, FTPPassword, FTPDomain);
				await req.GetResponseAsync();
				ShowMessage(Resources.Message_Test_Succeed);
			}
			catch (Exception exception)
			{
				ShowErrorMessage(exception);
			}
		}

		public IEnumerable<EnumMemberViewModel> QRCodeVersions
		{
			get
			{
				if (_qrcodeVersions == null)
				{
					_qrcodeVersions = EnumDataSource.FromType<QRCodeCreationOptions>();
				}
				return _qrcodeVersions;
			}
		}

		public IEnumerable<EnumMemberViewModel> PersonNameStyles
		{
			get
			{
				if (_personNameStyles == null)
				{
					_personNameStyles = EnumDataSource.FromType<PersonNameStyle>();
				}
				return _personNameStyles;
			}
		}

		public IEnumerable<EnumMemberViewModel> DisplayLanguages
		{
			get
			{
				if (_displayLanguages == null)
				{
					_displayLanguages = EnumDataSource.FromType<Language>();
				}
				return _displayLanguages;
			}
		}

		/// <summary>
		/// Compares the language chosen in the clone with the language the app runs in now. The
		/// result is false only when the clone holds a value equal to the current language; a
		/// missing value or a null clone gives true. For example, running in English with English
		/// selected gives false, and picking another language gives true.
		/// </summary>
		public bool DisplayLanguageChanged
		{
			get
			{
				string keyPath = "DisplayLanguage";
				Language? enumValue = ((IDynamicObject)_copy)?.GetEnumValue<Language>(keyPath);
				Language currentLanguage = _langManager.CurrentLanguage;
				return !(enumValue.GetValueOrDefault() == currentLanguage && enumValue.HasValue);
			}
		}

		public ActivationInfo ActivationInfo
		{
			get
			{
				return _activationInfo;
			}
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
		/// Worked out again on every read.
		/// </summary>
		public string VersionString => GetDeploymentVersion();

		/// <summary>
		/// Each get builds a new command, and the filter limits the dialog to common image types.
		/// The chosen file goes to OpenImageSignature.
		/// </summary>
		public ICommand OpenImageSignatureCommand => new OpenFileCommand(OpenImageSignature, "Images(*.bmp,*.jpg,*.jpeg,*.png,*.tiff)|*.bmp;*.jpg;*.jpeg;*.png;*.tiff");

		public ICommand OpenInstitutionImagePathCommand => new OpenFileCommand(OpenInstitutionImagePath, "Images(*.bmp,*.jpg,*.jpeg,*.png,*.tiff)|*.bmp;*.jpg;*.jpeg;*.png;*.tiff");

		public ICommand OpenOutputPathCommand => new BrowseFolderCommand(OpenOutputFolder);

		public ICommand OpenReportTemplateCommand => new OpenFileCommand(OpenReportTemplate);

		/// <summary>
		/// The filter allows only .trdp report template files. The chosen file goes to
		/// NewReportTemplate.
		/// </summary>
		public ICommand NewReportTemplateCommand => new OpenFileCommand(NewReportTemplate, "Report Template(*.trdp)|*.trdp");

		public ICommand LaunchDesignerCommand => new RelayCommand(LaunchDesigner);

		public ICommand SaveCommand
		{
			get;
		}

		/// <summary>
		/// Cancel drops the edits through Reset rather than closing the view.
		/// </summary>
		public ICommand CancelCommand => new RelayCommand(Reset);

		/// <summary>
		/// Opens the activation wizard as a modal child window. ActivationCallback runs when that
		/// window closes.
		/// </summary>
		public ICommand OpenActivationWindowCommand
		{
			get
			{
				if (_activationWindowCommand == null)
				{
					_activationWindowCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
					{
						View = "ActivationView",
						Size = new Size(600.0, 360.0),
						Title = Resources.Title_ChildWindow_Activation_Wizard,
						OpenModal = true,
						CanClose = true,
						Callback = ActivationCallback
					}));
				}
				return _activationWindowCommand;
			}
		}

		/// <summary>
		/// A successful activation reloads everything through Reset, which also drops unsaved edits
		/// and fetches the new activation info.
		/// </summary>
		private void ActivationCallback(ChildWindowResult obj)
		{
			bool? result = obj.Result;
			if (result == true)
			{
				Reset();
			}
		}

		public ICommand RestartAppCommand => new RelayCommand(RestartOnLanguageChanged);

		/// <summary>
		/// Does nothing unless the language really changed. The restart waits for the save, and
		/// happens only when it succeeded, local and server changes alike. Restart starts a new
		/// instance before Shutdown ends this one.
		/// </summary>
		private async void RestartOnLanguageChanged()
		{
			if (DisplayLanguageChanged && await SaveChanges())
			{
				System.Windows.Forms.Application.Restart();
				Application.Current.Shutdown();
			}
		}

		public string EulaUrl => GetEulaUrl();

		/// <summary>
		/// Chooses the EULA page under the service endpoint. The culture name comes from the
		/// resources, or from the current culture if the resources have none. A name of "zh-CHS"
		/// gives eula_cn.html; anything else, including null, gives eula_en.html.
		/// </summary>
		private string GetEulaUrl()
		{
			string serviceEndpoint = _serviceManager.GetServiceEndpoint();
			string cultureName = Resources.Culture?.Name;
			if (cultureName == null)
			{
				cultureName = System.Globalization.CultureInfo.CurrentCulture?.Name;
			}
			if (cultureName == "zh-CHS")
			{
				return serviceEndpoint + "/eula/eula_cn.html";
			}
			return serviceEndpoint + "/eula/eula_en.html";
		}

		/// <summary>
		/// These window options carry no callback, unlike the activation window.
		/// </summary>
		public ICommand OpenEulaWindowCommand
		{
			get
			{
				if (_eulaWindowCommand == null)
				{
					_eulaWindowCommand = _container.Resolve<ChildWindowCommand>(new NamedParameter("options", new OpenWindowOptions
					{
						View = "WebView",
						Size = new Size(600.0, 500.0),
						Title = Resources.Activation_EULA_Title,
						OpenModal = true,
						CanClose = true
					}));
				}
				return _eulaWindowCommand;
			}
		}

		/// <summary>
		/// Like the other dialog callbacks below, this acts only when the result is true, so a
		/// cancelled or dismissed dialog leaves the setting unchanged.
		/// </summary>
		private void OpenOutputFolder(bool? result, string fileName)
		{
			if (result == true)
			{
				AutoExportOutput = fileName;
			}
		}

		/// <summary>
		/// The image is copied into the configuration folder under a fixed name, and the path of
		/// that copy is stored. Choosing another image therefore overwrites the earlier copy.
		/// </summary>
		private void OpenImageSignature(bool? result, string fileName)
		{
			if (result == true)
			{
				ImageSignature = CopyFileToWorkspace(fileName, "img_signature");
				OnPropertyChanged("ImageSignature");
			}
		}

		private void OpenInstitutionImagePath(bool? result, string fileName)
		{
			if (result == true)
			{
				InstitutionImagePath = CopyFileToWorkspace(fileName, "img_institution");
				OnPropertyChanged("InstitutionImagePath");
			}
		}

		private void OpenReportTemplate(bool? result, string fileName)
		{
			if (result == true)
			{
				ReportTemplate = fileName;
			}
		}

		/// <summary>
		/// The chosen .trdp file is first copied into the template folder. A child window then
		/// opens with the copy's path as payload, and NewReportTemplateCallback finishes the job.
		/// </summary>
		private void NewReportTemplate(bool? result, string fileName)
		{
			if (result == true)
			{
				fileName = CopyReportTemplate(fileName);
				OpenChildWindow("NewReportTemplateView", Resources.Title_ChildWindow_Add_ReportTemplate, 340, 200, NewReportTemplateCallback, new ReportTemplateModel
				{
					File = fileName
				});
			}
		}

		/// <summary>
		/// The target is ConfigRoot plus the given name with no extension, such as "img_signature".
		/// The copy is skipped when source and target are the same path, compared
		/// case-insensitively, because copying a file onto itself would throw. Otherwise an
		/// existing target is overwritten.
		/// </summary>
		private string CopyFileToWorkspace(string srcFile, string fileNameWithoutExten)
		{
			string targetFile = Path.Combine(_clientWorkSpace.ConfigRoot.FullName, fileNameWithoutExten);
			if (!string.Equals(srcFile, targetFile, StringComparison.OrdinalIgnoreCase))
			{
				File.Copy(srcFile, targetFile, overwrite: true);
			}
			return targetFile;
		}

		/// <summary>
		/// Keeps the file name when the template folder has no file by that name. Otherwise it adds
		/// a yyMMddHHmmss stamp before the extension, so "Liver.trdp" becomes "Liver_", then the
		/// stamp, then ".trdp". The copy is skipped when source and target resolve to the same full
		/// path.
		/// </summary>
		private string CopyReportTemplate(string fileName)
		{
			FileInfo sourceInfo = new FileInfo(fileName);
			string templateFolder = _clientWorkSpace.TemplateRoot.FullName;
			string targetFile = Path.Combine(templateFolder, Path.GetFileName(fileName));
			if (File.Exists(targetFile))
			{
				string stampedName = $"{Path.GetFileNameWithoutExtension(fileName)}_{DateTime.Now:yyMMddHHmmss}{Path.GetExtension(fileName)}";
				targetFile = Path.Combine(templateFolder, stampedName);
			}
			FileInfo targetInfo = new FileInfo(targetFile);
			if (!string.Equals(sourceInfo.FullName, targetInfo.FullName, StringComparison.OrdinalIgnoreCase))
			{
				File.Copy(fileName, targetFile, overwrite: true);
			}
			return targetFile;
		}

		/// <summary>
		/// Only a confirmed window with a ReportTemplateModel payload is handled. The template is
		/// added to the manager without saving, placed first in the list and made the current
		/// report template. The whole list is then written to the clone so that the next save
		/// persists it.
		/// </summary>
		private void NewReportTemplateCallback(ChildWindowResult obj)
		{
			bool? result = obj.Result;
			if (result == true)
			{
				if (obj.Payload is ReportTemplateModel reportTemplateModel)
				{
					reportTemplateModel.SelectionName = reportTemplateModel.DisplayName;
					_reportTemplateManager.Add(reportTemplateModel, save: false);
					ReportTemplates?.Insert(0, reportTemplateModel);
					ReportTemplate = reportTemplateModel.File;
					SetValue<IList<ReportTemplateModel>>(ReportTemplatesSourceConfigKey, ReportTemplates);
				}
			}
		}

		/// <summary>
		/// Reads from the clone, never from the shared configuration.
		/// </summary>
		private T GetValue<T>(string key)
		{
			return _copy.GetValue<T>(key);
		}

		/// <summary>
		/// The compiler fills caller with the calling member's name, which for a property setter is
		/// the property name, such as "MaxAttempts". SaveServerChange later tests that name with
		/// IsDirty. An existing mark is simply set to true again.
		/// </summary>
		private void SetValue<T>(string key, T value, [CallerMemberName] string caller = "")
		{
			_copy.SetValue(key, value);
			if (_dirtyCheck.TryGetValue(caller, out _))
			{
				_dirtyCheck[caller] = true;
			}
			else
			{
				_dirtyCheck.Add(caller, value: true);
			}
		}

		/// <summary>
		/// Save is always enabled.
		/// </summary>
		private bool OnSaveCanExecute()
		{
			return true;
		}

		private bool IsDirty(string property)
		{
			return _dirtyCheck.ContainsKey(property);
		}

		/// <summary>
		/// Order matters here. Export output is checked first, then the visibility map and the
		/// device list are written into _copy so that ApplyChanges picks them up, and the server
		/// changes go last. The result tells whether everything, the server changes included, was
		/// saved.
		/// </summary>
		private async Task<bool> SaveChanges()
		{
			// Exporting images, JSON or XML needs an output folder. Without one the save stops
			// here and nothing is applied.
			if (string.IsNullOrEmpty(AutoExportOutput) && (EnableAutoExportImage || EnableAutoExportJson || EnableAutoExportXml))
			{
				_messageService.ShowMessage(Resources.Message_AutoExportOutputEmpty, 2000, 80);
				return false;
			}
			SaveCheckSetting();
			// Written through the setter so that the value lands in the clone before ApplyChanges
			// copies the clone.
			TargetDevices = String.Join(",", this.SelectedTargerName);
			_configuration.ApplyChanges(_copy);
			_configuration.Save();
			// After Save, the clone counts as clean.
			_copy.IsDirty = false;
			await _serviceManager.GetActivationInfoAsync();
			Tuple<bool, string> serverResult = await SaveServerChange();
			// Only a full server success clears the dirty marks and closes the view with a true
			// result. On failure the marks stay, so a retry resends the same server keys, and the
			// error text is shown.
			if (serverResult.Item1)
			{
				this._dirtyCheck.Clear();
				base.ViewContainer?.Close(true);
			}
			else
			{
				_messageService.ShowMessage(serverResult.Item2, 2000, 80);
			}
			return serverResult.Item1;
		}

		/// <summary>
		/// Builds one change set from the dirty properties that live on the server, mapping each
		/// property name to its server key path. For example, a dirty Institution becomes
		/// "Reporting.Standard.InstitutionName". The set goes out in a single Set call under
		/// "Desktop", and only if something changed. Any exception gives false with the exception
		/// text, so nothing is thrown to the caller.
		/// </summary>
		private async Task<Tuple<bool, string>> SaveServerChange(string field = null)
		{
			try
			{
				// The ExpandoObject is used through IDictionary so that dotted key paths can be
				// added as plain entries.
				IDictionary<string, object> changes = new ExpandoObject();
				bool anyChanged = false;
				if (IsDirty("EnableESCloud"))
				{
					changes["Plugin.ESCloud.Enabled"] = EnableESCloud;
					anyChanged = true;
				}
				if (IsDirty("EnableBindExamPatient"))
				{
					changes["Plugin.BindExamPatient.Enabled"] = EnableBindExamPatient;
					anyChanged = true;
				}
				if (IsDirty("EnableAutoFTP"))
				{
					changes["Plugin.FTPUpload.Enabled"] = EnableAutoFTP;
					anyChanged = true;
				}
				if (IsDirty("Institution"))
				{
					changes["Reporting.Standard.InstitutionName"] = Institution;
					anyChanged = true;
				}
				if (IsDirty("InstitutionId"))
				{
					changes["Reporting.Standard.InstitutionId"] = InstitutionId;
					anyChanged = true;
				}
				if (IsDirty("ReportTitle"))
				{
					changes["Reporting.Standard.Title"] = ReportTitle;
					anyChanged = true;
				}
				if (IsDirty("MaxAttempts"))
				{
					changes["Connectivity.MaxAttempts"] = MaxAttempts;
					anyChanged = true;
				}
				if (IsDirty("ErrorRetryInterval"))
				{
					changes["Connectivity.ErrorRetryInterval"] = ErrorRetryInterval;
					anyChanged = true;
				}
				if (IsDirty("QRCodeVersion"))
				{
					changes["Reporting.Standard.QRCodeVersion"] = QRCodeVersion;
					anyChanged = true;
				}
				if (IsDirty("IsAutoPublish"))
				{
					changes["Plugin.AutoPublish"] = IsAutoPublish;
					anyChanged = true;
				}
				if (IsDirty("RetentionCheckIntervalMinutes"))
				{
					changes["ChannelMessage.RetentionCheckIntervalMinutes"] = RetentionCheckIntervalMinutes;
					anyChanged = true;
				}
				if (IsDirty("RetentionInDays"))
				{
					changes["ChannelMessage.RetentionInDays"] = RetentionInDays;
					anyChanged = true;
				}
				if (IsDirty("SaveRawMessageToDisk"))
				{
					changes["ChannelMessage.SaveRawMessageToDisk"] = SaveRawMessageToDisk;
					anyChanged = true;
				}
				if (IsDirty("EnableClientCalling"))
				{
					changes["EnableClientCalling"] = EnableClientCalling;
					anyChanged = true;
					// Changing client calling asks the user, on the UI thread at idle priority,
					// whether to restart the client now. Yes starts a new instance and shuts this
					// one down. The prompt is only queued here, so the code below carries on
					// without waiting for the answer.
					ExecuteOnUIThread(delegate
					{
						MessageBoxResult messageBoxResult = CustomMessageBox.Show("此操作需要重启客户端程序。确认是否重启？", Resources.UserConfirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (messageBoxResult == MessageBoxResult.Yes)
						{
							System.Windows.Forms.Application.Restart();
							Application.Current.Shutdown();
						}
					}, DispatcherPriority.ApplicationIdle);
				}
				if (anyChanged)
				{
					await _configService.Set("Desktop", changes);
				}
				return new Tuple<bool, string>(item1: true, null);
			}
			catch (Exception ex)
			{
				return new Tuple<bool, string>(item1: false, ex.ToString());
			}
		}

		/// <summary>
		/// Starts the Telerik report designer maximized. If a process with that name is already
		/// running, a message is shown instead. The executable is found by file name alone.
		/// </summary>
		private void LaunchDesigner()
		{
			if (System.Diagnostics.Process.GetProcessesByName("Telerik.ReportDesigner").Length != 0)
			{
				_messageService.ShowMessage(Resources.Message_DesignerIsRunning, 2000, 80);
			}
			else
			{
				System.Diagnostics.Process.Start(new ProcessStartInfo
				{
					FileName = "Telerik.ReportDesigner.exe",
					WindowStyle = ProcessWindowStyle.Maximized
				});
			}
		}

		private static string GetDeploymentVersion()
		{
			System.Version version = System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed ? System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion : GetClientVersion();
			return $"Version {version}";
		}

		/// <summary>
		/// Reads the version attribute of assemblyIdentity from the .manifest file next to the
		/// executing assembly. A missing file, or any failure such as a missing element or an
		/// unparsable version, falls back to the assembly's own version.
		/// </summary>
		private static System.Version GetClientVersion()
		{
			try
			{
				string manifestPath = Assembly.GetExecutingAssembly().Location + ".manifest";
				if (File.Exists(manifestPath))
				{
					XDocument xDocument = XDocument.Load(manifestPath);
					XNamespace xNamespace = "urn:schemas-microsoft-com:asm.v1";
					return new System.Version(xDocument.Element(xNamespace.GetName("assembly")).Element(xNamespace.GetName("assemblyIdentity")).Attribute("version").Value);
				}
			}
			catch
			{
			}
			return Assembly.GetExecutingAssembly().GetName().Version;
		}

		/// <summary>
		/// Order matters: the clone must exist before the template manager is resolved over it and
		/// before any property is read. Init and Load then run on worker threads, so the
		/// collections fill in after the constructor returns.
		/// </summary>
		public SettingViewModel(IServiceContainer scope, IMessageService messageService)
			: base(scope)
		{
			_copy = base._configuration.Clone();
			_langManager = scope.Resolve<ILanguageManager>();
			_configService = scope.Resolve<IConfigurationService>();
			base._serviceManager = scope.Resolve<IServiceManager>();
			_reportTemplateManager = scope.Resolve<IReportTemplateManager>(new NamedParameter("conf", _copy));
			_deviceService = scope.Resolve<IDeviceService>();
			_clientWorkSpace = scope.Resolve<IClientWorkspace>();
			base._messageService = messageService;
			// The command wraps the async save and ignores its result. RestartOnLanguageChanged
			// awaits the same method and uses the result.
			SaveCommand = new RelayCommand(async () => await SaveChanges(), OnSaveCanExecute);
			CheckFTPCommand = new RelayCommand(OnCheckFTP, OnCanCheckFTP);
			_barCodeScannerService = scope.Resolve<BarCodeScannerService>();
			PortNames = new ObservableCollection<string>(_barCodeScannerService.GetPortNames());
			SelectedTargerName = new ObservableCollection<string>();
			SelectedCheckVisibleName = new ObservableCollection<string>();
			checkVisibles = new ObservableCollection<ItemViewModel>();
			Init();
			Task.Run((Func<Task>)Load);
		}

		/// <summary>
		/// Server values are loaded on a worker thread, and only once the view exists.
		/// </summary>
		protected override void OnViewLoaded()
		{
			base.OnViewLoaded();
			Task.Factory.StartNew(LoadServerSetting);
		}

		/// <summary>
		/// Fetches five values from the configuration service, then sets them on the UI thread
		/// through the normal setters. Those setters mark the properties dirty, so the same
		/// callback clears the marks; otherwise a save with no user edits would resend them. An
		/// error shows a message, and finally resets IsBusy.
		/// </summary>
		private async void LoadServerSetting()
		{
			try
			{
				base.IsBusy = true;
				string institutionId = await _configService.Get<string>("Reporting.Standard.InstitutionId");
				string qrcodeVersion = await _configService.Get<string>("Reporting.Standard.QRCodeVersion");
				bool saveRawMessageToDisk = await _configService.Get<bool>("ChannelMessage.SaveRawMessageToDisk");
				int retentionCheckIntervalMinutes = await _configService.Get<int>("ChannelMessage.RetentionCheckIntervalMinutes");
				int retentionInDays = await _configService.Get<int>("ChannelMessage.RetentionInDays");
				base.ExecuteOnUIThread(delegate
				{
					InstitutionId = institutionId;
					QRCodeVersion = qrcodeVersion;
					RetentionInDays = retentionInDays;
					RetentionCheckIntervalMinutes = retentionCheckIntervalMinutes;
					SaveRawMessageToDisk = saveRawMessageToDisk;
					base.IsBusy = false;
					_dirtyCheck.Clear();
				}, DispatcherPriority.ApplicationIdle);
			}
			catch (Exception ex)
			{
				base.ShowErrorMessage(ex);
			}
			finally
			{
				base.IsBusy = false;
			}
		}

		/// <summary>
		/// Loads the device serial numbers. With exactly one device, that device is selected
		/// automatically. Otherwise the saved comma-separated TargetDevices text is split and each
		/// name is added on the UI thread, so "A1,B2" adds "A1" and "B2". One checklist entry is
		/// then added per visibility key, and keys whose value is "Visible" are preselected.
		/// </summary>
		private async Task Load()
		{
			IEnumerable<Device> devices = await _deviceService.GetAll();
			TargetDevicesName = devices?.Select((Device t) => t.SerialNumber);
			if (this.TargetDevicesName?.Count() == 1)
			{
				SelectedTargerName = new ObservableCollection<string>(this.TargetDevicesName);
			}
			else
			{
				string targetDevices = TargetDevices;
				if (targetDevices != null)
				{
					targetDevices.Split(',').ToList().ForEach(delegate (string x)
					{
						base.ExecuteOnUIThread(delegate
						{
							this.SelectedTargerName.Add(x);
						}, DispatcherPriority.ApplicationIdle);
					});
				}
			}
			foreach (KeyValuePair<string, object> keyValuePair in CheckVisibilitySettings)
			{
				// Collections bound to the view are changed only on the UI thread.
				base.ExecuteOnUIThread(delegate
				{
					checkVisibles.Add(new ItemViewModel
					{
						Name = keyValuePair.Key,
						Value = keyValuePair.Value.ToString()
					});
					if (keyValuePair.Value.ToString() == "Visible")
					{
						SelectedCheckVisibleName.Add(keyValuePair.Key);
					}
				}, DispatcherPriority.ApplicationIdle);
			}
		}

		/// <summary>
		/// Builds the template list on a thread pool thread. Templates sort by language through
		/// TemplateLanguageComparer, then by display name. Each template gets a SelectionName of "[
		/// description ] name" when it has a language, or just its display name otherwise. The lazy
		/// query runs when the ObservableCollection is built, and activation info is fetched after
		/// that.
		/// </summary>
		private void Init()
		{
			ThreadPool.QueueUserWorkItem(async delegate
			{
				IEnumerable<ReportTemplateModel> templates = _reportTemplateManager.GetReportTemplates()
					.OrderBy((ReportTemplateModel x) => x.Language, new TemplateLanguageComparer())
					.ThenBy((ReportTemplateModel x) => x.DisplayName)
					.Select(delegate (ReportTemplateModel reportTemplateModel)
					{
						if (!string.IsNullOrEmpty(reportTemplateModel.Language))
						{
							string enumDescription = _enumHelper.GetEnumDescription(_langManager.GetLanguage(reportTemplateModel.Language));
							reportTemplateModel.SelectionName = "[ " + enumDescription + " ] " + reportTemplateModel.DisplayName;
						}
						else
						{
							reportTemplateModel.SelectionName = reportTemplateModel.DisplayName;
						}
						return reportTemplateModel;
					});
				ReportTemplates = new ObservableCollection<ReportTemplateModel>(templates);
				ActivationInfo = await _serviceManager.GetActivationInfoAsync();
			});
			_serviceManager.Activated += ServiceManager_Activated;
		}

		/// <summary>
		/// Drops the unsaved edits: a new copy of the configuration (and a template manager on it), no dirty marks, the
		/// templates and activation read again, and every bound property refreshed.
		/// </summary>
		private void Reset()
		{
			_copy = base._configuration.Clone();
			_reportTemplateManager = _container.Resolve<IReportTemplateManager>(new NamedParameter("conf", _copy));
			_dirtyCheck.Clear();
			// Detached before Init attaches it again, so the handler is not registered twice.
			_serviceManager.Activated -= ServiceManager_Activated;
			Init();
			// An empty property name tells bindings that every property changed.
			OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// Keeps ActivationInfo in step with the activations raised by the service manager.
		/// </summary>
		private void ServiceManager_Activated(object sender, ActivationEventArgs e)
		{
			ActivationInfo = e.ActivationInfo;
		}
	}
}
