// Stand-in for Creatio's Terrasoft.Core.DB expressions (Column, Func, QueryColumnExpression), rendered to PostgreSQL SQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Npgsql;

namespace Terrasoft.Core.DB
{
    /// <summary>Collects the SQL text; with Parameters null, values are written as literals (GetSqlText).</summary>
    internal class SqlBuilder
    {
        public readonly StringBuilder Sql = new StringBuilder();

        public readonly List<NpgsqlParameter> Parameters;

        public SqlBuilder(bool useParameters)
        {
            Parameters = useParameters ? new List<NpgsqlParameter>() : null;
        }

        public SqlBuilder Append(string text)
        {
            Sql.Append(text);
            return this;
        }

        public SqlBuilder Name(string identifier)
        {
            Sql.Append('"').Append(identifier.Replace("\"", "\"\"")).Append('"');
            return this;
        }

        public void Value(object value, bool asParameter)
        {
            value = value is Enum ? Convert.ToInt32(value) : value;
            if (!asParameter || Parameters == null || value == null)
            {
                Sql.Append(Literal(value));
                return;
            }
            var name = "@p" + Parameters.Count;
            Parameters.Add(new NpgsqlParameter(name, value));
            Sql.Append(name);
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null: return "NULL";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case Guid g: return "'" + g + "'::uuid";
                case bool b: return b ? "TRUE" : "FALSE";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture) + "'::timestamp";
                case byte[] bytes: return "'\\x" + Convert.ToHexString(bytes) + "'::bytea";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return Literal(value.ToString());
            }
        }
    }

    public class QueryColumnExpression
    {
        internal enum Kind { SourceColumn, Parameter, Const, Function }

        internal Kind ExpressionKind;
        internal string SourceAlias;
        internal string Name;
        internal object Value;
        internal List<QueryColumnExpression> Arguments;

        public string Alias { get; internal set; }

        internal static QueryColumnExpression Source(string alias, string name) =>
            new QueryColumnExpression { ExpressionKind = Kind.SourceColumn, SourceAlias = alias, Name = name };

        internal void Render(SqlBuilder builder)
        {
            switch (ExpressionKind)
            {
                case Kind.SourceColumn:
                    if (SourceAlias != null) builder.Name(SourceAlias).Append(".");
                    if (Name == "*") builder.Append("*"); else builder.Name(Name);
                    break;
                case Kind.Parameter:
                case Kind.Const:
                    builder.Value(Value, ExpressionKind == Kind.Parameter);
                    break;
                case Kind.Function:
                    builder.Append(Name).Append("(");
                    for (var i = 0; i < Arguments.Count; i++)
                    {
                        if (i > 0) builder.Append(", ");
                        Arguments[i].Render(builder);
                    }
                    builder.Append(")");
                    break;
            }
        }
    }

    public class QueryColumnExpressionCollection : List<QueryColumnExpression>
    {
    }

    public static class Column
    {
        public static QueryColumnExpression Parameter(object value) =>
            new QueryColumnExpression { ExpressionKind = QueryColumnExpression.Kind.Parameter, Value = value };

        public static QueryColumnExpression Const(object value) =>
            new QueryColumnExpression { ExpressionKind = QueryColumnExpression.Kind.Const, Value = value };

        public static QueryColumnExpressionCollection Parameters(IEnumerable values)
        {
            var result = new QueryColumnExpressionCollection();
            result.AddRange(values.Cast<object>().Select(Parameter));
            return result;
        }
    }

    public static class Func
    {
        public static QueryColumnExpression Count(string columnName) => Function("COUNT", null, columnName);

        public static QueryColumnExpression Count(string sourceAlias, string columnName) => Function("COUNT", sourceAlias, columnName);

        public static QueryColumnExpression Max(string columnName) => Function("MAX", null, columnName);

        private static QueryColumnExpression Function(string name, string sourceAlias, string columnName) =>
            Function(name, QueryColumnExpression.Source(sourceAlias, columnName));

        internal static QueryColumnExpression Function(string name, params QueryColumnExpression[] arguments) =>
            new QueryColumnExpression
            {
                ExpressionKind = QueryColumnExpression.Kind.Function,
                Name = name,
                Arguments = arguments.ToList()
            };
    }
}
