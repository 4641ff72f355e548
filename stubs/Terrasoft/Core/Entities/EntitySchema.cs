// Stand-in for Creatio's Terrasoft.Core.Entities schemas: an entity schema is its PostgreSQL table's columns.
// Creatio's convention holds: a uuid column "XId" is the lookup column "X" (display value "XName"),
// referring to the table its foreign key names, else to the table "X".
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Terrasoft.Common;
using Terrasoft.Core.DB;

namespace Terrasoft.Core.Entities
{
    public enum EntitySchemaKind
    {
        None = 0,
        Detail = 1,
        Junction = 2
    }

    public class EntitySchemaManager
    {
        private readonly AppConnection _appConnection;
        private readonly ConcurrentDictionary<string, EntitySchema> _schemas = new ConcurrentDictionary<string, EntitySchema>();

        public EntitySchemaManager(AppConnection appConnection)
        {
            _appConnection = appConnection;
        }

        /// <summary>The table's schema, null when there is no such table; both are kept, as the tables don't change while a host runs.</summary>
        public EntitySchema FindInstanceByName(string name) => _schemas.GetOrAdd(name, Load);

        public EntitySchema GetInstanceByName(string name) =>
            FindInstanceByName(name) ?? throw new InvalidOperationException($"Entity schema \"{name}\" not found");

        private EntitySchema Load(string name)
        {
            const string columnsSql = "SELECT c.column_name, c.data_type, " +
                "(SELECT ccu.table_name FROM information_schema.key_column_usage kcu " +
                " JOIN information_schema.table_constraints tc ON tc.constraint_name = kcu.constraint_name AND tc.table_schema = kcu.table_schema AND tc.constraint_type = 'FOREIGN KEY' " +
                " JOIN information_schema.constraint_column_usage ccu ON ccu.constraint_name = tc.constraint_name AND ccu.table_schema = tc.table_schema " +
                " WHERE kcu.table_schema = c.table_schema AND kcu.table_name = c.table_name AND kcu.column_name = c.column_name LIMIT 1) " +
                "FROM information_schema.columns c WHERE c.table_schema = current_schema() AND c.table_name = @p0 ORDER BY c.ordinal_position";
            var schema = new EntitySchema(this, name);
            using (var connection = _appConnection.OpenConnection())
            using (var command = new Npgsql.NpgsqlCommand(columnsSql, connection))
            {
                command.Parameters.AddWithValue("p0", name);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var valueName = reader.GetString(0);
                        var valueType = GetValueType(reader.GetString(1));
                        var isLookup = valueType == typeof(Guid) && valueName.Length > 2 && valueName.EndsWith("Id");
                        var columnName = isLookup ? valueName.Substring(0, valueName.Length - 2) : valueName;
                        schema.Columns.Add(new EntitySchemaColumn(this, columnName, valueName, valueType,
                            isLookup ? (reader.IsDBNull(2) ? columnName : reader.GetString(2)) : null));
                    }
                }
            }
            return schema.Columns.Any() ? schema : null;
        }

        private static Type GetValueType(string dataType)
        {
            switch (dataType)
            {
                case "uuid": return typeof(Guid);
                case "integer": case "smallint": return typeof(int);
                case "bigint": return typeof(long);
                case "numeric": return typeof(decimal);
                case "double precision": case "real": return typeof(double);
                case "boolean": return typeof(bool);
                case "bytea": return typeof(byte[]);
                case "time without time zone": case "interval": return typeof(TimeSpan);
                default: return dataType.StartsWith("timestamp") || dataType == "date" ? typeof(DateTime) : typeof(string);
            }
        }
    }

    public class EntitySchema
    {
        internal EntitySchema(EntitySchemaManager manager, string name)
        {
            Manager = manager;
            Name = name;
        }

        internal EntitySchemaManager Manager { get; }

        public string Name { get; }

        public EntitySchemaKind Kind { get; set; }

        public EntitySchemaColumnCollection Columns { get; } = new EntitySchemaColumnCollection();

        public Entity CreateEntity(UserConnection userConnection) => new Entity(userConnection, this);
    }

    public class SchemaProperty
    {
        public string Name { get; protected set; }

        public virtual EntitySchema ReferenceSchema => null;
    }

    public class EntitySchemaColumn : SchemaProperty
    {
        private readonly EntitySchemaManager _manager;

        internal EntitySchemaColumn(EntitySchemaManager manager, string name, string columnValueName, Type valueType, string referenceSchemaName)
        {
            _manager = manager;
            Name = name;
            ColumnValueName = columnValueName;
            ValueType = valueType;
            ReferenceSchemaName = referenceSchemaName;
        }

        public string ColumnValueName { get; }

        public string DisplayColumnValueName => Name + "Name";

        public Type ValueType { get; }

        public string ReferenceSchemaName { get; }

        public bool IsLookupType => ReferenceSchemaName != null;

        /// <summary>
        /// Caption is the column name in this stub; in Creatio it is the caption set for the column
        /// in its schema, which is localized and can differ from the name.
        /// </summary>
        public LocalizableString Caption => new LocalizableString(Name);

        public override EntitySchema ReferenceSchema => IsLookupType ? _manager.FindInstanceByName(ReferenceSchemaName) : null;
    }

    public class EntitySchemaColumnCollection : IEnumerable<EntitySchemaColumn>
    {
        private readonly List<EntitySchemaColumn> _columns = new List<EntitySchemaColumn>();

        internal void Add(EntitySchemaColumn column) => _columns.Add(column);

        public EntitySchemaColumn FindByName(string name) => _columns.FirstOrDefault(c => c.Name == name);

        public EntitySchemaColumn GetByName(string name) =>
            FindByName(name) ?? throw new InvalidOperationException($"Column \"{name}\" not found");

        internal EntitySchemaColumn FindByValueName(string name) =>
            _columns.FirstOrDefault(c => c.ColumnValueName == name) ?? FindByName(name);

        public IEnumerator<EntitySchemaColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
