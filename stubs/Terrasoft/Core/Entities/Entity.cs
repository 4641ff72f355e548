// Stand-in for Creatio's Terrasoft.Core.Entities.Entity: a row of its schema's table. Saves and deletes write
// through the query builders and raise the entity events (OnInserted, OnUpdated, OnDeleted) to the
// AppConnection's entity event listeners, as Creatio raises them to its listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Terrasoft.Core.Configuration;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities.Events;

namespace Terrasoft.Core.Entities
{
    public enum EntityChangeType
    {
        None = 0,
        Inserted = 1,
        Updated = 2,
        Deleted = 3
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private Dictionary<string, object> _oldValues = new Dictionary<string, object>();

        internal Entity(UserConnection userConnection, EntitySchema schema)
        {
            UserConnection = userConnection;
            Schema = schema;
            StoringState = StoringObjectState.New;
            ChangeType = EntityChangeType.Inserted;
        }

        public UserConnection UserConnection { get; }

        public EntitySchema Schema { get; }

        public string SchemaName => Schema.Name;

        public Guid PrimaryColumnValue => GetTypedColumnValue<Guid>("Id");

        public bool UseAdminRights { get; set; } = true;

        public bool UseDefRights { get; set; } = true;

        public StoringObjectState StoringState { get; set; }

        public EntityChangeType ChangeType { get; private set; }

        /// <summary>
        /// Only Id, CreatedOn and ModifiedOn are filled in this stub; Creatio's SetDefColumnValues
        /// applies each column's default from the schema, such as CreatedBy.
        /// </summary>
        public void SetDefColumnValues()
        {
            if (!_values.ContainsKey("Id")) SetColumnValue("Id", Guid.NewGuid());
            foreach (var column in new[] { "CreatedOn", "ModifiedOn" }.Where(c => Schema.Columns.FindByName(c) != null))
            {
                SetColumnValue(column, DateTime.Now);
            }
        }

        public void SetColumnValue(string columnValueName, object value)
        {
            var column = Schema.Columns.FindByValueName(columnValueName)
                ?? throw new InvalidOperationException($"Column \"{columnValueName}\" not found in \"{SchemaName}\"");
            _values[column.ColumnValueName] = value;
            if (StoringState == StoringObjectState.NotChanged)
            {
                StoringState = StoringObjectState.Changed;
                ChangeType = EntityChangeType.Updated;
            }
        }

        public void SetColumnValue(EntitySchemaColumn column, object value) => SetColumnValue(column.ColumnValueName, value);

        public object GetColumnValue(string valueName)
        {
            if (_values.TryGetValue(valueName, out var value)) return value;
            var column = Schema.Columns.FindByValueName(valueName);
            return column != null && _values.TryGetValue(column.ColumnValueName, out value) ? value : null;
        }

        public T GetTypedColumnValue<T>(string valueName) => DBUtilities.ConvertValue<T>(GetColumnValue(valueName));

        public T GetTypedColumnValue<T>(EntitySchemaColumn column) => GetTypedColumnValue<T>(column.ColumnValueName);

        public bool IsColumnValueLoaded(string valueName) =>
            _values.ContainsKey(valueName) || _values.ContainsKey(Schema.Columns.FindByValueName(valueName)?.ColumnValueName ?? valueName);

        public bool IsColumnValueLoaded(EntitySchemaColumn column) => _values.ContainsKey(column.ColumnValueName);

        public string GetColumnDisplayValue(EntitySchemaColumn column) =>
            (column.IsLookupType ? GetColumnValue(column.DisplayColumnValueName) : GetColumnValue(column.ColumnValueName))?.ToString() ?? string.Empty;

        public byte[] GetBytesValue(string valueName) => GetColumnValue(valueName) as byte[];

        /// <summary>
        /// validateRequired and validateRights are ignored in this stub, which writes without
        /// checks; Creatio's Save checks required columns and the user's rights when they are true.
        /// </summary>
        public bool Save(bool validateRequired = true, bool validateRights = true)
        {
            var isNew = StoringState == StoringObjectState.New;
            if (!isNew && StoringState != StoringObjectState.Changed) return true;
            if (!isNew && Schema.Columns.FindByName("ModifiedOn") != null) SetColumnValue("ModifiedOn", DateTime.Now);
            if (isNew) CreateInsert().Execute(); else CreateUpdate().Execute();
            var args = new EntityAfterEventArgs { PrimaryColumnValue = PrimaryColumnValue, ModifiedColumnValues = GetCopiedModifiedColumnValues() };
            StoringState = StoringObjectState.NotChanged;
            ResetOldColumnValues();
            if (isNew) OnInserted(args); else OnUpdated(args);
            return true;
        }

        public bool FetchFromDB(object keyValue) => FetchFromDB("Id", keyValue, true);

