/*
 * Moves configured custom field values between entities and plain dictionaries, and calls
 * pluggable handlers when purchases and refunds are created or updated. The fields to handle are
 * the names listed in SmrContactColumn. Ordinary columns carry their raw value. Lookup columns
 * carry the Code of the referenced record, and only when the referenced schema has a Code column.
 * GetCustomFields reads lookup codes with one extra query. FillCustomFields turns codes back into
 * record ids. Handlers are found by reflection when the service is constructed, and an error in
 * one handler is logged without stopping the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Logging;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.CustomFieldService
{
  /// <summary>
  /// Column name plus its caption, as returned by GetColumns.
  /// </summary>
  public class ColumnNameDto
  {
    public string Name { get; set; }
    public string DisplayValue { get; set; }
  }

  public class CustomFieldService : ICustomFieldService
  {
    private readonly UserConnection _userConnection;
    private readonly ILog _logger;
    private readonly IList<IPurchaseCustomFieldHandler> _purchaseCustomFieldHandlers; 
    private readonly IList<IRefundCustomFieldHandler> _refundCustomFieldHandlers; 
    
    public CustomFieldService(UserConnection userConnection)
    {
      _userConnection = userConnection;
      _logger = LogManager.GetLogger("Loyalty");
      _purchaseCustomFieldHandlers = new List<IPurchaseCustomFieldHandler>(2);
      _refundCustomFieldHandlers = new List<IRefundCustomFieldHandler>(2);
      // Handler discovery runs once per service instance, so each new instance scans the assembly
      // again.
      InitCustomFieldHandlers();
    }
    
    /// <summary>
    /// Lists the columns that can be used as custom fields: every non-lookup column, plus each
    /// lookup column whose referenced schema has a Code column.
    /// </summary>
    public IList<ColumnNameDto> GetColumns(string schemaName)
    {
      var result = new List<ColumnNameDto>();
      var schema = _userConnection.EntitySchemaManager.GetInstanceByName(schemaName);
      var columns = schema.Columns;
      foreach (var column in columns)
      {
        // The first test short-circuits, so HasCodeColumn and its ReferenceSchema are reached only
        // for lookup columns.
        if (!column.IsLookupType || (column.IsLookupType && HasCodeColumn(column)))
        {
          result.Add(new ColumnNameDto{ Name = column.Name, DisplayValue = column.Caption.Value});
        }
      }
      return result;
    }

    /// <summary>
    /// Returns a map from column name to value. Lookups map to the referenced record's Code rather
    /// than its id. Names missing from the entity's schema, and ordinary columns not loaded on the
    /// entity, are left out.
    /// </summary>
    public Dictionary<string, object> GetCustomFields(Entity entity)
    {
      var customFields = new Dictionary<string, object>();
      var columnNames = GetColumnNames();
      var codeColumns = new Dictionary<string, string>();
      // A single query is shared by all lookup columns, so every code is fetched in one round trip
      // after the loop.
      var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager, entity.SchemaName) {UseAdminRights = false};
      foreach (var columnName in columnNames)
      {
        try
        {
          if (!CheckColumnExist(columnName, entity)) continue;
          if (!IsLookup(columnName, entity))
          {
            if (entity.IsColumnValueLoaded(columnName))
            {
              customFields[columnName] = entity.GetColumnValue(columnName);
            }
          }
          else
          {
            if (!HasCodeColumn(entity.Schema.Columns.GetByName(columnName))) continue;
            // The "Column.Code" path makes the query join the referenced schema; the generated
            // column alias is saved to read the value later.
            var codeColumn = esq.AddColumn(columnName + ".Code"); 
            codeColumns[columnName] = codeColumn.Name;
          }
        }
        catch (Exception exception)
        {
          // A failure on one column is logged and the loop continues with the next name.
          _logger.Error(entity.SchemaName + " customField - " + columnName, exception);
        }
      }
      if (codeColumns.Count > 0)
      {
        // Loads the same record again by primary key, this time with the joined Code columns.
        var foundEntity = esq.GetEntity(_userConnection, entity.PrimaryColumnValue);
        foreach (var keyValuePair in codeColumns)
        {
          try
          {
            if (foundEntity.IsColumnValueLoaded(keyValuePair.Value))
            {
              customFields[keyValuePair.Key] = foundEntity.GetColumnValue(keyValuePair.Value);
            }
          }
          catch (Exception exception)
          {
            _logger.Error(entity.SchemaName + " customField - " + keyValuePair, exception);
          }
        }
      }
      return customFields;
    }
    /// <summary>
    /// Does the reverse of GetCustomFields. A null or empty dictionary does nothing, and keys that
    /// are not columns of the entity are ignored.
    /// </summary>
    public void FillCustomFields(Entity entity, Dictionary<string, object> customFields)
    {
      if (customFields == null || customFields.Count <= 0) return;
      foreach (var keyValuePair in customFields)
      {
        if (!CheckColumnExist(keyValuePair.Key, entity)) continue;
        var column = entity.Schema.Columns.GetByName(keyValuePair.Key);
        if (!IsLookup(keyValuePair.Key, entity))
        {
          try
          {
            // Converts the incoming value to the column's CLR type, for example the text "42" to
            // an integer for an integer column; null passes through and clears the column.
            var keyValue = keyValuePair.Value == null
              ? null
              : Convert.ChangeType(keyValuePair.Value, column.ValueType);
            entity.SetColumnValue(column, keyValue);
            continue;
          }
          catch (Exception exception)
          {
            _logger.Error(entity.Schema + " CustomFields fill error", exception);
            continue;
          }
        }
        if (!HasCodeColumn(column)) continue;
        try
        {
          if (keyValuePair.Value != null)
          {
            // A lookup value must be a Code string; any other type fails the cast, and the error
            // is logged below.
            var refColumnId = GetLookupValue(column.ReferenceSchema.Name, (string)keyValuePair.Value);
            // An unknown code leaves the column untouched, while a null value clears it.
            if (refColumnId != Guid.Empty)
            {
              entity.SetColumnValue(column, refColumnId);
            }
          }
          else
          {
            entity.SetColumnValue(column, null);
          }
        }
        catch (Exception exception)
        {
          _logger.Error(entity.Schema + " CustomFields fill error", exception);
        }
      }
    }

    /// <summary>
    /// Each handler receives the same purchase and dictionary, in discovery order; an exception
    /// from one handler is logged and the next one still runs.
    /// </summary>
    public void HandleOnPurchaseCreated(Entity purchase, Dictionary<string, object> customFields)
    {
      foreach (var purchaseCustomFieldHandler in _purchaseCustomFieldHandlers)
      {
        try
        {
          purchaseCustomFieldHandler.OnCreated(purchase, customFields);
        }
        catch (Exception exception)
        {
          _logger.Error(purchaseCustomFieldHandler.GetType().Name + " - Handle customFields on purchase created error ", exception);
        }
      }
    }

    public void HandleOnPurchaseUpdated(Entity purchase, Dictionary<string, object> customFields)
    {
      foreach (var purchaseCustomFieldHandler in _purchaseCustomFieldHandlers)
      {
        try
        {
          purchaseCustomFieldHandler.OnUpdated(purchase, customFields);
        }
        catch (Exception exception)
        {
          _logger.Error(purchaseCustomFieldHandler.GetType().Name + " - Handle customFields on purchase updated error ", exception);
        }
      }
    }

    public void HandleOnRefundCreated(Entity refund, Dictionary<string, object> customFields)
    {
      foreach (var refundCustomFieldHandler in _refundCustomFieldHandlers)
      {
        try
        {
          refundCustomFieldHandler.OnCreated(refund, customFields);
        }
        catch (Exception exception)
        {
          _logger.Error(refundCustomFieldHandler.GetType().Name + " - Handle customFields on refund updated error ", exception);
        }
      }
    }
    
    /// <summary>
    /// Reads every Name row from SmrContactColumn; these are the field names that GetCustomFields
    /// considers.
    /// </summary>
    private IList<string> GetColumnNames()
    {
      var columns = new List<string>();
      var query = new Select(_userConnection)
        .Column("Name")
        .From("SmrContactColumn");
      // The connection and reader are disposed on leaving these blocks, so the names are copied
      // into a list first.
      using (var dbExecutor = _userConnection.EnsureDBConnection())
      {
        using (var reader = query.ExecuteReader(dbExecutor))
        {
          while (reader.Read())
          {
            columns.Add(reader.GetString(0));
          }
        }
      }
      return columns;
    }
    
    private static bool CheckColumnExist(string column, Entity entity)
    {
      return entity.Schema.Columns.Any(c => c.Name == column);
    }
    
    private static bool IsLookup(string column, Entity entity)
    {
      return entity.Schema.Columns.GetByName(column).IsLookupType;
    }
    
    private static bool HasCodeColumn(SchemaProperty column)
    {
      // The name test is an exact, case-sensitive comparison with "Code".
      return column.ReferenceSchema.Columns.Select(c => c.Name).Any(c => c == "Code");
    }

    /// <summary>
    /// Top(1) means that when several records share a code, only one id is returned; callers treat
    /// Guid.Empty as not found.
    /// </summary>
    private Guid GetLookupValue(string schemaName, string code)
    {
      return new Select(_userConnection)
        .Top(1)
        .Column("Id")
        .From(schemaName)
        .Where("Code")
        .IsEqual(Column.Parameter(code))
        .ExecuteScalar<Guid>();
    }

    private void InitCustomFieldHandlers()
    {
      // Only the first loaded assembly whose full name contains "Terrasoft.Configuration" is
      // scanned; if none is loaded, no handlers are registered.
      var thisAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.FullName.Contains("Terrasoft.Configuration"));
      if (thisAssembly == null) return;
      var allAssemblyTypes = thisAssembly.GetTypes();
      // GetInterfaces includes inherited interfaces, so subclasses of a handler are picked up as
      // well.
      var purchaseCustomFieldHandlerTypes = allAssemblyTypes.Where(t => t.GetInterfaces().Contains(typeof(IPurchaseCustomFieldHandler)));
      foreach (var type in purchaseCustomFieldHandlerTypes)
      {
        try
        {
          // Creation needs a parameterless constructor; types that cannot be created are logged
          // and skipped.
          var instance = (IPurchaseCustomFieldHandler) Activator.CreateInstance(type);
          _purchaseCustomFieldHandlers.Add(instance);
        }
        catch (Exception e)
        {
          _logger.Error("Error adding implementation IPurchaseCustomFieldHandler", e);
        }
      }

      var refundCustomFieldHandlerTypes = allAssemblyTypes.Where(t => t.GetInterfaces().Contains(typeof(IRefundCustomFieldHandler)));
      foreach (var type in refundCustomFieldHandlerTypes)
      {
        try
        {
          var instance = (IRefundCustomFieldHandler) Activator.CreateInstance(type);
          _refundCustomFieldHandlers.Add(instance);
        }
        catch (Exception e)
        {
          _logger.Error("Error adding implementation IRefundCustomFieldHandler", e);
        }
      }
    }
  }
}
