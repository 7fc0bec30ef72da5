using Telvevan.Core.Modularity;

namespace Telvevan.FibroViewLite.DS
{
    public class DSModule : ModuleBase
    {
    }
}
