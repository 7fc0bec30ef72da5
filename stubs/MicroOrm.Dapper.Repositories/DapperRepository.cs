// Stand-in for MicroOrm.Dapper.Repositories (not served): a repository over one connection that selects an entity's
// rows by predicate (see SqlGenerator.WhereBuilder) and fills [LeftJoin] navigation properties with a second query
// per property.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Dapper;
using Dapper.Contrib.Extensions;
using MicroOrm.Dapper.Repositories.Attributes.Joins;
using MicroOrm.Dapper.Repositories.SqlGenerator;

namespace MicroOrm.Dapper.Repositories
{
    public class DapperRepository<TEntity> : IDapperRepository<TEntity> where TEntity : class
    {
        public DapperRepository(IDbConnection connection)
        {
            Connection = connection;
        }

        public IDbConnection Connection { get; }

        private static string Select(Expression<Func<TEntity, bool>> predicate, out DynamicParameters parameters)
        {
            var where = new WhereBuilder();
            var sql = $"SELECT * FROM {SqlMapperExtensions.GetTableName(typeof(TEntity))} WHERE {where.Build(predicate)}";
            parameters = where.Parameters;
            return sql;
        }

        public TEntity Find(Expression<Func<TEntity, bool>> predicate, IDbTransaction transaction = null)
        {
            var sql = Select(predicate, out var parameters);
            return Connection.QueryFirstOrDefault<TEntity>(sql, parameters, transaction);
        }

        public Task<IEnumerable<TEntity>> FindAllAsync(Expression<Func<TEntity, bool>> predicate = null, IDbTransaction transaction = null)
        {
            var sql = Select(predicate, out var parameters);
            return Connection.QueryAsync<TEntity>(sql, parameters, transaction);
        }

        public async Task<IEnumerable<TEntity>> FindAllAsync<TChild1>(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> tChild1, IDbTransaction transaction = null)
        {
            var rows = (await FindAllAsync(predicate, transaction)).ToList();
            await Include(rows, tChild1, typeof(TChild1), transaction);
            return rows;
        }

        public async Task<IEnumerable<TEntity>> FindAllAsync<TChild1, TChild2>(Expression<Func<TEntity, bool>> predicate,
            Expression<Func<TEntity, object>> tChild1, Expression<Func<TEntity, object>> tChild2, IDbTransaction transaction = null)
        {
            var rows = (await FindAllAsync(predicate, transaction)).ToList();
            await Include(rows, tChild1, typeof(TChild1), transaction);
            await Include(rows, tChild2, typeof(TChild2), transaction);
            return rows;
        }

        private async Task Include(List<TEntity> rows, Expression<Func<TEntity, object>> navigation, Type childType, IDbTransaction transaction)
        {
            var body = navigation.Body is UnaryExpression u ? u.Operand : navigation.Body;
            var property = (PropertyInfo)((MemberExpression)body).Member;
            var join = property.GetCustomAttribute<LeftJoinAttribute>()
                       ?? throw new NotSupportedException($"{typeof(TEntity).Name}.{property.Name} has no [LeftJoin]");
            var key = typeof(TEntity).GetProperty(join.Key);
            var externalKey = childType.GetProperty(join.ExternalKey);

            string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
            var keys = rows.Select(r => key.GetValue(r)).Where(k => k != null).Select(Text).Distinct().ToArray();
            if (keys.Length == 0) return;

            var children = (await Connection.QueryAsync(childType, $"SELECT * FROM {join.TableName} WHERE {join.ExternalKey} IN @keys",
                    new { keys }, transaction))
                .GroupBy(c => Text(externalKey.GetValue(c)))
                .ToDictionary(g => g.Key, g => g.First());
            foreach (var row in rows)
            {
                var k = key.GetValue(row);
                if (k != null && children.TryGetValue(Text(k), out var child))
                    property.SetValue(row, child);
            }
        }
    }
}
