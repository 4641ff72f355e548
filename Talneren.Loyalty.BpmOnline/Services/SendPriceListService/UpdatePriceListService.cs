/*
 * Decides whether a price list belongs to an active promotion by loading the active promotion ids
 * and fetching their purchase benefits. It then collects the price list ids those benefits point
 * to and checks whether the given id is among them.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    public class UpdatePriceListService : IUpdatePriceListService
    {
        private readonly IActivePromoStorage _activePromoStorage;
        private readonly IPromoBenefitStorage _promoBenefitStorage;

        public UpdatePriceListService(IActivePromoStorage activePromoStorage, IPromoBenefitStorage promoBenefitStorage)
        {
            _activePromoStorage = activePromoStorage;
            _promoBenefitStorage = promoBenefitStorage;
        }

        public bool IsPriceListUsedInPromotion(Guid priceListId)
        {
            // The storages are queried again on every call, so each handled price row repeats all
            // of these lookups.
            var promoIds = _activePromoStorage.GetActivePromoIds();
            PurchaseBenefitDto[] purchaseBenefits = _promoBenefitStorage.GetBenefits(promoIds);
            IList<Guid> priceListIds = BenefitPriceListService.GetPriceListIds(purchaseBenefits);
            // Contains compares the Guid values.
            return priceListIds.Contains(priceListId);
        }
    }
}
