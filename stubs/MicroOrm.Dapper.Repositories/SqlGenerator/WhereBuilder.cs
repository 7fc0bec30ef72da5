// Stand-in for MicroOrm.Dapper.Repositories (not served): turns a predicate over an entity into a parameterized SQL
// WHERE condition. Members of the entity become columns; everything that does not depend on the entity (constants,
// captured variables, DateTime.Now ...) is evaluated and passed as a parameter. Comparisons keep C#'s meaning for
// null: "== null" is IS NULL, "!=" also matches NULL rows, and so does a negated comparison.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;

namespace MicroOrm.Dapper.Repositories.SqlGenerator
{
    public class WhereBuilder
    {
        private readonly DynamicParameters _parameters = new DynamicParameters();
        private int _count;

        public DynamicParameters Parameters => _parameters;

        /// <summary>The condition for <paramref name="predicate"/>, with its values added to <see cref="Parameters"/>.</summary>
        public string Build(LambdaExpression predicate) => predicate == null ? "1 = 1" : Condition(predicate.Body);

        private string Condition(Expression e)
        {
            if (!DependsOnParameter(e))
                return Equals(Evaluate(e), true) ? "1 = 1" : "1 = 0";
            switch (e.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    var b = (BinaryExpression)e;
                    return $"({Condition(b.Left)} {(e.NodeType == ExpressionType.AndAlso ? "AND" : "OR")} {Condition(b.Right)})";
                case ExpressionType.Not:
                    // "IS NOT TRUE" also holds where the condition is NULL, as C#'s negation of a false comparison does.
                    return $"({Condition(((UnaryExpression)e).Operand)}) IS NOT TRUE";
                case ExpressionType.Convert:
                    return Condition(((UnaryExpression)e).Operand);
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    var c = (BinaryExpression)e;
                    return Comparison(e.NodeType, c.Left, c.Right);
                case ExpressionType.Call:
                    return Call((MethodCallExpression)e);
            }

            if (e is MemberExpression m && m.Member.Name == "HasValue" && Nullable.GetUnderlyingType(m.Expression.Type) != null)
                return $"{Column(m.Expression)} IS NOT NULL";
            return $"{Column(e)} = {Parameter(true)}";   // a bool column on its own
        }

        private string Comparison(ExpressionType type, Expression left, Expression right)
        {
            if (!DependsOnParameter(left))
            {
                var swapped = type == ExpressionType.LessThan ? ExpressionType.GreaterThan
                    : type == ExpressionType.GreaterThan ? ExpressionType.LessThan
                    : type == ExpressionType.LessThanOrEqual ? ExpressionType.GreaterThanOrEqual
                    : type == ExpressionType.GreaterThanOrEqual ? ExpressionType.LessThanOrEqual
                    : type;
                return Comparison(swapped, right, left);
            }

            var column = Column(left);
            if (DependsOnParameter(right))
                return $"{column} {Operator(type)} {Column(right)}";

            var value = Evaluate(right);
            if (value == null)
            {
                if (type == ExpressionType.Equal) return $"{column} IS NULL";
                if (type == ExpressionType.NotEqual) return $"{column} IS NOT NULL";
                return "1 = 0";   // an ordering against null is never true
            }

            var sql = $"{column} {Operator(type)} {Parameter(value)}";
            return type == ExpressionType.NotEqual ? $"({sql} OR {column} IS NULL)" : sql;
        }

        private string Call(MethodCallExpression call)
        {
            var method = call.Method;
            if (method.DeclaringType == typeof(string))
            {
                switch (method.Name)
                {
                    case "Contains" when call.Object != null:
                        return $"{Column(call.Object)} LIKE {Parameter("%" + Evaluate(call.Arguments[0]) + "%")}";
                    case "StartsWith" when call.Object != null:
                        return $"{Column(call.Object)} LIKE {Parameter(Evaluate(call.Arguments[0]) + "%")}";
                    case "EndsWith" when call.Object != null:
                        return $"{Column(call.Object)} LIKE {Parameter("%" + Evaluate(call.Arguments[0]))}";
                    case "IsNullOrEmpty" when call.Object == null:
                        var column = Column(call.Arguments[0]);
                        return $"({column} IS NULL OR {column} = '')";
                }
            }

            if (method.Name == "Equals" && call.Object != null && call.Arguments.Count == 1)
                return Comparison(ExpressionType.Equal, call.Object, call.Arguments[0]);
            throw new NotSupportedException($"Method {method.DeclaringType?.Name}.{method.Name} cannot be turned into SQL");
        }

        private static string Operator(ExpressionType type)
        {
            switch (type)
            {
                case ExpressionType.Equal: return "=";
                case ExpressionType.NotEqual: return "<>";
                case ExpressionType.LessThan: return "<";
                case ExpressionType.LessThanOrEqual: return "<=";
                case ExpressionType.GreaterThan: return ">";
                default: return ">=";
            }
        }

        /// <summary>Column of an entity member; conversions and Nullable's Value are looked through.</summary>
        private static string Column(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked)
                e = ((UnaryExpression)e).Operand;
            if (e is MemberExpression m)
            {
                if (m.Member.Name == "Value" && Nullable.GetUnderlyingType(m.Expression.Type) != null)
                    return Column(m.Expression);
                if (m.Expression is ParameterExpression)
                    return m.Member.Name;
            }
            throw new NotSupportedException($"Expression {e} cannot be turned into a column");
        }

        private string Parameter(object value)
        {
            var name = "p" + _count++;
            _parameters.Add(name, value);
            return "@" + name;
        }

        private static bool DependsOnParameter(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private static object Evaluate(Expression e)
        {
            if (e is ConstantExpression constant) return constant.Value;
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
