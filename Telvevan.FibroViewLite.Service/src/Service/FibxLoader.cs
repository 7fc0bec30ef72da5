using System.Threading.Tasks;
using Telvevan.Core;
using Telvevan.Core.Data;

namespace Telvevan.FibroViewLite.Service
{
    /// <summary>
    /// Loader of the first exam archive format (.fibx).
    /// </summary>
    public class FibxLoader : IExamLoader
    {
        private readonly ILogger _log;

        public FibxLoader(ILogger log)
        {
            _log = log;
        }

        /// <summary>
        /// The layout of .fibx archives is not known here: none is loaded.
        /// </summary>
        public Task<Exam> Load(string file, string password = null)
        {
            _log.Warning($"{file}: .fibx archives are not supported.");
            return Task.FromResult<Exam>(null);
        }
    }
}
