/*
 * Keeps a local copy of bonus types in step with integration events: created and updated events
 * match rows by Code, deleted events match by Id, and each handler writes through the shared
 * IStorage and calls SaveChanges itself. An update for an unknown code inserts the type, so the
 * created event does not have to arrive first.
 */
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Common;
using Talneren.Common.Events;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.BonusType
{
    public class BonusTypeEventHandler : IIntegrationEventHandler<BonusTypeCreatedEvent>,
        IIntegrationEventHandler<BonusTypeUpdatedEvent>, IIntegrationEventHandler<BonusTypeDeletedEvent>
    {
        private readonly IStorage _storage;
        
        public BonusTypeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusTypeCreatedEvent @event)
        {
            // A repeated created event for a code already stored is ignored, so redelivery adds no
            // duplicate.
            if (_storage.BonusType.Any(c => c.Code == @event.Code))
            {
                return;
            }

            var item = new Domain.BonusType(@event.BonusTypeId, @event.Code, @event.AllowRefunds);
            _storage.BonusType.Add(item);
            _storage.SaveChanges();
        }

        public void Handle(BonusTypeUpdatedEvent @event)
        {
            var item = _storage.BonusType.FirstOrDefault(t => t.Code == @event.Code);

            if (item != null)
            {
                // Only the refund flag changes; the stored Id and Code keep their values.
                item.AllowRefunds = @event.AllowRefunds;
                
                _storage.SaveChanges();
            }
            else
            {
                item = new Domain.BonusType(@event.BonusTypeId, @event.Code, @event.AllowRefunds);
                _storage.BonusType.Add(item);
                _storage.SaveChanges();
            }
        }

        public void Handle(BonusTypeDeletedEvent @event)
        {
            var item = _storage.BonusType.FirstOrDefault(t => t.Id == @event.RecordId);
            
            if (item != null)
            {
                _storage.BonusType.Remove(item);
                _storage.SaveChanges();
            }
        }
    }
}
