using Telvevan.Core.Modularity;

namespace Telvevan.FSConnect.ServerManagementModule
{
    public class ServerManagementModule : ModuleBase
    {
    }
}
