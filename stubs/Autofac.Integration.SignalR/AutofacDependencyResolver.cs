// Stand-in for Autofac.Integration.SignalR (package Autofac.SignalR, not served): SignalR services come from an
// Autofac lifetime scope first, then from SignalR's defaults; RegisterHubs registers an assembly's hubs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac.Builder;
using Autofac.Features.Scanning;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Autofac.Integration.SignalR
{
    public class AutofacDependencyResolver : DefaultDependencyResolver
    {
        private readonly ILifetimeScope _lifetimeScope;

        public AutofacDependencyResolver(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public override object GetService(Type serviceType)
        {
            return _lifetimeScope.ResolveOptional(serviceType) ?? base.GetService(serviceType);
        }

        public override IEnumerable<object> GetServices(Type serviceType)
        {
            var all = (IEnumerable<object>)_lifetimeScope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType));
            var defaults = base.GetServices(serviceType) ?? Enumerable.Empty<object>();
            return all.Concat(defaults).ToList();
        }
    }

    public static class RegistrationExtensions
    {
        /// <summary>Registers the public hub classes of the assemblies; SignalR disposes the hubs, not Autofac.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterHubs(
            this ContainerBuilder builder, params Assembly[] assemblies)
        {
            return builder.RegisterAssemblyTypes(assemblies)
                .Where(t => typeof(IHub).IsAssignableFrom(t) && !t.IsAbstract)
                .ExternallyOwned();
        }
    }
}
