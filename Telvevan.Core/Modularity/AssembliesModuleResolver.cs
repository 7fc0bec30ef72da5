using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Dispatcher;

namespace Telvevan.Core.Modularity
{
    /// <summary>
    /// Lets Web API find the controllers of the loaded modules beside those of the program: of the loaded
    /// assemblies, those built on Web API (no other can hold a controller, and the types of others may not load).
    /// </summary>
    public class AssembliesModuleResolver : DefaultAssembliesResolver
    {
        private readonly IModuleManager _moduleManager;

        public AssembliesModuleResolver(IModuleManager moduleManager)
        {
            _moduleManager = moduleManager;
        }

        public override ICollection<Assembly> GetAssemblies()
        {
            return base.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "System.Web.Http"))
                .Union(_moduleManager.GetApiRegistration().Select(r => r.Assembly))
                .ToList();
        }
    }
}
