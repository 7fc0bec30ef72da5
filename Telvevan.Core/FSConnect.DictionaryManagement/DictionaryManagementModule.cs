using Telvevan.Core.Modularity;

namespace Telvevan.FSConnect.DictionaryManagement
{
    public class DictionaryManagementModule : ModuleBase
    {
    }
}
