/*
 * Mirrors bonus charges from integration events into local storage. A charged event creates a
 * BonusCharge for a known contact and bonus type, and a deleted event removes it. Both handlers
 * return without changes when the work is already done, so repeated events are harmless.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.BonusCharge
{
    public class BonusChargedEventHandler : IIntegrationEventHandler<BonusChargedEvent>,
                                            IIntegrationEventHandler<BonusChargeDeletedEvent>
    {
        private readonly IStorage _storage;

        public BonusChargedEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusChargedEvent @event)
        {
            var id = @event.RecordId != default ? @event.RecordId : @event.Id;

            // Проверка идемпотентности, чтобы не создавать Entity с ID, который уже сохранен в очереди транспортного уровня
            if (_storage.BonusCharge.Any(c => c.Id == id))
            {
                // Сущность уже создана в целевой системе
                return;
            }

            // If either the contact or the bonus type is not found, the event is dropped with no
            // save and no error.
            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact != null)
            {
                var bonusType = _storage.BonusType.Find(@event.TypeId);
                if (bonusType != null)
                {
                    var entity = new Domain.BonusCharge(id, contact, @event.Amount, @event.StartDate, @event.FinishDate,
                                                        bonusType);
                    _storage.BonusCharge.Add(entity);
                    _storage.SaveChanges();
                }
            }
        }

        public void Handle(BonusChargeDeletedEvent @event)
        {
            // Deletion matches on RecordId alone, without the fallback to Id used on creation.
            var entity = _storage.BonusCharge.FirstOrDefault(i => i.Id == @event.RecordId);
            if (entity == null)
            {
                // Сущность уже обработана в целевой системе
                return;
            }

            _storage.BonusCharge.Remove(entity);
            _storage.SaveChanges();
        }
    }
}
