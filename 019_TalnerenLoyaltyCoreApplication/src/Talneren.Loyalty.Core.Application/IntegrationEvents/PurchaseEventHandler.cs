using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using System.Linq;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Purchase
{
    public class PurchaseEventHandler:IIntegrationEventHandler<PurchaseDeletedEvent>
    {
        private readonly IStorage _storage;

        public PurchaseEventHandler(IStorage storage) { 
            _storage = storage;
        }





        public void Handle(PurchaseDeletedEvent @event)
        {
            var rec = _storage.Purchase.FirstOrDefault(i => i.Id == @event.RecordId);
            if (rec != null)
            {
             
                _storage.Purchase.Remove(rec);
                _storage.SaveChanges();


            }

        }
    }
}
