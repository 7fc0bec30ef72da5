using System.Data;
using Microsoft.Data.Sqlite;

namespace Telvevan.Core.Data.Sqlite
{
    /// <summary>SQLite through Microsoft.Data.Sqlite; the connection string names the file ("Data Source=...").</summary>
    public class SQLiteDBProvider : DBProvider
    {
        public SQLiteDBProvider(string connectionString) : base(connectionString) { }

        public override DbType DbType => DbType.SQLite;

        public override IDbConnection CreateConnection() => new SqliteConnection(ConnectionString);
    }
}
