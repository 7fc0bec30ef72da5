/*
 * Gives each data test its own SQLite database: Fresh opens a new GUID-named file in the temp
 * folder and runs the embedded SQL scripts through the schema helper before returning the
 * provider.
 */
using System;
using System.IO;
using Telvevan.Core.Data;
using Telvevan.Core.Data.Schema;
using Telvevan.Core.Data.Sqlite;

namespace Program.Tests.Data
{
    static class Db
    {
        public static readonly IScriptProvider Scripts =
            new EmbedScriptProvider(typeof(Db).Assembly, "db/sqlite", "Telvevan.FibroViewLite", ".sql");

        /// <summary>A fresh SQLite file with the service's schema.</summary>
        public static IDBProvider Fresh()
        {
            var db = new SQLiteDBProvider("Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db"));
            new SQLiteDbSchemaHelper(db, Scripts).OnInit();
            return db;
        }
    }
}
