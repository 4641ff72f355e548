/*
 * Records cash desks from integration events, keyed by Code. Created and updated events both
 * insert only a cash desk whose code is not yet stored, so either may arrive first and repeats are
 * harmless.
 */
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Cashdesk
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
            if (_storage.Cashdesk.Any(c => c.Code == @event.Code))
            {
                return;
            }
            
            var item = new Domain.Cashdesk(@event.CashdeskId, @event.Code);
            _storage.Cashdesk.Add(item);
            _storage.SaveChanges();
        }

        public void Handle(CashdeskUpdatedEvent @event)
        {
            var item = _storage.Cashdesk.FirstOrDefault(c => c.Code == @event.Code);

            // When the code is already stored, the event changes nothing and SaveChanges is not
            // called.
            if (item == null)
            {
                item = new Domain.Cashdesk(@event.CashdeskId, @event.Code);
                _storage.Cashdesk.Add(item);
                _storage.SaveChanges();
            }
        }
    }
}
