/*
 * Declares a module that adds nothing beyond what ModuleBase supplies.
 */
using Telvevan.Core.Modularity;

namespace Garvoza.FSConnect.LogManagementModule
{
    public class LogMgrModule : ModuleBase
    {
    }
}
