/*
 * Keeps local bonus types in step with created, updated and deleted integration events, keyed by
 * RecordId or by BonusTypeId when RecordId is default. Creation ignores ids that are already
 * stored, update works as an upsert, and deletion ignores ids that are already gone.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.BonusType
{
    public class BonusTypeEventHandler : IIntegrationEventHandler<BonusTypeCreatedEvent>,
                                         IIntegrationEventHandler<BonusTypeUpdatedEvent>,
                                         IIntegrationEventHandler<BonusTypeDeletedEvent>
    {
        private readonly IStorage _storage;

        public BonusTypeEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusTypeCreatedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.BonusTypeId;

            // Проверка идемпотентности, чтобы не создавать Entity с ID, который уже сохранен в очереди транспортного уровня
            if (_storage.BonusType.Any(c => c.Id == id))
            {
                // Сущность уже создана в целевой системе
                return;
            }

            var entity = new Domain.BonusType(id, @event.Code);
            _storage.BonusType.Add(entity);
            _storage.SaveChanges();
        }

        public void Handle(BonusTypeUpdatedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.BonusTypeId;

            // When the type is missing, it is created with the event's code. An update that
            // arrives before its create therefore still leaves the type present, and the later
            // create is skipped by its id check.
            var entity = _storage.BonusType.Find(id);
            if (entity != null)
            {
                entity.UpdateCode(@event.Code);
                _storage.SaveChanges();
            }
            else
            {
                entity = new Domain.BonusType(id, @event.Code);
                _storage.BonusType.Add(entity);
                _storage.SaveChanges();
            }
        }

        public void Handle(BonusTypeDeletedEvent @event)
        {
            // Deletion uses RecordId alone, without the BonusTypeId fallback used by create and
            // update.
            var entity = _storage.BonusType
                                 .FirstOrDefault(i => i.Id == @event.RecordId);
            if (entity == null)
            {
                // Сущность уже обработана в целевой системе
                return;
            }

            _storage.BonusType.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
