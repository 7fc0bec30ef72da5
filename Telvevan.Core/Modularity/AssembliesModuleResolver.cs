using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.Dispatcher;

namespace Telvevan.Core.Modularity
{
    /// <summary>
    /// Lets Web API find the controllers of the loaded modules beside those of the program.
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
            return base.GetAssemblies().Union(_moduleManager.GetApiRegistration().Select(r => r.Assembly)).ToList();
        }
    }
}
