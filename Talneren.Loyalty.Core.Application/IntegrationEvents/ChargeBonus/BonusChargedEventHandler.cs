using System;
using System.Linq;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Events;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.Core.DB.Structs;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.ChargeBonus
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
            Guid recordId = @event.RecordId != Guid.Empty
                                ? @event.RecordId
                                : @event.Id;
            var exist = _storage.BonusCharge.Any(c => c.Id == recordId);
            if (exist)
            {
                return;
            }
            var contact = _storage.Contact.Find(@event.ContactId);
            if (contact != null)
            {
                var type = _storage.BonusType.Find(@event.TypeId);
                if (type != null)
                {
                    var charge = new BonusCharge(recordId, contact, Money.FromDouble(@event.Amount), @event.StartDate, @event.FinishDate, type);

                    _storage.BonusCharge.Add(charge);
                    _storage.SaveChanges();
                }
            }
        }

        public void Handle(BonusChargeDeletedEvent @event)
        {   
            var item = _storage.BonusCharge.FirstOrDefault(i => i.Id == @event.RecordId);
            if (item != null)
            {
                _storage.BonusCharge.Remove(item);
                _storage.SaveChanges();
            }
        }
    }
}
