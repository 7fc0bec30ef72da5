/*
 * Registers an implementation type as a service type on an Autofac builder; the registrations take
 * effect once the builder builds its container.
 */
using Autofac;

namespace Telvevan.Core.Modularity
{
    /// <summary>
    /// <see cref="IServiceRegister"/> over an Autofac container builder.
    /// </summary>
    public class AutofacServiceRegister : IServiceRegister
    {
        private readonly ContainerBuilder _builder;

        public AutofacServiceRegister(ContainerBuilder builder)
        {
            _builder = builder;
        }

        public void Register<TService, TImplementation>(bool singleInstance = false) where TImplementation : TService
        {
            var registration = _builder.RegisterType<TImplementation>().As<TService>();
            // Without this, Autofac's default applies: each resolve gets a new instance.
            if (singleInstance)
                registration.SingleInstance();
        }
    }
}
