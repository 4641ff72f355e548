/*
 * Saves integration events as error records, lists them per record Id or all, and deletes them;
 * Save takes the event itself, the rest use EventDto.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.IntegrationEvents;

namespace Talneren.Loyalty.BpmOnline.IntegrationEvents
{
    public interface IEventErrorLog
    {
        void Save(EntityIntegrationEvent @event);

        void Delete(EventDto @event);

        IList<EventDto> GetErrorEvents(Guid recordId);

        IList<EventDto> GetAllErrorEvents();
    }
}
