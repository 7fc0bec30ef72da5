// Stand-in for Autofac.Integration.WebApi (package Autofac.WebApi2, not served): Web API resolves its services and
// controllers from Autofac, each request in its own lifetime scope tagged "AutofacWebRequest".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Autofac;

namespace Autofac.Integration.WebApi
{
    public class AutofacWebApiDependencyResolver : IDependencyResolver
    {
        public const string RequestLifetimeScopeTag = "AutofacWebRequest";
        private readonly ILifetimeScope _container;
        private readonly IDependencyScope _rootScope;

        public AutofacWebApiDependencyResolver(ILifetimeScope container)
        {
            _container = container;
            _rootScope = new AutofacWebApiDependencyScope(container);
        }

        public ILifetimeScope Container { get { return _container; } }

        public object GetService(Type serviceType) { return _rootScope.GetService(serviceType); }
        public IEnumerable<object> GetServices(Type serviceType) { return _rootScope.GetServices(serviceType); }

        /// <summary>Web API calls this once per request and disposes the scope after the response.</summary>
        public IDependencyScope BeginScope()
        {
            return new AutofacWebApiDependencyScope(_container.BeginLifetimeScope(RequestLifetimeScopeTag));
        }

        /// <summary>
        /// Empty in this stub, so disposing the resolver leaves the container running; the
        /// Autofac.WebApi2 resolver disposes its root scope instead, and with it the container it
        /// was given.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AutofacWebApiDependencyScope : IDependencyScope
    {
        private readonly ILifetimeScope _scope;

        public AutofacWebApiDependencyScope(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public object GetService(Type serviceType)
        {
            return _scope.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            if (!_scope.IsRegistered(serviceType))
                return Enumerable.Empty<object>();
            return (IEnumerable<object>)_scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
        }

        public void Dispose()
        {
            _scope.Dispose();
        }
    }
}
