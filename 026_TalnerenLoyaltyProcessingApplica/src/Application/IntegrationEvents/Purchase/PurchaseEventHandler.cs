using System.Linq;
using Pushka.IntegrationEvents.Purchase;
using Talneren.Common.Events;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Purchase
{
    public class PurchaseEventHandler :
        IIntegrationEventHandler<PurchaseDeletedEvent>
    {
        private readonly IStorage _storage;

        public PurchaseEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PurchaseDeletedEvent @event)
        {
            var purchase = _storage.Purchase.FirstOrDefault(i =>
                i.Code == @event.PurchaseCode
                );

            if (purchase != null)
            {
                _storage.Purchase.Remove(purchase);
                _storage.SaveChanges();
            }
        }
    }
}
