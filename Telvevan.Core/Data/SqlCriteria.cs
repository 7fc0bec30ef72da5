using System.Collections.Generic;
using System.Linq;

namespace Telvevan.Core.Data
{
    /// <summary>
    /// A WHERE clause built from loose matches. The callers run the clause as plain SQL text, so a value is written
    /// into it only after every quote and backslash is made a LIKE wildcard ('_'), which still matches them.
    /// </summary>
    public interface ISqlCriteria
    {
        /// <summary>This criteria OR a LIKE match of <paramref name="value"/> anywhere in <paramref name="column"/>.</summary>
        ISqlCriteria OrMatch(string column, string value);

        /// <summary>The condition without WHERE, empty when there is none.</summary>
        string GetCondition();

        /// <summary>"WHERE condition", or empty when there is no condition.</summary>
        string GetFullSql();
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
    }

    /// <summary>No condition.</summary>
    public class NoneCriteria : SqlCriteria
    {
        public override string GetCondition() => string.Empty;
    }

    /// <summary>Column LIKE '%value%'.</summary>
    public class MatchCriteria : SqlCriteria
    {
        private readonly string _column;
        private readonly string _value;

        public MatchCriteria(string column, string value)
        {
            _column = column;
            _value = value ?? string.Empty;
        }

        public override string GetCondition()
        {
            var literal = new string(_value.Select(c => c == '\'' || c == '\\' ? '_' : c).ToArray());
            return $"{_column} LIKE '%{literal}%'";
        }
    }

    public class AndCriteria : SqlCriteria
    {
        private readonly IEnumerable<ISqlCriteria> _criterias;

        public AndCriteria(IEnumerable<ISqlCriteria> criterias) { _criterias = criterias; }

        public override string GetCondition() => Join(_criterias, " AND ");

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
    }
}
