/*
 * Finds, loads and runs the program's modules. LoadInstalled creates each concrete IModule type
 * found in the workspace's Modules DLLs and hands it to Load, which lets the module register its
 * services and then keeps it. That shared list, in load order, feeds GetApiRegistration, Startup
 * and Shutdown, so a module takes part in them only once it has been loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Telvevan.Core.Modularity
{
    public interface IModuleManager
    {
        /// <summary>
        /// Loads the modules of the assemblies installed in the workspace folder "Modules".
        /// </summary>
        void LoadInstalled();

        void Load(IModule module);

        IEnumerable<ApiRegistration> GetApiRegistration();

        void Startup(IServiceContainer container);

        Task Shutdown();
    }

    /// <summary>
    /// Loads modules, hands on their routes, and starts and shuts them down together.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly List<IModule> _modules = new List<IModule>();
        private readonly IServiceRegister _register;
        private readonly StartupEnvironment _environment;
        private readonly ILogger _log;
        private readonly IWorkspace _workspace;

        public ModuleManager(IServiceRegister register, StartupEnvironment environment, ILogger log, IWorkspace workspace)
        {
            _register = register;
            _environment = environment;
            _log = log;
            _workspace = workspace;
        }

        public void LoadInstalled()
        {
            // GetFolder creates a missing Modules folder, so a new workspace loads nothing instead
            // of throwing.
            foreach (var file in _workspace.GetFolder("Modules").GetFiles("*.dll"))
            {
                // Creating the instance needs a public parameterless constructor; a throw here
                // leaves the modules of earlier files loaded.
                var moduleTypes = Assembly.LoadFrom(file.FullName).GetTypes()
                    .Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                foreach (var type in moduleTypes)
                    Load((IModule)Activator.CreateInstance(type));
            }
        }

        public void Load(IModule module)
        {
            // Registration comes before adding, so a module whose Load throws stays out of the
            // list.
            module.Load(_register, _environment);
            _modules.Add(module);
            _log.Info($"Module {module.GetType().FullName} loaded.");
        }

        public IEnumerable<ApiRegistration> GetApiRegistration() =>
            _modules.Select(m => m.ApiRegistration).Where(r => r != null).ToList();

        public void Startup(IServiceContainer container)
        {
            // Modules start one by one in load order; one that throws stops the rest.
            foreach (var module in _modules)
                module.Startup(container);
        }

        /// <summary>
        /// Every module shuts down at once; the task faults if any of them faults.
        /// </summary>
        public Task Shutdown() => Task.WhenAll(_modules.Select(m => m.Shutdown()));
    }
}
