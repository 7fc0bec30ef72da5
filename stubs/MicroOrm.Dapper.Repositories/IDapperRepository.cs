// Stand-in for MicroOrm.Dapper.Repositories (not served): the repository interface the service's DbContext exposes.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MicroOrm.Dapper.Repositories
{
    public interface IDapperRepository<TEntity> where TEntity : class
    {
        IDbConnection Connection { get; }

        TEntity Find(Expression<Func<TEntity, bool>> predicate, IDbTransaction transaction = null);

        Task<IEnumerable<TEntity>> FindAllAsync(Expression<Func<TEntity, bool>> predicate = null, IDbTransaction transaction = null);

        /// <summary>Rows matching the predicate, with the [LeftJoin] navigation property filled.</summary>
        Task<IEnumerable<TEntity>> FindAllAsync<TChild1>(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> tChild1, IDbTransaction transaction = null);

        /// <summary>Rows matching the predicate, with the two [LeftJoin] navigation properties filled.</summary>
        Task<IEnumerable<TEntity>> FindAllAsync<TChild1, TChild2>(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> tChild1, Expression<Func<TEntity, object>> tChild2, IDbTransaction transaction = null);
    }
}
