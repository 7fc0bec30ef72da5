using Telvevan.Core.Modularity;

namespace Telvevan.FSConnect.HISCalling
{
    public class HISCallingModule : ModuleBase
    {
    }
}
