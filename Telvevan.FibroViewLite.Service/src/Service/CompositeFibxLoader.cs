/*
 * Picks the loader for an exam file by its extension, ".fibx" to FibxLoader and ".fibx2" to
 * Fibx2Loader, and passes the password through. A missing file or any other extension yields null
 * rather than an error.
 */
using Telvevan.Core;
using Telvevan.Core.Data;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Telvevan.FibroViewLite.Service
{
    public class CompositeFibxLoader : IExamLoader
    {
        private const string FIBX = ".fibx";
        private const string FIBX2 = ".fibx2";
        private FibxLoader _fibxLoader;
        private Fibx2Loader _fibx2Loader;

        public CompositeFibxLoader(FibxLoader fibxLoader, Fibx2Loader fibx2Loader, IConfiguration config)
        {
            _fibxLoader = fibxLoader ?? throw new ArgumentNullException("fibxLoader");
            _fibx2Loader = fibx2Loader ?? throw new ArgumentNullException("fibx2Loader");
        }

        public async Task<Exam> Load(string fibxFile, string password = null)
        {
            if (File.Exists(fibxFile))
            {
                var ext = Path.GetExtension(fibxFile);
                // The match is exact and case-sensitive, and Path.GetExtension takes only the last
                // extension: "a.FIBX" or "a.fibx.bak" both return null.
                if (FIBX == ext)
                {
                    return await _fibxLoader.Load(fibxFile, password);
                }
                else if (FIBX2 == ext)
                {
                    return await _fibx2Loader.Load(fibxFile, password);
                }
            }

            return null;
        }
    }
}
