using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BonusType
{
    /// <summary>
    /// Publishes BonusTypeCreated with the Id, the Code and the refund flag when a bonus type is
    /// inserted.
    /// </summary>
    public class OnInsertedBonusTypeHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnInsertedBonusTypeHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnInsertedBonusTypeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BonusTypeCreatedEvent в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        public void OnInserted(Entity entity)
        {
            BonusTypeCreatedEvent domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BonusTypeCreated", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BonusTypeCreatedEvent
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        /// <returns></returns>
        private BonusTypeCreatedEvent CreateEvent(Entity entity)
        {
            // All three column value names are resolved before any value is read. A schema missing
            // any of them fails before the event is built, so nothing reaches the log.
            string bonusTypeIdEntityColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string bonusTypeCodeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            // The schema column CanRefund is published as AllowRefunds. Renaming either side
            // breaks this mapping.
            string bonusCanRefundColumnName = entity.Schema.Columns.FindByName("CanRefund").ColumnValueName;


            // RecordId and BonusTypeId carry the same Guid.
            var @event = new BonusTypeCreatedEvent
            {
                RecordId = entity.GetTypedColumnValue<Guid>(bonusTypeIdEntityColumnName),
                BonusTypeId = entity.GetTypedColumnValue<Guid>(bonusTypeIdEntityColumnName),
                Code = entity.GetTypedColumnValue<string>(bonusTypeCodeColumnName),
                AllowRefunds = entity.GetTypedColumnValue<bool>(bonusCanRefundColumnName)
            };
            return @event;
        }
    }
}
