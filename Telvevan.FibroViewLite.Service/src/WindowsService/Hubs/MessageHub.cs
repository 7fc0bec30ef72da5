/*
 * SignalR hub whose connect, disconnect and reconnect overrides only defer to the base Hub, and
 * whose Ping sends the server's current UTC time back to the calling connection alone.
 */
using System;
using System.Web;
using Telvevan.Core;
using Telvevan.FibroViewLite.Plugin;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;


namespace Telvevan.FibroViewLite.WindowsService.Hubs
{
    public class MessageHub : Hub
    {
        private IAuthenticationService _authService;

        #region OnConnect
        public override System.Threading.Tasks.Task OnConnected()
        {
            return base.OnConnected();
        }
        #endregion

        #region OnDisconnected
        public override System.Threading.Tasks.Task OnDisconnected(bool stopCalled)
        {
            return base.OnDisconnected(stopCalled);
        }
        #endregion

        public override System.Threading.Tasks.Task OnReconnected()
        {

            return base.OnReconnected();
        }

        public MessageHub(IAuthenticationService authService)
        {
            _authService = authService;
        }

        public void Ping()
        {
            // Clients.Caller is dynamic, so ServerTimeCallback names a client-side handler
            // resolved at runtime, and ToString formats the time in the server's current culture.
            Clients.Caller.ServerTimeCallback(DateTime.UtcNow.ToString());

        }

    }
}
