/*
 * Builds the display name of a bonus movement: the operation's localized name followed by " — "
 * and the amount, such as "Accrual — 150" for an amount of 150. The operation name is read from
 * the database once for each operation and culture pair, then cached in memory for the life of the
 * instance. When no connection is passed, the system default culture is used. That default is
 * re-read from SysCulture only after more than a minute has passed since the last read. Any error
 * is logged and turns into an empty name rather than an exception.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Terrasoft.Core;
using Terrasoft.Core.Configuration;
using Terrasoft.Core.DB;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
  class ChargeBonusNamingService : IChargeBonusNamingService
  {
    private readonly UserConnection _userConnection;
    private readonly ILog _logger;
    /// <summary>
    /// Cache of localized operation names, keyed by the operation id text followed directly by the
    /// culture name; entries are never removed.
    /// </summary>
    private readonly IDictionary<string, string> _operationNames;
    private string _defaultCultureName = "en-US";
    /// <summary>
    /// Starts at MinValue so that the first GetDefaultCultureName call always loads from the
    /// database instead of trusting the "en-US" seed.
    /// </summary>
    private DateTime _defaultCultureLastCheckTime = DateTime.MinValue;

    public ChargeBonusNamingService(UserConnection userConnection)
    {
      _userConnection = userConnection;
      _logger = LogManager.GetLogger("Loyalty");
      _operationNames = new Dictionary<string, string>(2);
    }
    
    /// <summary>
    /// The optional connection only chooses the culture; the lookups themselves run on the
    /// connection given to the constructor.
    /// </summary>
    public string GetName(Guid operationId, double amount, UserConnection userConnection = null)
    {
      try
      {
        string defaultCultureName = GetDefaultCultureName();
        string cultureName = userConnection == null ? defaultCultureName : userConnection.CurrentUser.Culture.Name;
        string name;
        string cacheKey = operationId.ToString() + cultureName;
        if (_operationNames.ContainsKey(cacheKey))
        {
          name = _operationNames[cacheKey];
        }
        else
        {
          var cultureId = GetCultureId(cultureName);
          name = GetOperationName(operationId, cultureId);
          _operationNames.Add(cacheKey, name);
        }
        // The amount is formatted with the current thread culture, so the decimal separator can
        // differ from the culture of the name.
        return $"{name} — {amount}";
      }
      catch (Exception e)
      {
        _logger.Error("BonusMovement name generation error", e);
      }
      // Reached only after a caught exception, so callers get an empty string instead of an error.
      return string.Empty;
    }
    
    private string GetOperationName(Guid operationId, Guid cultureId)
    {
      // The query runs without admin rights, so the constructor's user must be able to read the
      // operation record.
      var esq = new EntitySchemaQuery(_userConnection.EntitySchemaManager.FindInstanceByName("SmrBonusMovementOperation")) { UseAdminRights = false };
      var nameColumn = esq.AddColumn("Name");
      // Setting the culture makes the Name column come back in that language rather than the
      // connection's own culture.
      esq.SetLocalizationCultureId(cultureId);
      var operation = esq.GetEntity(_userConnection, operationId);
      return operation.GetTypedColumnValue<string>(nameColumn.Name);
    }
    
    private string GetDefaultCultureName()
    {
      string defaultCultureName;
      // The value is refreshed only when more than one minute has passed: a call 30 seconds after
      // a load reuses the cached name, while a call 61 seconds after it reloads.
      if ((DateTime.Now - _defaultCultureLastCheckTime).TotalMinutes > 1)
      {
        defaultCultureName = _defaultCultureName = LoadDefaultCultureName();
        _defaultCultureLastCheckTime = DateTime.Now;
      }
      else
      {
        defaultCultureName = _defaultCultureName;
      }
      return defaultCultureName;
    }
    
    private string LoadDefaultCultureName()
    {
      var select = (Select) new Select(_userConnection)
        .From("SysCulture")
        .Column("Name")
        .Where("Default").IsEqual(Column.Const(true));
      // Adds no-lock hints, so the read does not wait on locks held by other transactions.
      HintsHelper.SpecifyNoLockHints(select, true);
      return select.ExecuteScalar<string>();
    }

    private Guid GetCultureId(string name)
    {
      var select = (Select)new Select(_userConnection)
        .From("SysCulture")
        .Column("Id")
        .Where("Name").IsEqual(Column.Parameter(name));
      HintsHelper.SpecifyNoLockHints(select, true);
      return select.ExecuteScalar<Guid>();
    }
  }
}
