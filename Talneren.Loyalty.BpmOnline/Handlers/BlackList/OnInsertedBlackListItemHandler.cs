using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BlackList;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BlackList
{
    /// <summary>
    /// Publishes BlackListItemCreated with the record Id and the Communication text when a
    /// blacklist record is inserted.
    /// </summary>
    public class OnInsertedBlackListItemHandler : IOnInsertedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnInsertedBlackListItemHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnInsertedBlackListItemHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BlackListItemCreated в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BlackListItem</param>
        public void OnInserted(Entity entity)
        {
            var domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BlackListItemCreated", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BlackListItemCreated
        /// </summary>
        /// <param name="entity">Сущность типа BlackListItem</param>
        /// <returns></returns>
        private BlackListItemCreatedEvent CreateEvent(Entity entity)
        {
            // Both column value names are resolved before any value is read. If either column is
            // missing, the call fails before SaveEvent and nothing is written.
            string blackListItemIdEntityColumnName =
                entity.Schema.Columns.FindByName("Id").ColumnValueName;
            string blackListItemCommunicationColumnName = entity.Schema.Columns.FindByName("Communication").ColumnValueName;
            
            // Id and RecordId carry the same Guid. Value is the Communication column read as a
            // string.
            var @event = new BlackListItemCreatedEvent()
            {
                Id = entity.GetTypedColumnValue<Guid>(blackListItemIdEntityColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(blackListItemIdEntityColumnName),
                Value = entity.GetTypedColumnValue<string>(blackListItemCommunicationColumnName)
            };
            return @event;
        }
    }
}
