// Stand-in for Microsoft.AspNet.SignalR.Infrastructure.IConnectionManager / ConnectionManager (SignalR 2 server, not
// restorable here): hub contexts for pushing to the connections of a resolver's message bus.
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Transports;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : IHub;
        IHubContext GetHubContext(string hubName);
    }

    public class ConnectionManager : IConnectionManager
    {
        private readonly MessageBus _bus;

        public ConnectionManager(IDependencyResolver resolver)
        {
            _bus = resolver.Resolve<MessageBus>();
        }

        public IHubContext GetHubContext<T>() where T : IHub
        {
            // The class name is always the hub name here; SignalR takes it from a [HubName]
            // attribute when there is one.
            return GetHubContext(typeof(T).Name);
        }

        public IHubContext GetHubContext(string hubName)
        {
            return new HubContext(new HubConnectionContext(_bus, hubName, null));
        }

        private class HubContext : IHubContext
        {
            public HubContext(IHubConnectionContext<dynamic> clients)
            {
                Clients = clients;
            }

            public IHubConnectionContext<dynamic> Clients { get; private set; }
        }
    }
}
