/*
 * Drives the license activation screen, where the user enters a license either as the text of a
 * .lic file or as an access code. An access code is first posted to the configured online
 * activation URL to obtain the license text, and that text is then applied through the service
 * manager. The resulting ActivationInfo is stored in a property whose setter also refreshes the
 * derived AppIsActivated and LicenseMention bindings. After a successful activation, a JSON
 * payload in the license's Version field is copied into configuration settings. StartApp hands
 * ActivationInfo back to the opener through the view container payload and closes the window.
 */
using Telvevan.Core;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;

using Newtonsoft.Json;

using System;
using System.Deployment.Application;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ActivationViewModel : ViewModelBase
    {
        private IViewContainer _childWindow;
        private string _licenseText;
        private string _licenseCode;
        private string _errorMessage;
        private ActivationInfo _activationInfo;
        private bool _showLicenseMention;
        /// <summary>
        /// File dialog filter in "description|pattern" form, so the open dialog lists only .lic
        /// files.
        /// </summary>
        private const string licenseFileFilter = "License File (*.lic)|*.lic";
        /// <summary>
        /// ApplyLicenseCommand receives one of these two strings as its parameter, and both
        /// CanApplyLicense and ApplyLicenseAsync pick the code path or the file path by comparing
        /// against them.
        /// </summary>
        private const string licenseType_Code = "Code";
        private const string licenseType_File = "File";

        private readonly string _onlineActivationUrl;

        public ActivationViewModel(IServiceContainer scope)
            : base(scope)
        {
            _serviceManager = scope.Resolve<IServiceManager>();
            // GetLicenseByCode posts access codes to this URL, which is read once from the
            // "OnlineActivationUrl" configuration key.
            _onlineActivationUrl = _configuration.GetStringValue("OnlineActivationUrl");
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            // Only the exact string "QueryActivationInfoOnOpen" triggers a status query; any other
            // or null payload leaves ActivationInfo unset until a license is applied.
            var payload = ViewContainer?.Payload?.ToString();

            if (payload == "QueryActivationInfoOnOpen")
            {
                ExecuteOnBackgroudThread(HandleActivationQuery);
            }
        }

        public ICommand OpenLicenseFileCommand
        {
            get 
            {
                // Each read of the property builds a new command, and OpenLicenseFile receives the
                // dialog result together with the chosen file name.
                return new OpenFileCommand(OpenLicenseFile, licenseFileFilter);
            }
        }

        public ICommand ApplyLicenseCommand
        {
            get 
            {
                // The command parameter is the license type; for example, "Code" is enabled only
                // while LicenseCode holds non-whitespace text.
                return new RelayCommand<string>(ApplyLicenseAsync, CanApplyLicense);
            }
        }

        public ICommand StartUseAppCommand
        {
            get
            {
                return new RelayCommand(StartApp);
            }
        }

        /// <summary>
        /// A null ActivationInfo counts as not activated, so LicenseMention shows the not-licensed
        /// message before any query or apply.
        /// </summary>
        public bool AppIsActivated => ActivationInfo?.IsActivated ?? false;

        public string ServiceEndpoint =>
            _serviceManager?.GetServiceEndpoint();

        public string LicenseMention =>
           AppIsActivated ? Resources.Activation_Message_Licensed : Resources.Activation_Message_NotLicensed;

        public string LicenseText
        {
            get
            {
                return _licenseText;
            }
            set
            {
                if (_licenseText != value)
                {
                    _licenseText = value;

                    OnPropertyChanged(nameof(LicenseText));
                }
            }
        }

        public string LicenseCode
        {
            get
            {
                return _licenseCode;
            }
            set
            {
                if (_licenseCode != value)
                {
                    _licenseCode = value;

                    OnPropertyChanged(nameof(LicenseCode));
                }
            }
        }
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;

                    OnPropertyChanged(nameof(ErrorMessage));
                }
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
                if (!object.ReferenceEquals(_activationInfo, value))
                {
                    _activationInfo = value;

                    // AppIsActivated and LicenseMention are computed from ActivationInfo and have
                    // no setters, so they are raised here; without this, bound views would keep
                    // stale values.
                    OnPropertyChanged("ActivationInfo");
                    OnPropertyChanged("AppIsActivated");
                    OnPropertyChanged("LicenseMention");
                }
            }
        }

        private void ApplyLicenseAsync(string arg)
        {
            // IsBusy is set before the background work starts and cleared only in its finally
            // block, so it stays true across every await below.
            IsBusy = true;

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    if (arg == licenseType_Code)
                    {
                        // On failure GetLicenseByCode returns null after setting ErrorMessage
                        // itself, so nothing is applied and that message stays visible.
                        var lic = await this.GetLicenseByCode(this.LicenseCode);
                        if (lic != null)
                        {
                            ActivationInfo = await _serviceManager.ApplyLicense(lic);
                            ErrorMessage = ActivationInfo.Message;
                        }
                    }
                    else if (arg == licenseType_File)
                    {
                        // The file path sends the raw text loaded by OpenLicenseFile, with no
                        // online lookup.
                        ActivationInfo = await _serviceManager.ApplyLicense(LicenseText);
                        ErrorMessage = ActivationInfo.Message;
                    }

                    // Configuration changes only when activation succeeded and Version looks like
                    // a JSON object; a Version such as "1.0" does not start with "{" and is
                    // skipped.
                    if (ActivationInfo?.IsActivated == true &&
                        !string.IsNullOrEmpty(ActivationInfo.License.Version) &&
                        ActivationInfo.License.Version.StartsWith("{"))
                    {
                        // Parse or save errors here are only logged, so ErrorMessage keeps the
                        // activation message instead of the exception text.
                        try
                        {
                            var payload = JsonConvert.DeserializeObject<LicensePayload>(ActivationInfo.License.Version);

                            if (payload != null)
                            {
                                if (!string.IsNullOrEmpty(payload.InstitutionName))
                                    _configuration.SetValue("Institution", payload.InstitutionName);
                                if (!string.IsNullOrEmpty(payload.InstitutionId))
                                    _configuration.SetValue("InstitutionId", payload.InstitutionId);

                                // The Can* flags always mirror the license, while the Enable*
                                // setting is forced off only when the license disallows it:
                                // EnableScores false writes false to both keys, and true writes
                                // CanEnableScores and leaves any existing EnableScores choice.
                                _configuration.SetValue("CanEnableScores", payload.EnableScores);
                                if (!payload.EnableScores)
                                    _configuration.SetValue("EnableScores", payload.EnableScores);

                                _configuration.SetValue("CanEnableUSView", payload.EnableUSView);
                                if (!payload.EnableUSView)
                                    _configuration.SetValue("EnableUSView", payload.EnableUSView);

                                // Saves only when one of the SetValue calls actually marked the
                                // configuration as changed.
                                if (_configuration.IsDirty)
                                    _configuration.Save();
                            }
                        } catch(Exception ex)
                        {
                            _log.Error(ex);
                        }
                    }

                    return;
                }
                catch (Exception ex)
                {
                    // Any exception from the lookup or apply steps, including a null result
                    // reaching the Message read, is shown as its message text.
                    ErrorMessage = ex.Message;

                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        private bool CanApplyLicense(string arg)
        {
            if (arg == licenseType_Code)
            {
                return !string.IsNullOrWhiteSpace(LicenseCode);
            }
            else
            {
                // Any parameter other than the two license types keeps the command disabled.
                return arg == licenseType_File && !string.IsNullOrWhiteSpace(LicenseText);
            }
        }

        private void StartApp()
        {
            // The opener reads ActivationInfo from the payload after the window closes with a true
            // result.
            ViewContainer.Payload = ActivationInfo;
            ViewContainer.Close(true);
        }

        private void OpenLicenseFile(bool? result, string filename)
        {
            // Only a confirmed dialog loads the file; a false or null result leaves LicenseText
            // unchanged.
            if (result == true)
            {
                var text = File.ReadAllText(filename);
                LicenseText = text;
                // Clears the message left by any earlier attempt, because new license text is now
                // loaded.
                ErrorMessage = null;
            }
        }

        public string VersionString =>
            GetDeploymentVersion();
        private static string GetDeploymentVersion()
        {
            var version = ApplicationDeployment.IsNetworkDeployed
              ? ApplicationDeployment.CurrentDeployment.CurrentVersion
              : Assembly.GetExecutingAssembly().GetName().Version;

            return string.Format("Version {0}", version);
        }

        private async Task<string> GetLicenseByCode(string licCode)
        {
            try
            {
                var request = new ActivateRequest { AccessCode = licCode };
                // The request body is serialized as JSON holding the single AccessCode property.
                var response = await new HttpClient().PostAsJsonAsync(this._onlineActivationUrl, request);
                // A 2xx reply is read as ActivateResponse and its Raw text becomes the license,
                // while 404 means an unknown or unlicensed code; any other status is reported as a
                // number and name, e.g. "500 InternalServerError".
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.EnsureSuccessStatusCode()?.Content?.ReadAsAsync<ActivateResponse>();
                    return result?.Raw;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    ErrorMessage = Resources.Activation_InvalidCodeOrUnlicensed;
                    return null;
                }

                ErrorMessage = string.Format(Resources.Activation_OnlineActivationError, $"{(int)response.StatusCode} {response.StatusCode}");
                return null;
            }
            catch (Exception ex)
            {
                // Network and deserialization errors become a formatted message and a null result,
                // so the caller applies nothing.
                ErrorMessage = string.Format(Resources.Activation_OnlineActivationError, ex.Message);
                return null;
            }
        }

        private async void HandleActivationQuery()
        {
            // The license mention appears right away, showing the not-licensed text until the
            // query result arrives and updates it.
            ShowLicenseMention = true;

            ActivationInfo = await _serviceManager.GetActivationInfoAsync();
        }

        private class ActivateRequest
        {
            public string AccessCode { get; set; }
        }
        private class ActivateResponse
        {
            public string Raw { get; set; }

            public string Message { get; set; }
        }

        public bool ShowLicenseMention
        {
            get { return _showLicenseMention; }
            set
            {
                if (_showLicenseMention != value)
                {
                    _showLicenseMention = value;

                    OnPropertyChanged(nameof(ShowLicenseMention));

                }
            }
        }
    }
}
