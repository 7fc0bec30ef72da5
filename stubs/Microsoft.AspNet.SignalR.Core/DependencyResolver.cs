// Stand-in for the SignalR 2 dependency resolver (Microsoft.AspNet.SignalR.Core, not restorable here):
// IDependencyResolver, DefaultDependencyResolver (which holds the connection manager) and Resolve<T>().
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.AspNet.SignalR.Transports;

namespace Microsoft.AspNet.SignalR
{
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType);
        IEnumerable<object> GetServices(Type serviceType);
        void Register(Type serviceType, Func<object> activator);
        void Register(Type serviceType, IEnumerable<Func<object>> activators);
    }

    public class DefaultDependencyResolver : IDependencyResolver
    {
        private readonly Dictionary<Type, IList<Func<object>>> _resolvers = new Dictionary<Type, IList<Func<object>>>();

        /// <summary>Each resolver has its own message bus and connection manager, shared by all that use it.</summary>
        public DefaultDependencyResolver()
        {
            // Only these two services are registered here; SignalR's own resolver registers many
            // more defaults.
            var bus = new Lazy<MessageBus>(() => new MessageBus());
            Register(typeof(MessageBus), () => bus.Value);
            var connectionManager = new Lazy<ConnectionManager>(() => new ConnectionManager(this));
            Register(typeof(IConnectionManager), () => connectionManager.Value);
        }

        public virtual object GetService(Type serviceType)
        {
            IList<Func<object>> activators;
            lock (_resolvers)
            {
                if (!_resolvers.TryGetValue(serviceType, out activators))
                    return null;
            }
            return activators.Last()();
        }

        public virtual IEnumerable<object> GetServices(Type serviceType)
        {
            IList<Func<object>> activators;
            lock (_resolvers)
            {
                if (!_resolvers.TryGetValue(serviceType, out activators))
                    return null;
            }
            return activators.Select(a => a()).ToList();
        }

        public virtual void Register(Type serviceType, Func<object> activator)
        {
            Register(serviceType, new[] { activator });
        }

        public virtual void Register(Type serviceType, IEnumerable<Func<object>> activators)
        {
            // Single and multiple registrations share one table here, so GetServices also lists a
            // type registered singly, for which SignalR's resolver gives null.
            lock (_resolvers)
                _resolvers[serviceType] = activators.ToList();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class DependencyResolverExtensions
    {
        public static T Resolve<T>(this IDependencyResolver resolver)
        {
            return (T)resolver.GetService(typeof(T));
        }
    }
}
