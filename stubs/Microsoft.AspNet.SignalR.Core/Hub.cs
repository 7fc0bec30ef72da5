// Stand-in for the hub types of the SignalR 2 server (Microsoft.AspNet.SignalR.Core, not restorable here): Hub,
// HubConfiguration, hub contexts and the dynamic client proxy that sends a call to the chosen connections.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Transports;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>A hub: the dispatcher creates one through the resolver for each call and disposes it after.</summary>
    public abstract class Hub : IHub
    {
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }
        public HubCallerContext Context { get; set; }

        public virtual Task OnConnected() { return Task.CompletedTask; }
        public virtual Task OnReconnected() { return Task.CompletedTask; }
        public virtual Task OnDisconnected(bool stopCalled) { return Task.CompletedTask; }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class HubConfiguration
    {
        public HubConfiguration()
        {
            Resolver = new DefaultDependencyResolver();
        }

        /// <summary>When true, a failed hub call reports the exception's message to the client.</summary>
        public bool EnableDetailedErrors { get; set; }

        /// <summary>Creates the hubs and holds the connection manager.</summary>
        public IDependencyResolver Resolver { get; set; }
    }

    /// <summary>Hub access from outside a hub call, e.g. to push to all clients.</summary>
    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IClientProxy
    {
        /// <summary>Calls a client-side method of the hub on the proxy's connections.</summary>
        Task Invoke(string method, params object[] args);
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub : IDisposable
    {
        HubCallerContext Context { get; set; }
        IHubCallerConnectionContext<dynamic> Clients { get; set; }
        Task OnConnected();
        Task OnReconnected();
        Task OnDisconnected(bool stopCalled);
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
    }

    /// <summary>The clients of one hub, seen from one caller (null outside a hub call).</summary>
    public class HubConnectionContext : IHubCallerConnectionContext<object>
    {
        private readonly MessageBus _bus;
        private readonly string _hubName;
        private readonly string _callerId;

        internal HubConnectionContext(MessageBus bus, string hubName, string callerId)
        {
            _bus = bus;
            _hubName = hubName;
            _callerId = callerId;
        }

        public dynamic All { get { return Proxy(c => true, true); } }
        public dynamic Caller { get { return Proxy(c => c.Id == _callerId, false); } }
        public dynamic Client(string connectionId) { return Proxy(c => c.Id == connectionId, false); }

        private ClientProxy Proxy(Func<ClientConnection, bool> target, bool subscribersOnly)
        {
            return new ClientProxy(_bus, _hubName, target, subscribersOnly);
        }
    }

    /// <summary>A call such as Clients.Caller.Notify(x) becomes the message {H: hub, M: "Notify", A: [x]}.</summary>
    public class ClientProxy : DynamicObject, IClientProxy
    {
        private readonly MessageBus _bus;
        private readonly string _hubName;
        private readonly Func<ClientConnection, bool> _target;
        private readonly bool _subscribersOnly;

        internal ClientProxy(MessageBus bus, string hubName, Func<ClientConnection, bool> target, bool subscribersOnly)
        {
            _bus = bus;
            _hubName = hubName;
            _target = target;
            _subscribersOnly = subscribersOnly;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = Invoke(binder.Name, args);
            return true;
        }

        public Task Invoke(string method, params object[] args)
        {
            _bus.Send(new Dictionary<string, object> { { "H", _hubName }, { "M", method }, { "A", args ?? new object[0] } },
                c => (!_subscribersOnly || c.Hubs.Contains(_hubName)) && _target(c));
            return Task.CompletedTask;
        }
    }
}
