// Stand-in for Creatio's EntitySchemaQuery (ESQ): columns by path ("Contact.Name" joins the lookup's table),
// filters, and entities read through a Select it builds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Terrasoft.Common;
using Terrasoft.Core.DB;

namespace Terrasoft.Core.Entities
{
    /// <summary>
    /// Creatio's FilterComparisonType also has Exists and NotExists, for conditions on related
    /// records, which this stub lacks.
    /// </summary>
    public enum FilterComparisonType
    {
        Between = 0,
        IsNull = 1,
        IsNotNull = 2,
        Equal = 3,
        NotEqual = 4,
        Less = 5,
        LessOrEqual = 6,
        Greater = 7,
        GreaterOrEqual = 8,
        StartWith = 9,
        NotStartWith = 10,
        Contain = 11,
        NotContain = 12,
        EndWith = 13,
        NotEndWith = 14
    }

    public interface IEntitySchemaQueryFilterItem
    {
    }

    public class EntitySchemaQueryFilter : IEntitySchemaQueryFilterItem
    {
        internal FilterComparisonType ComparisonType;
        internal string ColumnPath;
        internal List<object> Values;
    }

    public class EntitySchemaQueryFilterCollection : IEntitySchemaQueryFilterItem, IEnumerable<IEntitySchemaQueryFilterItem>
    {
        private readonly List<IEntitySchemaQueryFilterItem> _items = new List<IEntitySchemaQueryFilterItem>();

        public LogicalOperationStrict LogicalOperation { get; set; }

        public bool IsNot { get; set; }

        public int Count => _items.Count;

        public void Add(IEntitySchemaQueryFilterItem item) => _items.Add(item);

