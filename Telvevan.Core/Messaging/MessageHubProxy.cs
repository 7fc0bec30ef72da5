using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Telvevan.Core.Messaging
{
    /// <summary>
    /// Calls the clients connected to the service's SignalR hub "MessageHub".
    /// </summary>
    public interface IMessageHubProxy
    {
        void SetConnectionManager(IConnectionManager connectionManager);

        /// <summary>
        /// Calls the method on every connected client.
        /// </summary>
        Task Broadcast(string method, params object[] args);
    }

    public class MessageHubProxy : IMessageHubProxy
    {
        private IConnectionManager _connectionManager;

        public void SetConnectionManager(IConnectionManager connectionManager)
        {
            _connectionManager = connectionManager;
        }

        public Task Broadcast(string method, params object[] args)
        {
            if (_connectionManager == null)
                return Task.FromResult(0);
            IClientProxy all = _connectionManager.GetHubContext("MessageHub").Clients.All;
            return all.Invoke(method, args);
        }
    }
}