        public bool FetchFromDB(string columnName, object value, bool useDisplayValues)
        {
            var esq = new EntitySchemaQuery(Schema) { IgnoreDisplayValues = !useDisplayValues };
            esq.AddAllSchemaColumns();
            esq.Filters.Add(esq.CreateFilterWithParameters(FilterComparisonType.Equal, columnName, value));
            var found = esq.GetEntityCollection(UserConnection).FirstOrDefault();
            if (found == null) return false;
            _values.Clear();
            foreach (var pair in found._values) _values[pair.Key] = pair.Value;
            Loaded();
            return true;
        }

        public bool Delete()
        {
            var count = new Delete(UserConnection).From(SchemaName).Where("Id").IsEqual(Column.Parameter(PrimaryColumnValue)).Execute();
            StoringState = StoringObjectState.Deleted;
            ChangeType = EntityChangeType.Deleted;
            OnDeleted(new EntityAfterEventArgs { PrimaryColumnValue = PrimaryColumnValue });
            return count > 0;
        }

        public Insert CreateInsert(bool skipValidation = false)
        {
            var insert = new Insert(UserConnection).Into(SchemaName);
            foreach (var column in Schema.Columns.Where(c => _values.ContainsKey(c.ColumnValueName)))
            {
                insert.Set(column.ColumnValueName, Column.Parameter(_values[column.ColumnValueName]));
            }
            return insert;
        }

        public Update CreateUpdate(bool skipValidation = false)
        {
            var update = new Update(UserConnection, SchemaName);
            foreach (var value in GetCopiedModifiedColumnValues())
            {
                update.Set(value.ColumnValueName, Column.Parameter(value.Value));
            }
            return update.Where("Id").IsEqual(Column.Parameter(PrimaryColumnValue));
        }

        public void ResetOldColumnValues()
        {
            _oldValues = new Dictionary<string, object>(_values);
        }

        // The stand-in keeps no record rights: there is no position to move.
        public void UpdateRecordRightsPosition(Guid recordId)
        {
        }

        internal void SetLoadedValue(string name, object value) => _values[name] = value is DBNull ? null : value;

        internal void Loaded()
        {
            StoringState = StoringObjectState.NotChanged;
            ChangeType = EntityChangeType.None;
            ResetOldColumnValues();
        }

        protected EntityColumnValueCollection GetCopiedModifiedColumnValues()
        {
            var result = new EntityColumnValueCollection();
            foreach (var column in Schema.Columns.Where(c => _values.ContainsKey(c.ColumnValueName)))
            {
                var value = _values[column.ColumnValueName];
                if (!_oldValues.TryGetValue(column.ColumnValueName, out var oldValue) || !Equals(oldValue, value))
                {
                    result.Add(new EntityColumnValue { ColumnValueName = column.ColumnValueName, Value = value, OldValue = oldValue });
                }
            }
            return result;
        }

        protected virtual void OnInserted(EntityAfterEventArgs e) => Raise(l => l.OnInserted(this, e));

        protected virtual void OnUpdated(EntityAfterEventArgs e) => Raise(l => l.OnUpdated(this, e));

        protected virtual void OnDeleted(EntityAfterEventArgs e) => Raise(l => l.OnDeleted(this, e));

        private void Raise(Action<BaseEntityEventListener> call)
        {
            foreach (var listener in UserConnection.AppConnection.EntityEventListeners.ToList())
            {
                call(listener);
            }
        }
    }

    public class EntityCollection : List<Entity>
    {
        public EntityCollection(EntitySchema schema)
        {
            Schema = schema;
        }

        public EntitySchema Schema { get; }
    }

    public class EntityColumnValue
    {
        public string ColumnValueName { get; set; }

        public object Value { get; set; }

        public object OldValue { get; set; }
    }

    public class EntityColumnValueCollection : List<EntityColumnValue>
    {
    }

    public class EntityBeforeEventArgs : EventArgs
    {
    }

    public class EntityAfterEventArgs : EventArgs
    {
        public Guid PrimaryColumnValue { get; set; }

        public EntityColumnValueCollection ModifiedColumnValues { get; set; }
    }
}

namespace Terrasoft.Core.Entities.Events
{
    /// <summary>Creatio's entity event listener: told after an entity is inserted, updated or deleted.</summary>
    public abstract class BaseEntityEventListener
    {
        /// <summary>
        /// Only the after-events exist in this stub; Creatio's listener also has OnSaving,
        /// OnInserting, OnUpdating and OnDeleting, called before the write, and OnSaved.
        /// </summary>
        public virtual void OnInserted(object sender, EntityAfterEventArgs e)
        {
        }

        public virtual void OnUpdated(object sender, EntityAfterEventArgs e)
        {
        }

        public virtual void OnDeleted(object sender, EntityAfterEventArgs e)
        {
        }
    }
}
