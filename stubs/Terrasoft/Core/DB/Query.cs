// Stand-in for Creatio's Terrasoft.Core.DB query builders (Select, Insert, Update, Delete, InsertSelect, CustomQuery):
// they render PostgreSQL SQL and run it through Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Terrasoft.Common;

namespace Terrasoft.Core.DB
{
    public interface ISqlGenerating
    {
        string GetSqlText();
    }

    public interface IDBCommand
    {
        int Execute();
    }

    public abstract class Query : ISqlGenerating, IDBCommand
    {
        protected Query(UserConnection userConnection)
        {
            UserConnection = userConnection;
        }

        public UserConnection UserConnection { get; }

        public QueryCondition Condition { get; internal set; } = new QueryCondition { Items = new List<QueryCondition>() };

        /// <summary>
        /// Rendering ignores this flag. PostgreSQL has no dirty reads, so READ UNCOMMITTED would
        /// act as READ COMMITTED there anyway.
        /// </summary>
        public bool CanReadUncommitedData { get; set; }

        // PostgreSQL readers take no shared locks: the hint has nothing to change.
        public void SpecifyNoLockHints(bool enabled = true)
        {
        }

        public string GetSqlText()
        {
            var builder = new SqlBuilder(false);
            Render(builder);
            return builder.Sql.ToString();
        }

        public int Execute()
        {
            using (var dbExecutor = UserConnection.EnsureDBConnection())
            {
                return Execute(dbExecutor);
            }
        }

        public int Execute(DBExecutor dbExecutor)
        {
            using (var command = CreateCommand(dbExecutor))
            {
                return command.ExecuteNonQuery();
            }
        }

        public IDataReader ExecuteReader(DBExecutor dbExecutor) => CreateCommand(dbExecutor).ExecuteReader();

        public T ExecuteScalar<T>()
        {
            using (var dbExecutor = UserConnection.EnsureDBConnection())
            using (var command = CreateCommand(dbExecutor))
            {
                return DBUtilities.ConvertValue<T>(command.ExecuteScalar());
            }
        }

        public virtual Query Clone()
        {
            var clone = (Query)MemberwiseClone();
            clone.Condition = Condition.Clone();
            return clone;
        }

        internal abstract void Render(SqlBuilder builder);

        internal void RenderWhere(SqlBuilder builder)
        {
            if (!Condition.IsEmpty)
            {
                builder.Append(" WHERE ");
                Condition.Render(builder);
            }
        }

        private NpgsqlCommand CreateCommand(DBExecutor dbExecutor)
        {
            var builder = new SqlBuilder(true);
            Render(builder);
            return dbExecutor.CreateCommand(builder.Sql.ToString(), builder.Parameters);
        }
    }

    public abstract class Query<TQuery> : Query where TQuery : Query<TQuery>
    {
        internal Stack<QueryCondition> OpenBlocks = new Stack<QueryCondition>();
        internal QueryCondition Target;

        protected Query(UserConnection userConnection) : base(userConnection)
        {
        }

        public QueryCondition<TQuery> Where(string columnName) => Where(null, columnName);

        public QueryCondition<TQuery> Where(string sourceAlias, string columnName)
        {
            Target = Condition;
            OpenBlocks.Clear();
            return AddCondition(LogicalOperationStrict.And, QueryColumnExpression.Source(sourceAlias, columnName));
        }

        public QueryCondition<TQuery> And(string columnName) => And(null, columnName);

        public QueryCondition<TQuery> And(string sourceAlias, string columnName) =>
            AddCondition(LogicalOperationStrict.And, QueryColumnExpression.Source(sourceAlias, columnName));

        public QueryCondition<TQuery> And() => AddCondition(LogicalOperationStrict.And, null);

        public TQuery And(QueryCondition condition)
        {
            condition.LogicalOperation = LogicalOperationStrict.And;
            CurrentBlock.Items.Add(condition);
            return (TQuery)this;
        }

        public QueryCondition<TQuery> Or(string columnName) =>
            AddCondition(LogicalOperationStrict.Or, QueryColumnExpression.Source(null, columnName));

        public TQuery CloseBlock()
        {
            OpenBlocks.Pop();
            return (TQuery)this;
        }

        public override Query Clone()
        {
            var clone = (Query<TQuery>)base.Clone();
            clone.OpenBlocks = new Stack<QueryCondition>();
            clone.Target = null;
            return clone;
        }

        private QueryCondition CurrentBlock => OpenBlocks.Count > 0 ? OpenBlocks.Peek() : Target ?? Condition;

        internal QueryCondition<TQuery> AddCondition(LogicalOperationStrict logicalOperation, QueryColumnExpression left)
        {
            var condition = new QueryCondition<TQuery> { Query = (TQuery)this, LogicalOperation = logicalOperation, LeftExpression = left };
            CurrentBlock.Items.Add(condition);
            return condition;
        }
    }

    public class Select : Query<Select>
    {
        private class Join
        {
            public string Kind;
            public string Table;
            public string Alias;
            public QueryCondition Condition = new QueryCondition { Items = new List<QueryCondition>() };
        }

