/*
 * Removes the stored purchase named by the RecordId of a purchase-deleted event. An id with no
 * stored purchase does nothing, so a repeated delete event is harmless.
 */
using System.Linq;
using Talneren.Loyalty.IntegrationEvents.Purchase;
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
                i.Id == @event.RecordId
                );

            if (purchase != null)
            {
                // Saves only when a purchase was found and removed.
                _storage.Purchase.Remove(purchase);
                _storage.SaveChanges();
            }
        }
    }
}
