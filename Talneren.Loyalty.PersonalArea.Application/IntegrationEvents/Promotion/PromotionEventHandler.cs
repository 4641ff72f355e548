/*
 * Creates or updates a promotion from a launch event and attaches the promo code pools the event
 * lists. The promotion id is RecordId unless that is default, otherwise PromoId. The pool list is
 * built before choosing between create and update, and both paths end in one SaveChanges.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.PersonalArea.Domain;

namespace Talneren.Loyalty.PersonalArea.Application.IntegrationEvents.Promotion
{
    public class PromotionEventHandler : IIntegrationEventHandler<PromoLaunchedEvent>
    {
        private readonly IStorage _storage;

        public PromotionEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoLaunchedEvent @event)
        {
            var promotionId = @event.RecordId != default ? @event.RecordId : @event.PromoId;

            var promotion = _storage.Promotion.Find(promotionId);
            var promoCodePool = CreatePromoCodePools(@event.PromoCodePools);
            if (promotion is null)
            {
                promotion = new Domain.Promotion(promotionId, @event.Name, @event.Description, promoCodePool);
                _storage.Promotion.Add(promotion);
            }
            else
            {
                promotion.Update(@event.Name, @event.Description, promoCodePool);
            }

            _storage.SaveChanges();
        }

        /// <summary>
        /// Null or empty id arrays give an empty list. Otherwise the pools are loaded with ToList
        /// before Select, so each PromoCodePoolInPromotion is built in memory. Ids with no stored
        /// pool are dropped; for example, three ids of which two exist give two entries.
        /// </summary>
        private IList<Domain.PromoCodePoolInPromotion> CreatePromoCodePools(System.Guid[] promoCodePoolIds)
        {
            return promoCodePoolIds is null || promoCodePoolIds.Length == 0
                ? new List<PromoCodePoolInPromotion>()
                : _storage.PromoCodePool.Where(s => promoCodePoolIds.Contains(s.Id)).ToList().Select(s => new PromoCodePoolInPromotion(s)).ToList();
        }
    }
}
