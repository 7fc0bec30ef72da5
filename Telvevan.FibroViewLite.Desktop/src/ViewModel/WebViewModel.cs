/*
 * Supplies a web view with its address and holds the state for applying a license text. On load,
 * the view container's payload becomes Url when it is a Uri or a string that forms a well-formed
 * URI. ApplyLicenseAsync posts LicenseText to the service endpoint's "setlicense" path. It stores
 * the returned ActivationInfo and its message, or the request error, in ErrorMessage, and StartApp
 * passes ActivationInfo back through the payload and closes the view.
 */
using Telvevan.Core;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;
using WebClient = Telvevan.Core.WebClient;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{

    public class WebViewModel : ViewModelBase
    {
        public WebViewModel(IServiceContainer scope)
            : base(scope)
        {
            _serviceManager = scope.Resolve<IServiceManager>();
        }
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            var payload = ViewContainer?.Payload;
            // A Uri payload is used as is. Any other payload is converted with ToString and
            // accepted only if it is a well-formed relative or absolute URI. A null payload, or
            // text that fails that check, leaves Url unchanged.
            if (payload is Uri)
            {
                Url = (Uri)payload;
            }
            else if (Uri.IsWellFormedUriString(payload?.ToString(), UriKind.RelativeOrAbsolute))
            {
                Url = new Uri(payload?.ToString(), UriKind.RelativeOrAbsolute);
            }
        }
        private IViewContainer _childWindow;

        private string _licenseText;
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
                    OnPropertyChanged("LicenseText");
                    // Also notifies ApplyLicenseEnabled, so anything bound to it is re-evaluated
                    // whenever the license text changes.
                    OnPropertyChanged("ApplyLicenseEnabled");
                }
            }
        }

        private string _errorMessage;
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
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        private ActivationInfo _activationInfo;
        public ActivationInfo ActivationInfo
        {
            get
            {
                return _activationInfo;
            }
            set
            {
                // Compared by reference; a change also refreshes AppIsActivated and
                // LicenseMention, which are raised alongside it.
                if (_activationInfo != value)
                {
                    _activationInfo = value;
                    OnPropertyChanged("ActivationInfo");
                    OnPropertyChanged("AppIsActivated");
                    OnPropertyChanged("LicenseMention");
                }
            }
        }

        private bool _showLicenseMention;
        public bool ShowLicenseMention
        {
            get
            {
                return _showLicenseMention;
            }
            set
            {
                if (_showLicenseMention != value)
                {
                    _showLicenseMention = value;
                    OnPropertyChanged("ShowLicenseMention");
                }
            }
        }

        private IServiceManager _serviceManager;
        public Uri Url { get; internal set; }

        private void ApplyLicenseAsync()
        {
            ExecuteOnUIThread(() =>
            {
                IsBusy = true;
            }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            // The post runs in a task started with an async lambda that this method does not
            // await, so the method returns while the request is still pending.
            Task.Factory.StartNew(async () =>
            {
                var webClient = new WebClient();

                // The address is the service endpoint followed by "/setlicense", and the body is
                // the raw license text.
                string url = _serviceManager.GetServiceEndpoint() + "/" + "setlicense";
                var content = new StringContent(LicenseText);
                var result = await webClient.Post<ActivationInfo>(url, content);
                if (result.HasError)
                {
                    ErrorMessage = result.Error;
                }
                else
                {
                    if (result.Value != null)
                    {
                        ActivationInfo = result.Value;
                        // On success the server's Message is also written to ErrorMessage, so that
                        // property carries status text as well as errors.
                        ErrorMessage = result.Value.Message;
                    }
                    else
                    {
                        ErrorMessage = "Todo";
                    }
                }
            });
            ExecuteOnUIThread(() =>
            {
                IsBusy = false;
            }, DispatcherPriority.ApplicationIdle);
        }
        private void StartApp()
        {
            // The caller receives the current ActivationInfo, which is still null if no license
            // result was stored, and Close(true) reports success.
            ViewContainer.Payload = ActivationInfo;
            ViewContainer.Close(true);
        }
    }
}
