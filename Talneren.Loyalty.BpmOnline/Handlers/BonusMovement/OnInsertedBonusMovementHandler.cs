/*
 * Reacts to a newly inserted bonus movement in three steps. It writes a charge or expense
 * integration event, chosen by the movement operation. It then has the balance service update the
 * contact's balance for the movement's bonus type, and finally runs achievement progress for that
 * contact. The event is passed to the event log before either service is called, so a failure in
 * the balance or achievement step happens after the event has already been handed over.
 */
using System;
using Talneren.Common.Events;
using Talneren.Loyalty.Achievements;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Terrasoft.Core.Entities;
using static Talneren.Loyalty.BpmOnline.Constants;

namespace Talneren.Loyalty.BpmOnline.Handlers.BonusMovement
{
    public class OnInsertedBonusMovementHandler: IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;
        /// <summary>
        /// Receives the contact and bonus type of each inserted movement, both for charges and for
        /// expenses.
        /// </summary>
        private readonly IContactBonusBalanceUpdateService _contactBonusBalanceUpdateService;
        /// <summary>
        /// Run with the contact Id after every insert, once the balance update has returned.
        /// </summary>
        private readonly AchievementProgressChecker _achievementProgress;

        /// <summary>
        /// Создает экземпляр OnInsertedBonusMovementHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnInsertedBonusMovementHandler(
            IEventLog eventBus,
            IContactBonusBalanceUpdateService contactBonusBalanceUpdateService,
            AchievementProgressChecker achievementProgress

            )
        {
            _eventBus = eventBus;
            _contactBonusBalanceUpdateService = contactBonusBalanceUpdateService;
            _achievementProgress = achievementProgress;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BonusCharged или BonusExpensed в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BonusMovement</param>
        public void OnInserted(Entity entity)
        {
            // The value is read under the ColumnValueName given by the schema, not under the
            // schema name itself.
            string movementOperationColumnName =
                entity.Schema.Columns.FindByName("MovementOperation").ColumnValueName;
            Guid bonusMovementOperationId = entity.GetTypedColumnValue<Guid>(movementOperationColumnName);
            // As in the deletion handler, Accrual selects the charge event and any other
            // operation, including an unset empty Guid, selects the expense event.
            if (bonusMovementOperationId == BonusMovementOperation.Accrual)
            {
                BonusChargedEvent domainEvent = CreateAccrualEvent(entity);
                _eventBus.SaveEvent("BonusCharged", domainEvent);
            }
            else
            {
                BonusExpensedEvent domainEvent = CreateExpenseEvent(entity);
                _eventBus.SaveEvent("BonusExpensed", domainEvent);
            }

            // Both follow-up steps run whichever branch was taken, so expenses affect the balance
            // and achievements just as charges do.
            UpdateContactBonusBalance(entity);

            // Runs last, after the balance update; an exception from the balance service means
            // this step is not reached for the record.
            UpdateAchievementsProgressForContact(entity);
        }

        /// <summary>
        /// Метод создает экземпляр BonusChargedEvent
        /// </summary>
        /// <param name="entity">Сущность типа BonusMovement</param>
        /// <returns></returns>
        private BonusChargedEvent CreateAccrualEvent(Entity entity)
        {
            // Column value names are resolved again on every call; UpdateContactBonusBalance and
            // UpdateAchievementsProgressForContact resolve Contact and Type separately.
            string bonusMovementIdEntityColumnName =
                entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string bonusMovementAmountColumnName =
                entity.Schema.Columns.FindByName("Amount").ColumnValueName;
            string bonusMovementStartDateColumnName =
                entity.Schema.Columns.FindByName("StartDate").ColumnValueName;
            string bonusMovementFinishDateColumnName =
                entity.Schema.Columns.FindByName("FinishDate").ColumnValueName;
            string bonusMovementContactColumnName =
                entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            string bonusMovementTypeColumnName =
                entity.Schema.Columns.FindByName("Type").ColumnValueName;

            // Id and RecordId both hold the record's Id. ToUniversalTime treats an
            // Unspecified-kind DateTime as local time, so a StartDate of 12:00 read on a server at
            // UTC+3 is sent as 09:00 UTC. FinishDate is converted the same way, giving a validity
            // window that only charge events carry.
            var @event = new BonusChargedEvent
            {
                Id = entity.GetTypedColumnValue<Guid>(bonusMovementIdEntityColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(bonusMovementIdEntityColumnName),
                Amount = entity.GetTypedColumnValue<double>(bonusMovementAmountColumnName),
                TypeId = entity.GetTypedColumnValue<Guid>(bonusMovementTypeColumnName),
                StartDate = entity.GetTypedColumnValue<DateTime>(bonusMovementStartDateColumnName).ToUniversalTime(),
                FinishDate = entity.GetTypedColumnValue<DateTime>(bonusMovementFinishDateColumnName).ToUniversalTime(),
                ContactId = entity.GetTypedColumnValue<Guid>(bonusMovementContactColumnName),
            };
            return @event;
        }
        
        /// <summary>
        /// Метод создает экземпляр BonusExpensedEvent
        /// </summary>
        /// <param name="entity">Сущность типа BonusMovement</param>
        /// <returns></returns>
        private BonusExpensedEvent CreateExpenseEvent(Entity entity)
        {
            string bonusMovementIdEntityColumnName =
                entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string bonusMovementAmountColumnName =
                entity.Schema.Columns.FindByName("Amount").ColumnValueName;
            string bonusMovementDateColumnName =
                entity.Schema.Columns.FindByName("ExpenseDate").ColumnValueName;
            string bonusMovementContactColumnName =
                entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            string bonusMovementTypeColumnName =
                entity.Schema.Columns.FindByName("Type").ColumnValueName;

            // Unlike the charge event, this event has one Date, taken from ExpenseDate, and no
            // validity window; the same local-to-UTC conversion applies.
            var @event = new BonusExpensedEvent
            {
                Id = entity.GetTypedColumnValue<Guid>(bonusMovementIdEntityColumnName),
                TypeId = entity.GetTypedColumnValue<Guid>(bonusMovementTypeColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(bonusMovementIdEntityColumnName),
                Amount = entity.GetTypedColumnValue<double>(bonusMovementAmountColumnName),
                Date = entity.GetTypedColumnValue<DateTime>(bonusMovementDateColumnName).ToUniversalTime(),
                ContactId = entity.GetTypedColumnValue<Guid>(bonusMovementContactColumnName),
            };
            return @event;
        }

        /// <summary>
        /// Only the contact and bonus type reach the balance service, never Amount, so the new
        /// balance is worked out by that service rather than adjusted here by this movement's
        /// value.
        /// </summary>
        private void UpdateContactBonusBalance(Entity entity)
        {
            string bonusMovementContactColumnName = entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            string bonusMovementTypeColumnName = entity.Schema.Columns.FindByName("Type").ColumnValueName;

            Guid contactId = entity.GetTypedColumnValue<Guid>(bonusMovementContactColumnName);
            Guid bonusTypeId = entity.GetTypedColumnValue<Guid>(bonusMovementTypeColumnName);
            _contactBonusBalanceUpdateService.CalculateAndUpdateBonusBalance(contactId, bonusTypeId);
        }

        /// <summary>
        /// Progress is keyed by contact alone, so every movement for the contact, whatever its
        /// bonus type or operation, triggers a run.
        /// </summary>
        private void UpdateAchievementsProgressForContact(Entity entity)
        {
            var bonusMovementContactColumnName = entity.Schema.Columns.FindByName("Contact").ColumnValueName;
            var contactId = entity.GetTypedColumnValue<Guid>(bonusMovementContactColumnName);
            _achievementProgress.Run(contactId);
        }
    }
}
