using System.Data;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Telvevan.Core.Data.Sqlite
{
    /// <summary>SQLite through Microsoft.Data.Sqlite; the connection string names the file ("Data Source=...").</summary>
    public class SQLiteDBProvider : DBProvider
    {
        public SQLiteDBProvider(string connectionString) : base(connectionString) { }

        public override DbType DbType => DbType.SQLite;

        public override IDbConnection CreateConnection() => new Connection(ConnectionString);

        /// <summary>
        /// Microsoft.Data.Sqlite finds a parameter only by the exact case of its name, where the service's SQL names
        /// values in any case (@id for a value Id, as MySQL allows): each parameter takes the case of its name in the
        /// command text.
        /// </summary>
        private class Connection : SqliteConnection
        {
            public Connection(string connectionString) : base(connectionString) { }

            public override SqliteCommand CreateCommand() =>
                new Command { Connection = this, Transaction = Transaction, CommandTimeout = DefaultTimeout };
        }

        private class Command : SqliteCommand
        {
            public override SqliteDataReader ExecuteReader(CommandBehavior behavior)
            {
                foreach (SqliteParameter parameter in Parameters)
                {
                    var name = Regex.Escape(parameter.ParameterName.TrimStart('@', '$', ':'));
                    var match = Regex.Match(CommandText ?? "", $@"[@$:]{name}\b", RegexOptions.IgnoreCase);
                    if (match.Success)
                        parameter.ParameterName = match.Value;
                }
                return base.ExecuteReader(behavior);
            }
        }
    }
}
