/*
 * Brings a database schema up to date from SQL scripts embedded in an assembly.
 * EmbedScriptProvider picks the manifest resources under one folder prefix with one extension and
 * yields each as a pair of short name and script text, in ordinal order of the normalized resource
 * name. DbSchemaHelper.OnInit first lets a subclass create the database, then makes sure the
 * ledger table fsconnect_schema exists. It then runs every script whose short name the ledger
 * lacks, each in its own transaction together with its ledger row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dapper;

namespace Telvevan.Core.Data.Schema
{
    /// <summary>Schema scripts by name; the helper runs them in name order.</summary>
    public interface IScriptProvider
    {
        IEnumerable<KeyValuePair<string, string>> GetScripts();
    }

    /// <summary>
    /// Scripts embedded in an assembly as "{rootNamespace}.{folder}.{name}{extension}" (the folder's slashes
    /// become dots), e.g. Telvevan.FibroViewLite.db.sqlite.001_init.sql.
    /// </summary>
    public class EmbedScriptProvider : IScriptProvider
    {
        private readonly Assembly _assembly;
        private readonly string _prefix;
        private readonly string _extension;

        public EmbedScriptProvider(Assembly assembly, string folder, string rootNamespace, string extension)
        {
            _assembly = assembly;
            // For folder "db/sqlite" and root namespace "Telvevan.FibroViewLite" the prefix
            // becomes "Telvevan.FibroViewLite.db.sqlite.".
            _prefix = Normalize(rootNamespace + "." + folder + ".");
            _extension = extension;
        }

        private static string Normalize(string name) => name.Replace('/', '.').Replace('\\', '.');

        public IEnumerable<KeyValuePair<string, string>> GetScripts()
        {
            // This ordinal order is the order scripts run, so numbered names need equal width:
            // "10_x" sorts before "9_x".
            foreach (var resource in _assembly.GetManifestResourceNames().OrderBy(n => Normalize(n), StringComparer.Ordinal))
            {
                var name = Normalize(resource);
                if (!name.StartsWith(_prefix, StringComparison.OrdinalIgnoreCase) ||
                    !name.EndsWith(_extension, StringComparison.OrdinalIgnoreCase))
                    continue;
                // The key is the name without prefix and extension ("...sqlite.001_init.sql" gives
                // "001_init"), and the ledger stores exactly this key.
                using (var reader = new StreamReader(_assembly.GetManifestResourceStream(resource)))
                    yield return new KeyValuePair<string, string>(
                        name.Substring(_prefix.Length, name.Length - _prefix.Length - _extension.Length), reader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// Brings a database up to date on start-up: each script that the table fsconnect_schema does not list yet is
    /// run once, in name order, and then listed there.
    /// </summary>
    public abstract class DbSchemaHelper
    {
        protected DbSchemaHelper(IDBProvider provider, IScriptProvider scripts)
        {
            Provider = provider;
            Scripts = scripts;
        }

        protected IDBProvider Provider { get; }
        protected IScriptProvider Scripts { get; }

        /// <summary>Creates the database itself when the engine needs that.</summary>
        protected virtual void EnsureDatabase() { }

        public void OnInit()
        {
            EnsureDatabase();
            using (var connection = Provider.CreateConnection())
            {
                connection.Open();
                connection.Execute("CREATE TABLE IF NOT EXISTS fsconnect_schema (Script VARCHAR(200) NOT NULL PRIMARY KEY, AppliedAt VARCHAR(40))");
                // The ledger is read once, and keys are compared case-sensitively.
                var applied = new HashSet<string>(connection.Query<string>("SELECT Script FROM fsconnect_schema"));
                foreach (var script in Scripts.GetScripts().Where(s => !applied.Contains(s.Key)))
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        // If the script throws, OnInit stops before the commit, so no ledger row
                        // is written and the script is tried again on the next start.
                        connection.Execute(script.Value, transaction: transaction);
                        // AppliedAt is stored as a round-trip ("o") UTC string.
                        connection.Execute("INSERT INTO fsconnect_schema (Script, AppliedAt) VALUES (@script, @at)",
                            new { script = script.Key, at = DateTimeOffset.UtcNow.ToString("o") }, transaction);
                        transaction.Commit();
                    }
                }
            }
        }
    }
}
