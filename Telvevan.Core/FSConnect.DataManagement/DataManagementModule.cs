using Telvevan.Core.Data;
using Telvevan.Core.Modularity;

namespace Telvevan.FSConnect.DataManagement
{
    public class DataManagementModule : ModuleBase
    {
    }

    /// <summary>
    /// The database of the data-management module.
    /// </summary>
    public interface IDataManagementDBContext : IDbContext
    {
    }

    public class DataManagementDBContext : DbContext, IDataManagementDBContext
    {
        public DataManagementDBContext(IDBProvider provider) : base(provider)
        {
        }
    }
}