        public IEnumerator<IEntitySchemaQueryFilterItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EntitySchemaQueryColumn
    {
        internal EntitySchemaQueryColumn(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        internal string Path { get; }
    }

    public class EntitySchemaQueryOptions
    {
        public int RowsOffset { get; set; }

        public int PageableRowCount { get; set; }

        public Dictionary<string, object> PageableConditionValues { get; set; }
    }

    public class EntitySchemaQuery
    {
        private static readonly string[] SystemColumns = { "CreatedOn", "CreatedBy", "ModifiedOn", "ModifiedBy", "ProcessListeners" };
        private readonly List<EntitySchemaQueryColumn> _columns = new List<EntitySchemaQueryColumn>();
        private Guid _cultureId;

        public EntitySchemaQuery(EntitySchema rootSchema)
        {
            RootSchema = rootSchema;
        }

        public EntitySchemaQuery(EntitySchemaManager entitySchemaManager, string sourceSchemaName)
            : this(entitySchemaManager.GetInstanceByName(sourceSchemaName))
        {
        }

        public EntitySchema RootSchema { get; }

        /// <summary>
        /// UseAdminRights is never read in this stub, so every row is returned; in Creatio, while
        /// it is true, the query returns only records the current user may read.
        /// </summary>
        public bool UseAdminRights { get; set; } = true;

        public bool IgnoreDisplayValues { get; set; }

        public bool CanReadUncommitedData { get; set; }

        public bool UseLocalization { get; set; } = true;

        public bool QueryOptimize { get; set; }

        public bool UseOffsetFetchPaging { get; set; }

        public int RowCount { get; set; } = -1;

        public EntitySchemaQueryFilterCollection Filters { get; } = new EntitySchemaQueryFilterCollection();

        public void AddAllSchemaColumns(bool skipSystemColumns = false)
        {
            foreach (var column in RootSchema.Columns.Where(c => !skipSystemColumns || !SystemColumns.Contains(c.Name)))
            {
                _columns.Add(new EntitySchemaQueryColumn(column.ColumnValueName, column.ColumnValueName));
                if (column.IsLookupType && !IgnoreDisplayValues && column.ReferenceSchema?.Columns.FindByName("Name") != null)
                {
                    _columns.Add(new EntitySchemaQueryColumn(column.DisplayColumnValueName, column.Name + ".Name"));
                }
            }
        }

        public EntitySchemaQueryColumn AddColumn(string path)
        {
            var column = new EntitySchemaQueryColumn(path, path);
            _columns.Add(column);
            return column;
        }

        public IEntitySchemaQueryFilterItem CreateFilterWithParameters(FilterComparisonType comparisonType, string columnPath, params object[] values) =>
            new EntitySchemaQueryFilter { ComparisonType = comparisonType, ColumnPath = columnPath, Values = values.ToList() };

        /// <summary>
        /// useDisplayValue is ignored in this stub; in Creatio, when true, a lookup column is
        /// compared by its display value rather than by Id.
        /// </summary>
        public IEntitySchemaQueryFilterItem CreateFilterWithParameters(FilterComparisonType comparisonType, string columnPath, IEnumerable<object> values, bool useDisplayValue) =>
            new EntitySchemaQueryFilter { ComparisonType = comparisonType, ColumnPath = columnPath, Values = values.ToList() };

        public void SetLocalizationCultureId(Guid cultureId)
        {
            _cultureId = cultureId;
        }

        // The Select is built anew on every call: there is no cached one to drop.
        public void ResetSelectQuery()
        {
        }

        public Select GetSelectQuery(UserConnection userConnection) => new Builder(this, userConnection).Select;

        public Entity GetEntity(UserConnection userConnection, object primaryColumnValue)
        {
            var builder = new Builder(this, userConnection);
            builder.AddCondition(new EntitySchemaQueryFilter { ComparisonType = FilterComparisonType.Equal, ColumnPath = "Id", Values = new List<object> { primaryColumnValue } }, builder.Select.Condition);
            return Read(builder.Select, userConnection).FirstOrDefault();
        }

        public EntityCollection GetEntityCollection(UserConnection userConnection) => GetEntityCollection(userConnection, null);

        public EntityCollection GetEntityCollection(UserConnection userConnection, EntitySchemaQueryOptions options)
        {
            var select = GetSelectQuery(userConnection);
            if (options != null)
            {
                select.OrderBy(OrderDirectionStrict.Ascending, RootSchema.Name, "Id");
                select.Top(options.PageableRowCount);
                select.Offset = options.RowsOffset;
            }
            return Read(select, userConnection);
        }

        private EntityCollection Read(Select select, UserConnection userConnection)
        {
            var result = new EntityCollection(RootSchema);
            using (var dbExecutor = userConnection.EnsureDBConnection())
            using (var reader = select.ExecuteReader(dbExecutor))
            {
                while (reader.Read())
                {
                    var entity = RootSchema.CreateEntity(userConnection);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        entity.SetLoadedValue(reader.GetName(i), reader.GetValue(i));
                    }
                    entity.Loaded();
                    result.Add(entity);
                }
            }
            return result;
        }

        /// <summary>Builds the Select: the root table under its schema name, a LEFT JOIN per lookup on a column path.</summary>
        private class Builder
        {
            private readonly EntitySchemaQuery _esq;
            private readonly Dictionary<string, EntitySchema> _joins = new Dictionary<string, EntitySchema>();
            private readonly EntitySchema _lcz;

            public Builder(EntitySchemaQuery esq, UserConnection userConnection)
            {
                _esq = esq;
                Select = new Select(userConnection).From(esq.RootSchema.Name);
                if (esq._cultureId != Guid.Empty && esq.UseLocalization)
                {
                    _lcz = esq.RootSchema.Manager.FindInstanceByName("Sys" + esq.RootSchema.Name + "Lcz");
                    if (_lcz != null)
                    {
                        Select.LeftOuterJoin(_lcz.Name).As("Lcz").On("Lcz", "RecordId").IsEqual(esq.RootSchema.Name, "Id")
                            .And("Lcz", "SysCultureId").IsEqual(Column.Parameter(esq._cultureId));
                    }
                }
                foreach (var column in esq._columns)
                {
                    var expression = Resolve(column.Path, out _);
                    expression.Alias = column.Name;
                    Select.Column(expression);
                }
                if (esq.RowCount > -1) Select.Top(esq.RowCount);
                AddCondition(esq.Filters, Select.Condition);
            }

            public Select Select { get; }

            public void AddCondition(IEntitySchemaQueryFilterItem item, QueryCondition block)
            {
                if (item is EntitySchemaQueryFilterCollection collection)
                {
                    var inner = new QueryCondition { Items = new List<QueryCondition>(), IsNot = collection.IsNot };
                    foreach (var child in collection)
                    {
                        AddCondition(child, inner);
                        inner.Items.Last().LogicalOperation = collection.LogicalOperation;
                    }
                    block.Items.Add(inner);
                    return;
                }
                var filter = (EntitySchemaQueryFilter)item;
                var left = Resolve(filter.ColumnPath, out var column);
                var values = filter.Values.SelectMany(v => v is IEnumerable list && !(v is string) && !(v is byte[]) ? list.Cast<object>() : new[] { v })
                    .Select(v => v is string s && column.ValueType == typeof(Guid) ? Guid.Parse(s) : v)
                    .Select(Column.Parameter).ToList();
                var condition = new QueryCondition { LeftExpression = left };
                switch (filter.ComparisonType)
                {
                    case FilterComparisonType.Equal:
                    case FilterComparisonType.NotEqual:
                        condition.Comparison = values.Count == 1 ? "=" : "IN";
                        condition.IsNot = filter.ComparisonType == FilterComparisonType.NotEqual;
                        break;
                    case FilterComparisonType.IsNull:
                    case FilterComparisonType.IsNotNull:
                        condition.Comparison = "IS NULL";
                        condition.IsNot = filter.ComparisonType == FilterComparisonType.IsNotNull;
                        break;
                    case FilterComparisonType.Less: condition.Comparison = "<"; break;
                    case FilterComparisonType.LessOrEqual: condition.Comparison = "<="; break;
                    case FilterComparisonType.Greater: condition.Comparison = ">"; break;
                    case FilterComparisonType.GreaterOrEqual: condition.Comparison = ">="; break;
                    case FilterComparisonType.Contain:
                    case FilterComparisonType.NotContain:
                    case FilterComparisonType.StartWith:
                    case FilterComparisonType.NotStartWith:
                    case FilterComparisonType.EndWith:
                    case FilterComparisonType.NotEndWith:
                        var type = filter.ComparisonType.ToString();
                        var pattern = (type.EndsWith("Contain") || type.EndsWith("EndWith") ? "%" : "") + values[0].Value +
                            (type.EndsWith("Contain") || type.EndsWith("StartWith") ? "%" : "");
                        condition.Comparison = "ILIKE";
                        condition.IsNot = type.StartsWith("Not");
                        values = new List<QueryColumnExpression> { Column.Parameter(pattern) };
                        break;
                    // Between, though in the enum, throws here; Creatio's ESQ accepts Between with
                    // a lower and an upper value.
                    default:
                        throw new NotSupportedException($"Filter comparison {filter.ComparisonType}");
                }
                condition.RightExpressions.AddRange(values);
                block.Items.Add(condition);
            }

            private QueryColumnExpression Resolve(string path, out EntitySchemaColumn column)
            {
                var parts = path.Split('.');
                var schema = _esq.RootSchema;
                var alias = schema.Name;
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    var lookup = schema.Columns.GetByName(parts[i]);
                    var joinAlias = string.Join(".", parts.Take(i + 1));
                    if (!_joins.TryGetValue(joinAlias, out var referenced))
                    {
                        referenced = lookup.ReferenceSchema;
                        _joins[joinAlias] = referenced;
                        Select.LeftOuterJoin(referenced.Name).As(joinAlias).On(joinAlias, "Id").IsEqual(alias, lookup.ColumnValueName);
                    }
                    schema = referenced;
                    alias = joinAlias;
                }
                column = schema.Columns.FindByValueName(parts.Last())
                    ?? throw new InvalidOperationException($"Column \"{path}\" not found in \"{_esq.RootSchema.Name}\"");
                var expression = QueryColumnExpression.Source(alias, column.ColumnValueName);
                if (_lcz != null && parts.Length == 1 && column.ValueType == typeof(string) && _lcz.Columns.FindByName(column.Name) != null)
                {
                    return Func.Function("COALESCE", QueryColumnExpression.Source("Lcz", column.ColumnValueName), expression);
                }
                return expression;
            }
        }
    }
}