        private List<QueryColumnExpression> _columns = new List<QueryColumnExpression>();
        private List<Join> _joins = new List<Join>();
        private List<Select> _unions = new List<Select>();
        private List<KeyValuePair<QueryColumnExpression, OrderDirectionStrict>> _orders = new List<KeyValuePair<QueryColumnExpression, OrderDirectionStrict>>();
        private string _sourceTable;
        private Select _sourceSelect;
        private string _sourceAlias;
        private int? _top;
        internal int? Offset;
        private bool _distinct;
        private Action<string> _setAlias;

        public Select(UserConnection userConnection) : base(userConnection)
        {
        }

        internal string SourceAlias => _sourceAlias ?? _sourceTable;

        public Select Column(string columnName) => Column(QueryColumnExpression.Source(null, columnName));

        public Select Column(string sourceAlias, string columnName) => Column(QueryColumnExpression.Source(sourceAlias, columnName));

        public Select Column(QueryColumnExpression expression)
        {
            _columns.Add(expression);
            _setAlias = alias => expression.Alias = alias;
            return this;
        }

        public Select From(string tableName)
        {
            _sourceTable = tableName;
            _setAlias = alias => _sourceAlias = alias;
            return this;
        }

        public Select From(Select select)
        {
            _sourceSelect = select;
            _setAlias = alias => _sourceAlias = alias;
            return this;
        }

        public Select As(string alias)
        {
            _setAlias(alias);
            return this;
        }

        public Select Top(int rowCount)
        {
            _top = rowCount;
            return this;
        }

        public Select Distinct()
        {
            _distinct = true;
            return this;
        }

        public Select InnerJoin(string tableName) => AddJoin("INNER JOIN", tableName);

        public Select LeftOuterJoin(string tableName) => AddJoin("LEFT OUTER JOIN", tableName);

        public QueryCondition<Select> On(string sourceAlias, string columnName)
        {
            Target = _joins.Last().Condition;
            OpenBlocks.Clear();
            return AddCondition(LogicalOperationStrict.And, QueryColumnExpression.Source(sourceAlias, columnName));
        }

        public Select Union(Select select)
        {
            _unions.Add(select);
            return this;
        }

        public Select OrderBy(OrderDirectionStrict direction, string columnName) => OrderBy(direction, null, columnName);

        public Select OrderBy(OrderDirectionStrict direction, string sourceAlias, string columnName)
        {
            _orders.Add(new KeyValuePair<QueryColumnExpression, OrderDirectionStrict>(QueryColumnExpression.Source(sourceAlias, columnName), direction));
            return this;
        }

        public Select OrderByAsc(string columnName) => OrderBy(OrderDirectionStrict.Ascending, columnName);

        public override Query Clone()
        {
            var clone = (Select)base.Clone();
            clone._columns = new List<QueryColumnExpression>(_columns);
            clone._joins = _joins.Select(j => new Join { Kind = j.Kind, Table = j.Table, Alias = j.Alias, Condition = j.Condition.Clone() }).ToList();
            clone._unions = new List<Select>(_unions);
            clone._orders = new List<KeyValuePair<QueryColumnExpression, OrderDirectionStrict>>(_orders);
            return clone;
        }

        private Select AddJoin(string kind, string tableName)
        {
            var join = new Join { Kind = kind, Table = tableName };
            _joins.Add(join);
            _setAlias = alias => join.Alias = alias;
            return this;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append(_distinct ? "SELECT DISTINCT " : "SELECT ");
            for (var i = 0; i < _columns.Count; i++)
            {
                if (i > 0) builder.Append(", ");
                _columns[i].Render(builder);
                if (_columns[i].Alias != null) builder.Append(" AS ").Name(_columns[i].Alias);
            }
            if (_sourceSelect != null)
            {
                builder.Append(" FROM (");
                _sourceSelect.Render(builder);
                builder.Append(") AS ").Name(_sourceAlias ?? "T");
            }
            else if (_sourceTable != null)
            {
                builder.Append(" FROM ").Name(_sourceTable);
                if (_sourceAlias != null) builder.Append(" AS ").Name(_sourceAlias);
            }
            foreach (var join in _joins)
            {
                builder.Append(" ").Append(join.Kind).Append(" ").Name(join.Table);
                if (join.Alias != null) builder.Append(" AS ").Name(join.Alias);
                builder.Append(" ON ");
                join.Condition.Render(builder);
            }
            RenderWhere(builder);
            foreach (var union in _unions)
            {
                builder.Append(" UNION ");
                union.Render(builder);
            }
            for (var i = 0; i < _orders.Count; i++)
            {
                builder.Append(i == 0 ? " ORDER BY " : ", ");
                _orders[i].Key.Render(builder);
                builder.Append(_orders[i].Value == OrderDirectionStrict.Descending ? " DESC" : " ASC");
            }
            if (_top.HasValue) builder.Append(" LIMIT " + _top.Value);
            if (Offset.HasValue) builder.Append(" OFFSET " + Offset.Value);
        }
    }

