/*
 * Gives the service one connection source per database engine and a process-wide registry of them.
 * DBProvider stores the connection string for subclasses, which each build their own engine's
 * connection. Its static constructor replaces Dapper's DateTimeOffset mapping with a handler
 * before any provider is used. Start-up code calls AddProvider once per engine, and later code
 * gets that provider back from Create, which throws for an engine that was never added.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using Dapper;

namespace Telvevan.Core.Data
{
    /// <summary>Opens connections to one database.</summary>
    public interface IDBProvider
    {
        DbType DbType { get; }
        string ConnectionString { get; }
        /// <summary>A new, closed connection.</summary>
        IDbConnection CreateConnection();
    }

    public abstract class DBProvider : IDBProvider
    {
        /// <summary>
        /// Runs once, before the first DBProvider is built. The Dapper mapping it changes is
        /// process-wide, so it affects every Dapper query, not only those of one provider.
        /// </summary>
        static DBProvider()
        {
            // DateTimeOffset values are written in UTC, so that they compare in time order as SQLite text, and read
            // back from the provider's text or DateTime.
            SqlMapper.RemoveTypeMap(typeof(DateTimeOffset));
            // The built-in maps for both the plain and the nullable form are removed so that
            // values of these types reach the handler below.
            SqlMapper.RemoveTypeMap(typeof(DateTimeOffset?));
            SqlMapper.AddTypeHandler(new DateTimeOffsetHandler());
        }

        protected DBProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public abstract DbType DbType { get; }
        public string ConnectionString { get; }
        public abstract IDbConnection CreateConnection();

        private class DateTimeOffsetHandler : SqlMapper.TypeHandler<DateTimeOffset>
        {
            public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
            {
                // An instant is stored with offset zero, e.g. 10:00 at +02:00 is written as 08:00
                // at +00:00.
                parameter.Value = value.ToUniversalTime();
            }

            public override DateTimeOffset Parse(object value)
            {
                switch (value)
                {
                    case DateTimeOffset offset: return offset;
                    // Only the Kind is relabelled and the clock value is kept, matching what
                    // SetValue wrote: a stored 08:00 reads back as 08:00 +00:00.
                    case DateTime time: return new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc));
                    default:
                        // Text is parsed without regard to the server culture. A string without an
                        // offset is taken as UTC; one with an offset keeps it. Unparseable text
                        // throws a FormatException.
                        return DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal);
                }
            }
        }
    }

    /// <summary>The database providers by engine, as the service registers them at start-up.</summary>
    public static class SqlConnectionProviderFactory
    {
        /// <summary>
        /// Shared by every thread for the life of the process, so registration and lookup may
        /// overlap.
        /// </summary>
        private static readonly ConcurrentDictionary<DbType, IDBProvider> Providers = new ConcurrentDictionary<DbType, IDBProvider>();

        /// <summary>
        /// Adding an engine a second time replaces the earlier provider.
        /// </summary>
        public static void AddProvider(DbType type, IDBProvider provider) => Providers[type] = provider;

        public static IDBProvider Create(DbType type)
        {
            if (Providers.TryGetValue(type, out var provider)) return provider;
            throw new NotSupportedException($"No database provider for {type}");
        }
    }
}
