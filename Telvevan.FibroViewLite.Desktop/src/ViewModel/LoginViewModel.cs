/*
 * Drives the login window: signing in to a server, resetting a password with a recovery code, and
 * checking that a server responds, while the view switches between login, lock and reset visual
 * states. Input properties carry data-annotation rules, and ValidateModel checks only the fields
 * each action needs and writes the messages into ErrorMessage. A successful login pings the
 * server, authenticates through the user manager, connects the service manager, saves the endpoint
 * to configuration and closes the window. An unlicensed server instead gets a confirmation dialog
 * before the connection is made. The endpoint is shown without scheme or slashes and is rebuilt as
 * an http URL for every request and for saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Telvevan.Core;
using Telvevan.Core.Helpers;
using Telvevan.Core.Presentation;
using Telvevan.FibroViewLite.Client;
using Telvevan.FSConnect.Localization;

namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// These strings are passed as VisualStateManager state names, so they must match the
        /// states defined in the view.
        /// </summary>
        private const string State_Login = "Login";
        private const string State_Lock = "Lock";
        private const string State_Reset = "Reset";

        /// <summary>
        /// Holds the last accepted payload state; a later load whose payload is missing or
        /// unrecognised reapplies it.
        /// </summary>
        private string _pendingViewState;

        public string AppName { get {  return _configuration.GetStringValue("AppName"); } }

        private string _serverEndpoint;
        private string _username;
        private string _password;
        private string _comfirmPassword;
        private string _recoveryCode;
        private string _errorMessage;
        private IUserManager _userManager;
        private bool _isPromptingLicense;

        public LoginViewModel(IServiceContainer scope) : base(scope)
        {
            _userManager = _container.Resolve<IUserManager>();
            _serviceManager = _container.Resolve<IServiceManager>();

            // Pre-fills the name of a user who is already signed in, so only the password needs
            // re-entering.
            if (_userManager?.CurrentUser != null)
            {
                UserName = _userManager.CurrentUser.UserName;
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            // Payloads other than the three state names are ignored, and any previous pending
            // state is left unchanged.
            string state = ViewContainer?.Payload?.ToString();
            if (state == State_Lock || state == State_Login || state == State_Reset)
            {
                _pendingViewState = state;
            }

            if(!String.IsNullOrEmpty(_pendingViewState))
            {
                GoToVisualState(_pendingViewState);
            }
        }

        /// <summary>
        /// The pattern requires a letter followed by 1 to 15 word characters: "a1" passes, while
        /// "1abc" and a single letter fail.
        /// </summary>
        [Display(Name = nameof(Resources.LoginView_UserName), ResourceType = typeof(Resources))]
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"^[a-zA-Z]\w{1,15}$", ErrorMessage = "{0}只能包含字母、数字、下划线, 以字母开头, 长度2~16。")]
        public string UserName
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// RegularExpressionAttribute accepts a value only when the match covers the whole string,
        /// so this behaves as 4 to 16 word characters: "abc" fails, and so does a 17-character
        /// value.
        /// </summary>
        [Display(Name = nameof(Resources.LoginView_Password), ResourceType = typeof(Resources))]
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"\w{4,16}$", ErrorMessage = "{0}只能包含字母、数字、下划线, 长度4~16。")]
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Must equal Password; it is checked only during a reset, not during a login.
        /// </summary>
        [Display(Name = nameof(Resources.LoginView_ComfirmPassword), ResourceType = typeof(Resources))]
        [Compare(nameof(Password))]
        public string ComfirmPassword
        {
            get => _comfirmPassword;
            set
            {
                _comfirmPassword = value;
                OnPropertyChanged("ComfirmPassword");
            }
        }

        [Display(Name = nameof(Resources.LoginView_RecoveryCode), ResourceType = typeof(Resources))]
        [Required(AllowEmptyStrings = false)]
        public string RecoveryCode
        {
            get => _recoveryCode;
            set
            {
                _recoveryCode = value;
                OnPropertyChanged("RecoveryCode");
            }
        }

        [Required(AllowEmptyStrings = false)]
        public string ServerEndpoint
        {
            get
            {
                if (String.IsNullOrEmpty(_serverEndpoint))
                {
                    _serverEndpoint = _configuration.GetValue<string>("Server.EndPoint").ToLower().Replace("http://", "").Replace("/", "");
                }

                return _serverEndpoint;
            }

            set
            {
                _serverEndpoint = value;
                OnPropertyChanged("ServerEndpoint");
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Each read builds a new RelayCommand instance.
        /// </summary>
        public ICommand PingServerCommand => new RelayCommand(PingServer);
        public ICommand LoginCommand => new RelayCommand(Login);
        public ICommand ResetPasswordCommand => new RelayCommand(ResetPasswordAsync);
        public ICommand GoToStateCommand => new RelayCommand<string>(GoToVisualState);

        /// <summary>
        /// Only reports reachability through a transient message and the log, and changes no state;
        /// exceptions are caught, so nothing escapes this async void method.
        /// </summary>
        private async void PingServer()
        {
            string pingUrl = $"http://{ServerEndpoint}/ping";
            try
            {
                _log.Info($"LoginView, start to ping service at {pingUrl}");
                bool pingResp = await _serviceManager.PingAsync(pingUrl);

                _log.Info($"LoginView, ping service at {pingUrl} resp: Connected = {pingResp}");
                string pingMsg = pingResp ? Resources.Setting_ConnectedSuccess : Resources.Setting_ConnectedFaild;

                _messageService.ShowMessage(pingMsg, 2000, 80);
            }
            catch (Exception ex)
            {
                // Appends the inner exception's message, when there is one, on a new line.
                string errMsg = $"{Resources.Setting_ConnectedFaild}: {ex.Message}.{Environment.NewLine}{ex?.InnerException?.Message}";
                _messageService.ShowMessage(errMsg, 2000, 80);
                _log.Info($"LoginView, ping service at {pingUrl} resp error: {errMsg}");
            }
        }

        private async void Login()
        {
            // Only these three fields are validated; the confirm-password and recovery-code rules
            // play no part in a login.
            if (ValidateModel(nameof(UserName), nameof(Password), nameof(ServerEndpoint)))
            {
                string serverUrl = $"http://{ServerEndpoint}/";
                // Pinging first lets an unreachable server be reported separately from a rejected
                // user name or password.
                var serverOk = await _serviceManager.PingAsync(serverUrl + "ping");
                if (serverOk)
                {
                    var status = await _userManager.Login(serverUrl, UserName, Password);
                    if (status == AuthStatus.LoginOk)
                    {
                        // The connection is made only after LoginOk, and the endpoint is saved
                        // only after Connect returns, so a failed connect leaves the configuration
                        // unchanged.
                        await _serviceManager.Connect(serverUrl);
                        SaveServerEndpoint();

                        string username = $"[{UserName}] ";
                        ShowMessage(username + Resources.LoginView_Message_LoginSuccess);

                        CloseLoginWindow();
                    }
                    else if (status == AuthStatus.Unlicensed)
                    {
                        PromptToApplyLicense(serverUrl);
                    }
                    else
                    {
                        // Shows both the numeric code and the name of the status, for example "5
                        // Name" when the enum value is 5.
                        ErrorMessage = $"{Resources.LoginView_Message_LoginFailed}: {(int)status} {status}";
                    }
                }
                else
                {
                    ErrorMessage = Resources.LoginView_Message_LoginFailed + ": " + ServerEndpoint + " Server Unavailable";
                }
            }
        }

        private async void ResetPasswordAsync()
        {
            // Validates the new password, its confirmation and the recovery code; the server
            // endpoint is neither checked nor passed to ResetPassword.
            if (ValidateModel(nameof(UserName), nameof(Password), nameof(ComfirmPassword), nameof(RecoveryCode)))
            {
                var status = await _userManager.ResetPassword(UserName, Password, RecoveryCode);

                if (status == AuthStatus.ResetOk)
                {
                    string username = $"[{UserName}] ";
                    ShowMessage(username + Resources.LoginView_Message_ResetPasswordSuccess);

                    // Clears the one-time fields before returning to the login state but keeps
                    // Password, so the new password is already filled in.
                    RecoveryCode = string.Empty;
                    ComfirmPassword = string.Empty;

                    GoToVisualState(State_Login);
                    SaveServerEndpoint();
                }
                else
                {
                    ErrorMessage = $"{Resources.LoginView_Message_ResetPasswordFailed}: {(int)status} {status}";
                }
            }
        }

        private void SaveServerEndpoint()
        {
            string serverEndpoint = $"http://{ServerEndpoint}/";
            if (_configuration.GetValue<string>("Server.EndPoint") != serverEndpoint)
            {
                _configuration.SetValue("Server.EndPoint", serverEndpoint);
                _configuration.Save();
            }
        }

        /// <summary>
        /// Passes each named property to ModelValidator.TryValidateProperty and gathers all
        /// returned results. Duplicate messages are joined once, and an empty ErrorMessage on
        /// success clears any earlier error.
        /// </summary>
        private bool ValidateModel(params string[] fields)
        {
            var validationResults = new List<ValidationResult>();

            System.Collections.Generic.ICollection<ValidationResult> results;
            foreach (string field in fields)
            {
                ModelValidator.TryValidateProperty(this, field, out results);
                validationResults.AddRange(results);
            }

            ErrorMessage = string.Join(" ", validationResults.Select(r => r.ErrorMessage).Distinct());

            int count = validationResults.Count();
            return count == 0;
        }

        private void GoToVisualState(string state)
        {
            // Marshalled to the UI thread; if no view is attached yet, the state change is
            // silently skipped.
            ExecuteOnUIThread(() =>
            {
                if (_view != null)
                {
                    VisualStateManager.GoToState(_view as FrameworkElement, state, true);
                }
            });
        }

        private void CloseLoginWindow()
        {
            ViewContainer?.Close(true);
        }

        private async void PromptToApplyLicense(string serverUrl)
        {
            string message = string.Format(Resources.Message_AskToLicenseService, serverUrl);
            string caption = Resources.Message_ServiceIsNotLicensed;

            // Blocks a second license prompt while one is in progress, for example after a
            // repeated login click.
            if (!_isPromptingLicense)
            {
                _isPromptingLicense = true;

                var result = ShowOkCancelDialog(message, caption, MessageBoxImage.Question);
                if (result == MessageDialogResult.OK)
                {
                    // Connects and saves the endpoint despite the Unlicensed status, but leaves
                    // the login window open.
                    await _serviceManager.Connect(serverUrl);
                    SaveServerEndpoint();
                }

                _isPromptingLicense = false;
            }
        }
    }
}
