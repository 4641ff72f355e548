using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BonusType
{
    /// <summary>
    /// Publishes BonusTypeUpdated with the same payload as the created event: Id, Code and the
    /// refund flag.
    /// </summary>
    public class OnUpdatedBonusTypeHandler : IOnUpdatedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnUpdatedBonusTypeHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnUpdatedBonusTypeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BonusTypeUpdatedEvent в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        public void OnUpdated(Entity entity)
        {
            BonusTypeUpdatedEvent domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BonusTypeUpdated", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BonusTypeUpdatedEvent
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        /// <returns></returns>
        private BonusTypeUpdatedEvent CreateEvent(Entity entity)
        {
            // All three column value names are resolved before any value is read. A schema missing
            // any of them fails before the event is built, so nothing reaches the log.
            string bonusTypeIdEntityColumnName = entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string bonusTypeCodeColumnName = entity.Schema.Columns.FindByName("Code").ColumnValueName;
            // The schema column CanRefund is published as AllowRefunds. Renaming either side
            // breaks this mapping.
            string bonusCanRefundColumnName = entity.Schema.Columns.FindByName("CanRefund").ColumnValueName;


            // RecordId and BonusTypeId carry the same Guid.
            var @event = new BonusTypeUpdatedEvent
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
