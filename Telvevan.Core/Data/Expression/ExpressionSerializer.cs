/*
 * Writes a predicate's body as nested JSON objects and rebuilds it around a new parameter. Each
 * node carries "n" for its kind or ExpressionType name, and as needed "t" (type name), "v"
 * (value), "o" (operand or call target), "m" (member or method name), "l"/"r" (binary operands)
 * and "a" (call arguments). Write first folds every parameter-free subtree into a constant, then
 * recurses through the rest. Read maps each kind back through Expression factory methods, and
 * CheckType limits constants to simple types on both sides.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Expr = System.Linq.Expressions.Expression;

namespace Telvevan.Core.Data.Expression
{
    /// <summary>
    /// Turns a predicate over an entity into JSON text and back, so the client proxies can send it to the service.
    /// Everything in the predicate that does not depend on the entity (captured variables, DateTime.Now.AddDays(-7),
    /// ...) is evaluated when it is serialized and sent as a constant. What remains: member access, constants of
    /// simple types, conversions, unary and binary operators, and the methods of string.
    /// </summary>
    public static class ExpressionSerializer
    {
        public static string Serialize<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate)
        {
            // Only the body is written; the parameter has no name in the JSON, and Deserialize
            // makes a new one called "x".
            return Write(predicate.Body).ToString(Formatting.None);
        }

        public static System.Linq.Expressions.Expression<Func<T, bool>> Deserialize<T>(string text)
        {
            JObject node;
            // DateParseHandling.None keeps date text as strings until ToObject converts it to the
            // declared constant type, rather than letting the reader turn it into a DateTime
            // first.
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                node = JObject.Load(reader);
            var parameter = Expr.Parameter(typeof(T), "x");
            return Expr.Lambda<Func<T, bool>>(Read(node, parameter), parameter);
        }

        private static JObject Write(Expr e)
        {
            // For x => x.Age > limit with a captured int limit of 18, the right side becomes
            // {"n":"Constant","t":"System.Int32, …","v":18}. The closure field access is evaluated
            // now and not sent.
            if (!DependsOnParameter(e))
            {
                // The check is on the expression's static type, so an object-typed value fails
                // even when the actual value is simple.
                var value = e is ConstantExpression c ? c.Value : Expr.Lambda(e).Compile().DynamicInvoke();
                CheckType(e.Type);
                return new JObject { ["n"] = "Constant", ["t"] = TypeName(e.Type), ["v"] = value == null ? JValue.CreateNull() : JToken.FromObject(value) };
            }

            switch (e)
            {
                case ParameterExpression _:
                    // The parameter carries no name or type; Read substitutes the lambda's own
                    // parameter.
                    return new JObject { ["n"] = "Parameter" };
                case MemberExpression m:
                    // The subtree depends on the parameter, so the member always has an instance
                    // expression here. Static members were already folded into constants.
                    return new JObject { ["n"] = "Member", ["o"] = Write(m.Expression), ["m"] = m.Member.Name };
                case UnaryExpression u:
                    // Covers Not, Negate, Convert and similar node types. "t" keeps the result
                    // type, so a conversion such as int to int? can be rebuilt.
                    return new JObject { ["n"] = u.NodeType.ToString(), ["o"] = Write(u.Operand), ["t"] = TypeName(u.Type) };
                case BinaryExpression b:
                    // Only the node type and operands are written. On read, MakeBinary picks the
                    // operator again from the operand types.
                    return new JObject { ["n"] = b.NodeType.ToString(), ["l"] = Write(b.Left), ["r"] = Write(b.Right) };
                // Object is null for static string methods such as string.IsNullOrEmpty, and Read
                // then calls with a null target.
                case MethodCallExpression call when call.Method.DeclaringType == typeof(string):
                    return new JObject
                    {
                        ["n"] = "Call",
                        ["o"] = call.Object == null ? null : Write(call.Object),
                        ["m"] = call.Method.Name,
                        ["a"] = new JArray(call.Arguments.Select(Write))
                    };
            }

            // Reached, for example, by a parameter-dependent call to a method of any type other
            // than string, or by a conditional expression.
            throw new NotSupportedException($"Expression {e} cannot be serialized");
        }

        private static Expr Read(JObject node, ParameterExpression parameter)
        {
            var kind = (string)node["n"];
            switch (kind)
            {
                case "Parameter":
                    return parameter;
                case "Constant":
                    var type = ReadType((string)node["t"]);
                    var value = node["v"];
                    // A JSON null becomes a typed null constant, which only works when the
                    // declared type accepts null.
                    return Expr.Constant(value.Type == JTokenType.Null ? null : value.ToObject(type), type);
                case "Member":
                    // The name is looked up on the rebuilt operand's type, so a member missing on
                    // T makes PropertyOrField throw.
                    return Expr.PropertyOrField(Read((JObject)node["o"], parameter), (string)node["m"]);
                case "Call":
                    var target = node["o"] is JObject o ? Read(o, parameter) : null;
                    var arguments = ((JArray)node["a"]).Select(a => Read((JObject)a, parameter)).ToArray();
                    // The overload is chosen by exact argument types as read back, for example
                    // Contains(string) when the single argument is a string constant.
                    var method = typeof(string).GetMethod((string)node["m"], arguments.Select(a => a.Type).ToArray())
                                 ?? throw new NotSupportedException($"No method string.{node["m"]}");
                    return Expr.Call(target, method, arguments);
            }

            // Any other kind must be an ExpressionType name, and Enum.Parse throws on an unknown
            // one. A node with "l" is binary; all others are read as unary.
            var nodeType = (ExpressionType)Enum.Parse(typeof(ExpressionType), kind);
            if (node["l"] is JObject left)
                return Expr.MakeBinary(nodeType, Read(left, parameter), Read((JObject)node["r"], parameter));
            return Expr.MakeUnary(nodeType, Read((JObject)node["o"], parameter), ReadType((string)node["t"]));
        }

        private static string TypeName(Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            var t = underlying ?? type;
            // A nullable type writes its underlying type followed by "?", so int? becomes
            // "System.Int32, <assembly>?"; ReadType strips the mark and wraps the type in
            // Nullable<> again.
            return $"{t.FullName}, {t.Assembly.GetName().Name}{(underlying != null ? "?" : "")}";
        }

        private static Type ReadType(string name)
        {
            var nullable = name.EndsWith("?");
            // The second argument makes an unknown name throw instead of returning null.
            var type = Type.GetType(nullable ? name.Substring(0, name.Length - 1) : name, true);
            // Checking again on read means a received "t" can only name the simple types, whatever
            // text was sent.
            CheckType(type);
            return nullable ? typeof(Nullable<>).MakeGenericType(type) : type;
        }

        /// <summary>Only values of simple types travel, so reading a predicate never creates other objects.</summary>
        private static void CheckType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (!(t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) ||
                  t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(Guid)))
                throw new NotSupportedException($"Values of type {type} cannot be serialized");
        }

        private static bool DependsOnParameter(Expr e)
        {
            // Visits the whole subtree; any ParameterExpression sets Found, and Write uses the
            // result to decide whether the subtree can be evaluated as a constant.
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expr VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }
    }
}
