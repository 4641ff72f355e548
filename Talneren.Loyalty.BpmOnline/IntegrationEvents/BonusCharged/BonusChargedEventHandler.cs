/*
 * Handles a bonus-charged integration event by inserting an accrual row into SmrBonusMovement for
 * the event's contact and bonus type, then recalculating that contact's balance for the type. Any
 * exception from either step is logged with the event id and swallowed, so it is never rethrown
 * from Handle.
 */
using System;
using Common.Logging;
using Terrasoft.Core;
using Terrasoft.Core.DB;
using Talneren.Common.Events;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.EntityStorage;
using Talneren.Loyalty.BpmOnline.Services.HandlerUserConnection;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents.BonusCharged
{
    public class BonusChargedEventHandler : IIntegrationEventHandler<BonusChargedEvent>
    {
        private readonly IEntityStorage _entityStorage;

        private readonly ILog _logger;

        /// <summary>
        /// Taken once from the handler connection provider at construction and used for every query
        /// this instance runs.
        /// </summary>
        private readonly UserConnection _userConnection;

        private readonly IContactBonusBalanceUpdateService _contactBonusBalanceUpdateService;

        public BonusChargedEventHandler(IEntityStorage entityStorage, IHandlerUserConnection handlerUserConnection, IContactBonusBalanceUpdateService contactBonusBalanceUpdateService)
        {
            _userConnection = handlerUserConnection.UserConnection;
            _entityStorage = entityStorage;
            _contactBonusBalanceUpdateService = contactBonusBalanceUpdateService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// Catches every exception type; the log entry holds the event id, message and stack trace.
        /// </summary>
        public void Handle(BonusChargedEvent @event)
        {
            try
            {
                Charge(@event);
            }
            catch (Exception ex)
            {
                _logger.Error($"Bonus charging error {@event.Id}: {ex.Message} : {ex.StackTrace}");
            }
        }

        private void Charge(BonusChargedEvent @event)
        {
            // Written as a direct database Insert query rather than through an entity object.
            // Operation and source are fixed to accrual and referral program; the contact, type,
            // dates and amount come from the event.
            new Insert(_userConnection)
                .Into("SmrBonusMovement")
                .Set("ContactId", Column.Parameter(@event.ContactId))
                .Set("TypeId", Column.Parameter(@event.TypeId))
                .Set("MovementOperationId", Column.Parameter(Constants.BonusMovementOperation.Accrual))
                .Set("StartDate", Column.Parameter(@event.StartDate))
                .Set("FinishDate", Column.Parameter(@event.FinishDate))
                .Set("Name", Column.Parameter("Начисление по реферальной программе"))
                .Set("Amount", Column.Parameter(@event.Amount))
                .Set("SourceId", Column.Parameter(Constants.BonusSource.ReferralProgram)).Execute();
            // Runs only after the insert succeeds, so the recalculated balance includes the new
            // movement; if the insert throws, the balance is left unchanged.
            _contactBonusBalanceUpdateService.CalculateAndUpdateBonusBalance(@event.ContactId, @event.TypeId);
        }
    }
}
