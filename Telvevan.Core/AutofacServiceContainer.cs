/*
 * Adapts an Autofac lifetime scope to IServiceContainer, so callers resolve services without
 * referencing Autofac types.
 */
using System.Linq;
using Autofac;

namespace Telvevan.Core
{
    /// <summary>
    /// <see cref="IServiceContainer"/> over the Autofac scope that resolves it.
    /// </summary>
    public class AutofacServiceContainer : IServiceContainer
    {
        private readonly ILifetimeScope _scope;

        public AutofacServiceContainer(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public T Resolve<T>(params NamedParameter[] parameters)
        {
            // Each of the container's own NamedParameter values is rebuilt as an Autofac
            // NamedParameter with the same name and value.
            return _scope.Resolve<T>(parameters.Select(p => new Autofac.NamedParameter(p.Name, p.Value)));
        }

        public bool TryResolveNamed<T>(string name, out T service) where T : class
        {
            var found = _scope.TryResolveNamed(name, typeof(T), out var instance);
            // found reports whether a registration with that name exists, so it can be true while
            // service is null when the instance is not a T.
            service = instance as T;
            return found;
        }
    }
}
