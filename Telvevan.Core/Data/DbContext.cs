/*
 * Gives a unit of work the service's tables as MicroOrm repositories, plus transactions, all on
 * connections from one provider. Repositories are created on first access, one per entity type,
 * and each one receives a new connection that the context records. BeginTransaction also records
 * and opens a new connection. Dispose closes all of them and empties the caches. A transaction
 * started here runs on a connection that no repository uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MicroOrm.Dapper.Repositories;

namespace Telvevan.Core.Data
{
    /// <summary>The service's tables as repositories, and transactions on the same database.</summary>
    public interface IDbContext : IDisposable
    {
        IDapperRepository<Exam> ExamRepo { get; }
        IDapperRepository<Patient> PatientRepo { get; }
        IDapperRepository<Report> ReportRepo { get; }
        IDapperRepository<Role> RoleRepo { get; }
        IDapperRepository<User> UserRepo { get; }
        IDapperRepository<Subject> SubjectRepo { get; }
        IDapperRepository<ChannelMessage> ChannelMessageRepo { get; }

        /// <summary>A transaction on a connection of its own, which the caller may dispose.</summary>
        IDbTransaction BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted);
    }

    /// <summary>
    /// Each repository works on a connection of its own, opened when first used, so that a repository's
    /// query never meets another one's transaction; all are closed with the context.
    /// </summary>
    public class DbContext : IDbContext
    {
        private readonly IDBProvider _provider;
        private readonly List<IDbConnection> _connections = new List<IDbConnection>();
        private readonly Dictionary<Type, object> _repositories = new Dictionary<Type, object>();

        public DbContext(IDBProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Caches one repository per entity type, so repeated access returns the same instance. The
        /// lock makes concurrent first accesses create only one. NewConnection takes the same lock
        /// again, which is allowed because Monitor is reentrant.
        /// </summary>
        protected IDapperRepository<T> Repository<T>() where T : class
        {
            lock (_connections)
            {
                if (!_repositories.TryGetValue(typeof(T), out var repository))
                    _repositories[typeof(T)] = repository = new DapperRepository<T>(NewConnection());
                return (IDapperRepository<T>)repository;
            }
        }

        private IDbConnection NewConnection()
        {
            // The connection is not opened here. Only BeginTransaction opens its connection
            // itself.
            var connection = _provider.CreateConnection();
            lock (_connections) _connections.Add(connection);
            return connection;
        }

        /// <summary>
        /// Each property goes through the cache, so reading ExamRepo twice gives one repository on
        /// one connection.
        /// </summary>
        public IDapperRepository<Exam> ExamRepo => Repository<Exam>();
        public IDapperRepository<Patient> PatientRepo => Repository<Patient>();
        public IDapperRepository<Report> ReportRepo => Repository<Report>();
        public IDapperRepository<Role> RoleRepo => Repository<Role>();
        public IDapperRepository<User> UserRepo => Repository<User>();
        public IDapperRepository<Subject> SubjectRepo => Repository<Subject>();
        public IDapperRepository<ChannelMessage> ChannelMessageRepo => Repository<ChannelMessage>();

        public IDbTransaction BeginTransaction(IsolationLevel isolationLevel = IsolationLevel.ReadCommitted)
        {
            // Recording the connection means the context's Dispose closes it even when the caller
            // never disposes the transaction.
            var connection = NewConnection();
            connection.Open();
            return connection.BeginTransaction(isolationLevel);
        }

        /// <summary>
        /// The caches are cleared too, so a property read after Dispose builds a new repository on
        /// a new connection rather than returning one whose connection is closed.
        /// </summary>
        public void Dispose()
        {
            lock (_connections)
            {
                foreach (var connection in _connections) connection.Dispose();
                _connections.Clear();
                _repositories.Clear();
            }
        }
    }
}
