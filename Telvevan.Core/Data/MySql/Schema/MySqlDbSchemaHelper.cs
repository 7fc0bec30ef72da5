/*
 * Prepares a MySQL server for the shared schema work by creating the connection string's database
 * in utf8mb4 if it is absent; a connection string without a database is left alone.
 */
using Dapper;
using MySqlConnector;
using Telvevan.Core.Data.Schema;

namespace Telvevan.Core.Data.MySql.Schema
{
    public class MySqlDbSchemaHelper : DbSchemaHelper
    {
        public MySqlDbSchemaHelper(IDBProvider provider, IScriptProvider scripts) : base(provider, scripts) { }

        /// <summary>Creates the connection string's database when the server does not have it yet.</summary>
        protected override void EnsureDatabase()
        {
            var builder = new MySqlConnectionStringBuilder(Provider.ConnectionString);
            var database = builder.Database;
            if (string.IsNullOrEmpty(database)) return;
            builder.Database = string.Empty;
            // The connection names no database, because the one named may not exist yet. Backticks
            // in the name are doubled so it stays a single quoted identifier.
            using (var connection = new MySqlConnection(builder.ConnectionString))
                connection.Execute($"CREATE DATABASE IF NOT EXISTS `{database.Replace("`", "``")}` CHARACTER SET utf8mb4");
        }
    }
}
