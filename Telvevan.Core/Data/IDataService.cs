using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telvevan.Core.Data
{
    /// <summary>A service that lists every row of one entity.</summary>
    public interface IDataService<T>
    {
        Task<IEnumerable<T>> GetAll(bool force = false);
    }
}
