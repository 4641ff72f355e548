/*
 * Creates accrual bonus movements for contacts in a campaign. For each contact it computes an
 * activation date and a finish date, takes a localized name from the naming service and saves a
 * new SmrBonusMovement row. A failure for one contact is logged and does not stop the rest.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Terrasoft.Core;

namespace Talneren.Loyalty.BpmOnline.Services.ChargeBonus
{
  public class ChargeBonusService : IChargeBonusService
  {
    private readonly UserConnection _userConnection;
    private readonly IChargeBonusNamingService _chargeBonusNamingService;
    private readonly ILog _logger; 
    
    public ChargeBonusService(UserConnection userConnection, IChargeBonusNamingService chargeBonusNamingService)
    {
      _userConnection = userConnection;
      _chargeBonusNamingService = chargeBonusNamingService;
      _logger = LogManager.GetLogger("Loyalty");
    }

    /// <summary>
    /// Contacts are charged one by one in list order; each one gets its own record and its own
    /// error handling.
    /// </summary>
    public void ChargeBonusForContacts(IList<Guid> contactIds, ChargeBonusParameters parameters, Guid campaignId)
    {
      foreach (var contactId in contactIds)
      {
        ChargeBonusForContact(contactId, parameters, campaignId);
      }
    }

    public void ChargeBonusForContact(Guid contactId, ChargeBonusParameters parameters, Guid campaignId)
    {
      var start = GetStartDate(parameters.DaysBeforeActivation);
      var end = GetFinishDate(start, parameters.Validity);
      var id = Guid.NewGuid();
      // The name is built without a connection, so it always uses the system default culture; it
      // is an empty string if naming failed.
      var name = _chargeBonusNamingService.GetName(Constants.BonusMovementOperation.Accrual, parameters.Amount);
      // Save errors are logged and swallowed, so the caller cannot tell whether the record was
      // written.
      try
      {
        var bonusMovement = _userConnection.EntitySchemaManager.GetInstanceByName("SmrBonusMovement").CreateEntity(_userConnection);
        bonusMovement.UseAdminRights = false;
        // Defaults are applied first so the explicit values set below override them.
        bonusMovement.SetDefColumnValues();
        bonusMovement.SetColumnValue("Id", id);
        bonusMovement.SetColumnValue("Name", name);
        bonusMovement.SetColumnValue("Amount", parameters.Amount);
        bonusMovement.SetColumnValue("TypeId", parameters.TypeId);
        bonusMovement.SetColumnValue("ContactId", contactId);
        bonusMovement.SetColumnValue("StartDate", start);
        bonusMovement.SetColumnValue("FinishDate", end);
        bonusMovement.SetColumnValue("MovementOperationId", Constants.BonusMovementOperation.Accrual);
        bonusMovement.SetColumnValue("SourceId", Constants.BonusSource.Campaign);
        bonusMovement.SetColumnValue("CampaignId", campaignId);
        bonusMovement.Save(false, true);
      }
      catch (Exception e)
      {
        _logger.Error(e);
      }
    }

    /// <summary>
    /// Any validity type other than Days is treated as months. For example, a start plus 10 Days
    /// gives ten days later, while a start on day 31 plus 1 month gives the last day of a 30-day
    /// month.
    /// </summary>
    private DateTime GetFinishDate(DateTime startDate, ChargeBonusValidity validity)
    {
      if (validity.Type == ValidityType.Days)
      {
        return startDate.AddDays(validity.Validity);
      }
      return startDate.AddMonths(validity.Validity);
    }
    
    private DateTime GetStartDate(int daysBeforeActivation)
    {
      // The start is UTC now shifted by the delay; zero starts now, and a negative value puts the
      // start in the past.
      return DateTime.UtcNow.AddDays(daysBeforeActivation);
    }
  }
}
