/*
 * Publishes a deletion event for a bonus movement record, choosing between a charge event and an
 * expense event by the record's movement operation. The event carries only the record's primary
 * key and is handed to the event log under a name that matches the chosen event class.
 */
using System;
using static Talneren.Loyalty.BpmOnline.Constants;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BonusMovement
{
    public class OnDeletedBonusMovementHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnDeletedBonusMovementHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnDeletedBonusMovementHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BonusChargeDeleted или BonusExpenseDeleted в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BonusMovement</param>
        public void OnDeleted(Entity entity)
        {
            // The value is read under the column's ColumnValueName taken from the schema, not
            // under the literal schema name.
            string movementOperationColumnName =
                entity.Schema.Columns.FindByName("MovementOperation").ColumnValueName;
            Guid bonusMovementOperationId = entity.GetTypedColumnValue<Guid>(movementOperationColumnName);
            // Only the Accrual operation produces a charge event; every other value, including an
            // empty Guid when the column is unset, falls through to the expense branch.
            if (bonusMovementOperationId == BonusMovementOperation.Accrual)
            {
                // RecordId comes from PrimaryColumnValue rather than from a named Id column,
                // unlike the insert handler.
                BonusChargeDeletedEvent domainEvent = new BonusChargeDeletedEvent
                {
                    RecordId = entity.PrimaryColumnValue
                };
                _eventBus.SaveEvent("BonusChargeDeleted", domainEvent);
            }
            else
            {
                BonusExpenseDeletedEvent domainEvent = new BonusExpenseDeletedEvent
                {
                    RecordId = entity.PrimaryColumnValue
                };
                _eventBus.SaveEvent("BonusExpenseDeleted", domainEvent);
            }
        }
    }
}
