using Telvevan.Core.Data.Schema;

namespace Telvevan.Core.Data.Sqlite
{
    /// <summary>SQLite creates the database file on first connection.</summary>
    public class SQLiteDbSchemaHelper : DbSchemaHelper
    {
        public SQLiteDbSchemaHelper(IDBProvider provider, IScriptProvider scripts) : base(provider, scripts) { }
    }
}
