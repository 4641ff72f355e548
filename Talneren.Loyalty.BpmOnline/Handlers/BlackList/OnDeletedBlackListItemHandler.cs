using System;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BlackList;
using Terrasoft.Core.Entities;

namespace Talneren.Loyalty.BpmOnline.Handlers.BlackList
{
    /// <summary>
    /// Publishes BlackListItemDeleted to the event log when a blacklist record is deleted. Only
    /// identifiers are sent. The Communication value is not included, unlike the insert and update
    /// events.
    /// </summary>
    public class OnDeletedBlackListItemHandler : IOnDeletedHandler
    {
        private readonly IEventLog _eventBus;

        /// <summary>
        /// Создает экземпляр OnDeletedBlackListItemHandler
        /// </summary>
        /// <param name="eventBus">Сервис для записи события в таблицу Log_Event</param>
        public OnDeletedBlackListItemHandler(IEventLog eventBus)
        {
            _eventBus = eventBus;
        }

        /// <summary>
        /// Метод записывает интеграционное событие BlackListItemDeleted в таблицу Log_Event
        /// </summary>
        /// <param name="entity">Сущность типа BlackListItem</param>
        public void OnDeleted(Entity entity)
        {
            var domainEvent = CreateEvent(entity);
            _eventBus.SaveEvent("BlackListItemDeleted", domainEvent);
        }

        /// <summary>
        /// Метод создает экземпляр BlackListItemDeleted
        /// </summary>
        /// <param name="entity">Сущность типа BlackListItem</param>
        /// <returns></returns>
        private BlackListItemDeletedEvent CreateEvent(Entity entity)
        {
            // GetTypedColumnValue is keyed by the column value name from the schema, not by the
            // display name. It is resolved once and reused for both fields.
            string blackListItemIdEntityColumnName =
                entity.Schema.Columns.FindByName("Id").ColumnValueName;


            // Id and RecordId both carry the record's own Guid, so consumers can match on either.
            var @event = new BlackListItemDeletedEvent()
            {
                Id = entity.GetTypedColumnValue<Guid>(blackListItemIdEntityColumnName),
                RecordId = entity.GetTypedColumnValue<Guid>(blackListItemIdEntityColumnName)
            };
            return @event;
        }
    }
}
