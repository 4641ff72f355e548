using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Cashdesk
{
    public class CashdeskEventHandler : IIntegrationEventHandler<CashdeskCreatedEvent>, IIntegrationEventHandler<CashdeskUpdatedEvent>
    {
        private readonly IStorage _storage;
        public CashdeskEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(CashdeskCreatedEvent @event)
        {
            Guid recordId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CashdeskId;
            var exist = _storage.Cashdesk.Any(c => c.Id == recordId);
            if (exist)
            {
                return;
            }
            var item = new DB.Model.Cashdesk(recordId, @event.Code);
            _storage.Cashdesk.Add(item);
            _storage.SaveChanges();
        }

        public void Handle(CashdeskUpdatedEvent @event)
        {
            Guid recordId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.CashdeskId;
            var item = _storage.Cashdesk.Find(recordId);
            if (item != null)
            {
                item.Code = @event.Code;
                _storage.SaveChanges();
                return;
            }
            item = new DB.Model.Cashdesk(recordId, @event.Code);
            _storage.Cashdesk.Add(item);
            _storage.SaveChanges();
        }
    }
}
