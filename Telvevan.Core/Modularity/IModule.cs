using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Telvevan.Core.Modularity
{
    /// <summary>
    /// Where a module runs.
    /// </summary>
    public enum StartupEnvironment
    {
        Backend
    }

    /// <summary>
    /// A part that the program loads: it registers its services, may bring Web API controllers
    /// and routes, and is started and shut down with the program.
    /// </summary>
    public interface IModule
    {
        void Load(IServiceRegister register, StartupEnvironment environment);

        /// <summary>
        /// The module's controllers and routes; null when it has none.
        /// </summary>
        ApiRegistration ApiRegistration { get; }

        void Startup(IServiceContainer container);

        Task Shutdown();
    }

    /// <summary>
    /// A module with nothing to do at any step; modules override the steps they need.
    /// </summary>
    public abstract class ModuleBase : IModule
    {
        public virtual void Load(IServiceRegister register, StartupEnvironment environment)
        {
        }

        public virtual ApiRegistration ApiRegistration => null;

        public virtual void Startup(IServiceContainer container)
        {
        }

        public virtual Task Shutdown() => Task.FromResult(0);
    }

    /// <summary>
    /// The assembly that holds a module's controllers, and its routes.
    /// </summary>
    public class ApiRegistration
    {
        public Assembly Assembly { get; set; }
        public IEnumerable<Route> Routes { get; set; }
    }

    public class Route
    {
        public string Name { get; set; }
        public string RouteTemplate { get; set; }
        public object Defaults { get; set; }
    }

    /// <summary>
    /// Registers services with the program's container.
    /// </summary>
    public interface IServiceRegister
    {
        void Register<TService, TImplementation>(bool singleInstance = false) where TImplementation : TService;
    }
}
