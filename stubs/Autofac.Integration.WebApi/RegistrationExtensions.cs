// Stand-in for Autofac.Integration.WebApi.RegistrationExtensions (package Autofac.WebApi2, not served): controller
// registration per request, the filter provider (attribute filters get their properties from the request scope) and
// the model binder provider (binders registered keyed by model type).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.ModelBinding;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        /// <summary>Registers the assemblies' controllers (IHttpController, name ending in "Controller"), one per request.</summary>
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(
            this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract
                    && t.Name.EndsWith("Controller", StringComparison.Ordinal))
                .InstancePerMatchingLifetimeScope(AutofacWebApiDependencyResolver.RequestLifetimeScopeTag);
        }

        /// <summary>Replaces Web API's attribute filter provider with one that injects the filters' properties.</summary>
        public static void RegisterWebApiFilterProvider(this ContainerBuilder builder, HttpConfiguration configuration)
        {
            configuration.Services.RemoveAll(typeof(IFilterProvider), p => p is ActionDescriptorFilterProvider);
            builder.RegisterType<AutofacWebApiFilterProvider>().As<IFilterProvider>().SingleInstance();
        }

        /// <summary>Lets Web API find model binders registered as Keyed&lt;IModelBinder&gt;(modelType).</summary>
        public static void RegisterWebApiModelBinderProvider(this ContainerBuilder builder)
        {
            builder.RegisterType<AutofacWebApiModelBinderProvider>().As<ModelBinderProvider>().SingleInstance();
        }
    }

    public class AutofacWebApiFilterProvider : IFilterProvider
    {
        private readonly ActionDescriptorFilterProvider _attributes = new ActionDescriptorFilterProvider();

        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = _attributes.GetFilters(configuration, actionDescriptor).ToList();
            var scope = (configuration.DependencyResolver as AutofacWebApiDependencyResolver)?.Container;
            if (scope != null)
            {
                foreach (var filter in filters)
                    scope.InjectUnsetProperties(filter.Instance);
            }
            return filters;
        }
    }

    public class AutofacWebApiModelBinderProvider : ModelBinderProvider
    {
        private readonly ILifetimeScope _scope;

        public AutofacWebApiModelBinderProvider(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public override IModelBinder GetBinder(HttpConfiguration configuration, Type modelType)
        {
            return _scope.ResolveOptionalKeyed<IModelBinder>(modelType);
        }
    }
}