    public class Insert : Query<Insert>
    {
        private readonly List<List<KeyValuePair<string, QueryColumnExpression>>> _rows = new List<List<KeyValuePair<string, QueryColumnExpression>>>();
        private string _table;

        public Insert(UserConnection userConnection) : base(userConnection)
        {
        }

        public Insert Into(string tableName)
        {
            _table = tableName;
            return this;
        }

        /// <summary>Starts the next row of a multi-row insert.</summary>
        public Insert Values()
        {
            _rows.Add(new List<KeyValuePair<string, QueryColumnExpression>>());
            return this;
        }

        public Insert Set(string columnName, QueryColumnExpression value)
        {
            if (_rows.Count == 0) Values();
            _rows.Last().Add(new KeyValuePair<string, QueryColumnExpression>(columnName, value));
            return this;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append("INSERT INTO ").Name(_table).Append(" (");
            var columns = _rows[0].Select(c => c.Key).ToList();
            for (var i = 0; i < columns.Count; i++)
            {
                if (i > 0) builder.Append(", ");
                builder.Name(columns[i]);
            }
            builder.Append(") VALUES ");
            for (var r = 0; r < _rows.Count; r++)
            {
                builder.Append(r > 0 ? ", (" : "(");
                for (var i = 0; i < columns.Count; i++)
                {
                    if (i > 0) builder.Append(", ");
                    _rows[r].First(c => c.Key == columns[i]).Value.Render(builder);
                }
                builder.Append(")");
            }
        }
    }

    public class Update : Query<Update>
    {
        private readonly List<KeyValuePair<string, QueryColumnExpression>> _values = new List<KeyValuePair<string, QueryColumnExpression>>();
        private readonly string _table;

        public Update(UserConnection userConnection, string tableName) : base(userConnection)
        {
            _table = tableName;
        }

        public Update Set(string columnName, QueryColumnExpression value)
        {
            _values.Add(new KeyValuePair<string, QueryColumnExpression>(columnName, value));
            return this;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append("UPDATE ").Name(_table).Append(" SET ");
            for (var i = 0; i < _values.Count; i++)
            {
                if (i > 0) builder.Append(", ");
                builder.Name(_values[i].Key).Append(" = ");
                _values[i].Value.Render(builder);
            }
            RenderWhere(builder);
        }
    }

    public class Delete : Query<Delete>
    {
        private string _table;

        public Delete(UserConnection userConnection) : base(userConnection)
        {
        }

        public Delete From(string tableName)
        {
            _table = tableName;
            return this;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append("DELETE FROM ").Name(_table);
            RenderWhere(builder);
        }
    }

    public class InsertSelect : Query<InsertSelect>
    {
        private string _table;
        private List<string> _columns;
        private Select _select;

        public InsertSelect(UserConnection userConnection) : base(userConnection)
        {
        }

        public InsertSelect Into(string tableName)
        {
            _table = tableName;
            return this;
        }

        public InsertSelect Set(IEnumerable<string> columnNames)
        {
            _columns = columnNames.ToList();
            return this;
        }

        public InsertSelect FromSelect(Select select)
        {
            _select = select;
            return this;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append("INSERT INTO ").Name(_table).Append(" (");
            for (var i = 0; i < _columns.Count; i++)
            {
                if (i > 0) builder.Append(", ");
                builder.Name(_columns[i]);
            }
            builder.Append(") ");
            _select.Render(builder);
        }
    }

    public class CustomQuery : Query<CustomQuery>
    {
        private readonly string _sql;

        public CustomQuery(UserConnection userConnection, string sql) : base(userConnection)
        {
            _sql = sql;
        }

        internal override void Render(SqlBuilder builder)
        {
            builder.Append(_sql);
        }
    }

    public class DBExecutor : IDisposable
    {
        private readonly NpgsqlConnection _connection;
        private NpgsqlTransaction _transaction;

        internal DBExecutor(NpgsqlConnection connection)
        {
            _connection = connection;
        }

        public void StartTransaction(IsolationLevel isolationLevel)
        {
            _transaction = _connection.BeginTransaction(isolationLevel);
        }

        public void CommitTransaction()
        {
            _transaction.Commit();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            _transaction.Rollback();
            _transaction = null;
        }

        internal NpgsqlCommand CreateCommand(string sql, List<NpgsqlParameter> parameters)
        {
            var command = new NpgsqlCommand(sql, _connection, _transaction);
            command.Parameters.AddRange(parameters.ToArray());
            return command;
        }

        public void Dispose()
        {
            _transaction?.Dispose();
            _connection.Dispose();
        }
    }

    public static class HintsHelper
    {
        public static void SpecifyNoLockHints(Query query, bool enabled = true)
        {
            query.SpecifyNoLockHints(enabled);
        }
    }

    public static class DBUtilities
    {
        public static T GetColumnValue<T>(IDataReader dataReader, string columnName) =>
            ConvertValue<T>(dataReader[columnName]);

        internal static T ConvertValue<T>(object value) => (T)ConvertValue(value, typeof(T));

        internal static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, value);
            }
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
