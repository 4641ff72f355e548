using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BonusType
{
    /// <summary>
    /// Publishes BonusTypeDeleted with only the record key, when a bonus type is deleted.
    /// </summary>
    public class OnDeletedBonusTypeHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;
    
        /// <summary>
        /// Создает экземпляр OnDeletedBonusTypeHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnDeletedBonusTypeHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BonusTypeDeletedEvent в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        public void OnDeleted(Entity entity)
        {
            BonusTypeDeletedEvent domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BonusTypeDeleted", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BonusTypeDeletedEvent
        /// </summary>
        /// <param name="entity">Сущность типа BonusType</param>
        /// <returns></returns>
        private BonusTypeDeletedEvent CreateEvent(Entity entity)
        {
            // PrimaryColumnValue is used here, while the insert and update handlers read the "Id"
            // column by name. The two agree only while Id is the schema's primary column.
            var @event = new BonusTypeDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            return @event;
        }
    }
}
