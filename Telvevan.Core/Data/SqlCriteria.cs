using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Telvevan.Core.Data
{
    /// <summary>
    /// A WHERE clause built from loose matches. The searched values are not written into the SQL: each match names a
    /// parameter (@name), and the query that runs the clause is handed <see cref="GetParameters"/>.
    /// </summary>
    public interface ISqlCriteria
    {
        /// <summary>This criteria OR a LIKE match of <paramref name="value"/> anywhere in <paramref name="column"/>.</summary>
        ISqlCriteria OrMatch(string column, string value);

        /// <summary>The condition without WHERE, empty when there is none.</summary>
        string GetCondition();

        /// <summary>"WHERE condition", or empty when there is no condition.</summary>
        string GetFullSql();

        /// <summary>The values of the parameters that the condition names, by name.</summary>
        IDictionary<string, object> GetParameters();
    }

    public abstract class SqlCriteria : ISqlCriteria
    {
        public ISqlCriteria OrMatch(string column, string value)
        {
            var match = new MatchCriteria(column, value);
            return string.IsNullOrEmpty(GetCondition()) ? (ISqlCriteria)match : new OrCriteria(this, match);
        }

        public abstract string GetCondition();

        public string GetFullSql()
        {
            var condition = GetCondition();
            return string.IsNullOrEmpty(condition) ? string.Empty : "WHERE " + condition;
        }

        public virtual IDictionary<string, object> GetParameters() => new Dictionary<string, object>();

        internal static IDictionary<string, object> Merge(IEnumerable<ISqlCriteria> criterias) =>
            criterias.SelectMany(c => c.GetParameters()).ToDictionary(p => p.Key, p => p.Value);
    }

    /// <summary>No condition.</summary>
    public class NoneCriteria : SqlCriteria
    {
        public override string GetCondition() => string.Empty;
    }

    /// <summary>Column LIKE @name, the parameter holding '%value%'.</summary>
    public class MatchCriteria : SqlCriteria
    {
        private static long _count;
        private readonly string _column;
        private readonly string _value;
        private readonly string _name = "match" + Interlocked.Increment(ref _count);

        public MatchCriteria(string column, string value)
        {
            _column = column;
            _value = value ?? string.Empty;
        }

        public override string GetCondition() => $"{_column} LIKE @{_name}";

        public override IDictionary<string, object> GetParameters() =>
            new Dictionary<string, object> { [_name] = "%" + _value + "%" };
    }

    public class AndCriteria : SqlCriteria
    {
        private readonly IEnumerable<ISqlCriteria> _criterias;

        public AndCriteria(IEnumerable<ISqlCriteria> criterias) { _criterias = criterias; }

        public override string GetCondition() => Join(_criterias, " AND ");

        public override IDictionary<string, object> GetParameters() => Merge(_criterias);

        internal static string Join(IEnumerable<ISqlCriteria> criterias, string op)
        {
            var conditions = criterias.Select(c => c.GetCondition()).Where(c => !string.IsNullOrEmpty(c)).ToList();
            return conditions.Count == 0 ? string.Empty : string.Join(op, conditions.Select(c => "(" + c + ")"));
        }
    }

    public class OrCriteria : SqlCriteria
    {
        private readonly IEnumerable<ISqlCriteria> _criterias;

        public OrCriteria(params ISqlCriteria[] criterias) { _criterias = criterias; }

        public override string GetCondition() => AndCriteria.Join(_criterias, " OR ");

        public override IDictionary<string, object> GetParameters() => Merge(_criterias);
    }
}
