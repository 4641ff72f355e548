/*
 * Stores bonus charges from integration events, but only for contacts and bonus types already held
 * locally. A charge that names an unknown contact or an unknown type is dropped without error.
 * Deleted events remove a charge found by its key through Find.
 */
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.ChargeBonus
{
    public class BonusChargedEventHandler: IIntegrationEventHandler<BonusChargedEvent>, IIntegrationEventHandler<BonusChargeDeletedEvent>
    {
        private readonly IStorage _storage;
        
        public BonusChargedEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(BonusChargedEvent @event)
        {
            // we will create charge only for our contacts

            if (_storage.BonusCharge.Any(c => c.Id == @event.Id))
            {
                // The event Id becomes the charge's own Id, so a redelivered event with the same
                // Id is skipped.
                return;
            }

            var customer = _storage.Contact.FirstOrDefault(c => c.Id == @event.ContactId);
            
            if (customer != null)
            {
                var type = _storage.BonusType.FirstOrDefault(t => t.Id == @event.TypeId);
                
                if (type != null)
                {
                    // The amount arrives as a double and is converted with Money.FromDouble, while
                    // the start and finish dates pass through unchanged.
                    var bonusCharge = new Domain.BonusCharge(@event.Id, customer, Money.FromDouble(@event.Amount), @event.StartDate, @event.FinishDate, type);

                    _storage.BonusCharge.Add(bonusCharge);
                    _storage.SaveChanges();
                }
            }
        }

        public void Handle(BonusChargeDeletedEvent @event)
        {
            var bonusCharge = _storage.BonusCharge.Find(@event.RecordId);

            if (bonusCharge != null)
            {
                _storage.BonusCharge.Remove(bonusCharge);
                _storage.SaveChanges();
            }
        }
    }
}
