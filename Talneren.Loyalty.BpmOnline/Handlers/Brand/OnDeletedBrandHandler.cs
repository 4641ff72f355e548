using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.Brand
{
    /// <summary>
    /// Publishes BrandDeleted with only the record key, when a brand is deleted.
    /// </summary>
    public class OnDeletedBrandHandler: IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnDeletedBrandHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnDeletedBrandHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BrandDeletedEvent в таблицу Log_Event 
        /// </summary>
        /// <param name="entity">Сущность типа Brand</param>
        public void OnDeleted(Entity entity)
        {
            BrandDeletedEvent domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BrandDeleted", domainEvent);
        }
        
        /// <summary>
        /// Метод создает экземпляр BrandDeletedEvent
        /// </summary>
        /// <param name="entity">Сущность типа Brand</param>
        /// <returns></returns>
        private BrandDeletedEvent CreateEvent(Entity entity)
        {
            // PrimaryColumnValue is used here, while the insert and update handlers read the "Id"
            // column by name. The two agree only while Id is the schema's primary column.
            var @event = new BrandDeletedEvent
            {
                RecordId = entity.PrimaryColumnValue
            };
            return @event;
        }
    }
}
