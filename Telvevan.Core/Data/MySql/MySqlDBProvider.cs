/*
 * Serves the MySQL engine: each CreateConnection call returns a new, unopened MySqlConnection
 * built on the stored connection string.
 */
using System.Data;
using MySqlConnector;

namespace Telvevan.Core.Data.MySql
{
    /// <summary>MySQL or MariaDB through MySqlConnector.</summary>
    public class MySqlDBProvider : DBProvider
    {
        public MySqlDBProvider(string connectionString) : base(connectionString) { }

        public override DbType DbType => DbType.MySql;

        public override IDbConnection CreateConnection() => new MySqlConnection(ConnectionString);
    }
}
