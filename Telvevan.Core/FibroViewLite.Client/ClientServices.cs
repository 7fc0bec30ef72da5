using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Telvevan.Core;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Client
{
    /// <summary>
    /// The desktop's connection to the service: its SignalR hub "MessageHub" (ServiceConnected when the
    /// connection stands, ServiceDisconnected when it is lost), and its licence routes.
    /// </summary>
    public class ClientServiceManager : IServiceManager
    {
        private readonly IWebClient _webClient;
        private readonly IConfiguration _config;
        private readonly NotificationServiceProxy _notifications;
        private HubConnection _connection;

        /// <param name="notifications">The desktop's <see cref="NotificationServiceProxy"/>, which raises what the hub tells.</param>
        public ClientServiceManager(IWebClient webClient, IConfiguration config, INotificationService notifications)
        {
            _webClient = webClient;
            _config = config;
            _notifications = (NotificationServiceProxy)notifications;
        }

        public event EventHandler<ActivationEventArgs> Activated;
        public event EventHandler ServiceConnected;
        public event EventHandler ServiceDisconnected;

        public bool IsConnected => _connection?.State == ConnectionState.Connected;

        public string GetServiceEndpoint() => ServiceProxy.Endpoint(_config);

        public async Task<bool> PingAsync(string url) => !(await _webClient.Get<object>(url)).HasError;

        /// <summary>
        /// Connects to the service's hub, after the setting "Server.EndPoint" is the URL: the proxies call there.
        /// </summary>
        public async Task Connect(string url)
        {
            if (_config.GetStringValue("Server.EndPoint") != url)
            {
                _config.SetValue("Server.EndPoint", url);
                _config.Save();
            }

            var previous = _connection;
            if (previous != null)
            {
                previous.StateChanged -= OnStateChanged;
                previous.Dispose();
            }

            _connection = new HubConnection(GetServiceEndpoint());
            _notifications.Listen(_connection.CreateHubProxy("MessageHub"));
            _connection.StateChanged += OnStateChanged;
            await _connection.Start();
        }

        private void OnStateChanged(StateChange change)
        {
            if (change.NewState == ConnectionState.Connected)
                ServiceConnected?.Invoke(this, EventArgs.Empty);
            else if (change.OldState == ConnectionState.Connected)
                ServiceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        public async Task<ActivationInfo> GetActivationInfoAsync()
        {
            var response = await _webClient.Get<ActivationInfo>(GetServiceEndpoint() + "/licenseinfo");
            return response.Value ?? new ActivationInfo { Message = response.Error };
        }

        public async Task<ActivationInfo> ApplyLicense(string rawLicense)
        {
            var response = await _webClient.Post<ActivationInfo>(GetServiceEndpoint() + "/setlicense", new StringContent(rawLicense ?? ""));
            var info = response.Value ?? new ActivationInfo { Message = response.Error };
            if (info.IsActivated)
                Activated?.Invoke(this, new ActivationEventArgs { ActivationInfo = info });
            return info;
        }
    }

    /// <summary>
    /// What the service's hub tells the desktop (hub methods "OnExamChanged", "OnWorklistChanged",
    /// "OnServerEventArrived"), raised as events.
    /// </summary>
    public class NotificationServiceProxy : INotificationService
    {
        public event EventHandler<ExamEventArgs> OnExamChanged;
        public event EventHandler<WorklistEventArgs> OnWorklistChanged;
        public event EventHandler<ServerEventArgs> OnServerEventArrived;

        /// <summary>
        /// Listens to the hub of the connection that <see cref="ClientServiceManager.Connect"/> made.
        /// </summary>
        public void Listen(IHubProxy hub)
        {
            hub.On<ExamChange>("OnExamChanged", change => Notify(change));
            hub.On<WorklistChange>("OnWorklistChanged", NotifyWorklistChanged);
            hub.On<ServerEventArgs>("OnServerEventArrived", e => OnServerEventArrived?.Invoke(this, e));
        }

        /// <summary>
        /// The hub is listened to from the service manager's connection on.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Tells this desktop's listeners.
        /// </summary>
        public Task Notify(ExamChange change)
        {
            OnExamChanged?.Invoke(this, new ExamEventArgs { ExamChange = change });
            return Task.FromResult(0);
        }

        public void NotifyWorklistChanged(WorklistChange change)
        {
            OnWorklistChanged?.Invoke(this, new WorklistEventArgs { Change = change });
        }
    }

    public enum AuthStatus
    {
        LoginOk,
        ResetOk,
        /// <summary>The service has no valid licence.</summary>
        Unlicensed,
        /// <summary>The service refused the name, the password or the recovery code.</summary>
        Refused,
        /// <summary>The service did not answer.</summary>
        ServiceError
    }

    public enum UserStatus
    {
        NotLogin = 0,
        Logon = 1,
        LoggedIn = Logon,
        Locked = 2
    }

    public class UserInfo
    {
        public string UserName { get; set; }
        public string RoleCode { get; set; }
        public string RoleName { get; set; }
        public UserStatus Status { get; set; }
    }

    public interface IUserManager
    {
        UserInfo CurrentUser { get; }

        event EventHandler StatusChagned;
        event Action<UserInfo> LoginSuccessedEvent;
        event Action<UserInfo> LogoutSuccessedEvent;

        /// <summary>
        /// Signs in at the service at the URL (http://host:port/).
        /// </summary>
        Task<AuthStatus> Login(string serverUrl, string userName, string password);

        /// <summary>
        /// Sets a new password with the licence's recovery code (or the old password).
        /// </summary>
        Task<AuthStatus> ResetPassword(string userName, string password, string recoveryCode);
        Task Logout();
    }

    /// <summary>
    /// The user signed in at the service (api/Login/SignInDesktop, ResetPasswordDesktop, SignOut); the service
    /// answers { StatusId, Message, Data }, and its licence refusal names the licence.
    /// </summary>
    public class UserManager : IUserManager
    {
        private readonly IWebClient _webClient;
        private readonly IConfiguration _config;

        public UserManager(IWebClient webClient, IConfiguration config)
        {
            _webClient = webClient;
            _config = config;
        }

        public UserInfo CurrentUser { get; private set; }

        public event EventHandler StatusChagned;
        public event Action<UserInfo> LoginSuccessedEvent;
        public event Action<UserInfo> LogoutSuccessedEvent;

        public async Task<AuthStatus> Login(string serverUrl, string userName, string password)
        {
            var response = await Post(serverUrl.TrimEnd('/') + "/api/Login/SignInDesktop", new { Account = userName, Password = password });
            var status = Status(response, AuthStatus.LoginOk);
            if (status == AuthStatus.LoginOk)
            {
                var user = response.Value["Data"];
                SetUser(new UserInfo
                {
                    UserName = (string)user["Account"],
                    RoleCode = (string)user["RoleCode"],
                    RoleName = (string)user["RoleName"],
                    Status = UserStatus.Logon
                });
                LoginSuccessedEvent?.Invoke(CurrentUser);
            }
            return status;
        }

        public async Task<AuthStatus> ResetPassword(string userName, string password, string recoveryCode)
        {
            var response = await Post(ServiceProxy.Endpoint(_config) + "/api/Login/ResetPasswordDesktop",
                new { Account = userName, OldPassword = recoveryCode, Password = password, PasswordConfirm = password });
            return Status(response, AuthStatus.ResetOk);
        }

        public async Task Logout()
        {
            await _webClient.Get<JObject>(ServiceProxy.Endpoint(_config) + "/api/Login/SignOut");
            var user = CurrentUser;
            if (user == null)
                return;
            SetUser(new UserInfo { UserName = user.UserName, RoleCode = user.RoleCode, RoleName = user.RoleName, Status = UserStatus.NotLogin });
            LogoutSuccessedEvent?.Invoke(user);
        }

        private void SetUser(UserInfo user)
        {
            CurrentUser = user;
            StatusChagned?.Invoke(this, EventArgs.Empty);
        }

        private Task<ApiResponse<JObject>> Post(string url, object body) =>
            _webClient.Post<JObject>(url, ServiceProxy.Json(body));

        private static AuthStatus Status(ApiResponse<JObject> response, AuthStatus success)
        {
            if (response.HasError || response.Value == null)
                return AuthStatus.ServiceError;
            if ((int?)response.Value["StatusId"] == 1)
                return success;
            return ((string)response.Value["Message"])?.Contains("License") == true ? AuthStatus.Unlicensed : AuthStatus.Refused;
        }
    }

    /// <summary>
    /// The service's settings: api/config/{key}, api/info/{key}, api/config/set/{section},
    /// api/config/setbool/{key}.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// The setting; its type's default when the service has none.
        /// </summary>
        Task<T> Get<T>(string key);

        /// <summary>
        /// The service's information of the key ("share": the share of its monitored folder, { Name }).
        /// </summary>
        Task<object> GetInfo(string key);

        /// <summary>
        /// Sets the settings (dotted key paths) that a part of the program changed.
        /// </summary>
        Task Set(string section, IDictionary<string, object> values);
        Task SetBool(string key, bool value);
    }

    public class ConfigurationServiceProxy : ServiceProxy, IConfigurationService
    {
        public ConfigurationServiceProxy(IWebClient webClient, IConfiguration config) : base(webClient, config)
        {
        }

        public async Task<T> Get<T>(string key)
        {
            var value = await base.Get<JToken>($"api/config/{Uri.EscapeDataString(key)}");
            return value == null || value.Type == JTokenType.Null ? default(T) : value.ToObject<T>();
        }

        public async Task<object> GetInfo(string key) => await Get<JObject>($"api/info/{Uri.EscapeDataString(key)}");

        public Task Set(string section, IDictionary<string, object> values) =>
            Post<JToken>($"api/config/set/{Uri.EscapeDataString(section)}", values);

        public Task SetBool(string key, bool value) => Post<JToken>($"api/config/setbool/{Uri.EscapeDataString(key)}", value);
    }
}
