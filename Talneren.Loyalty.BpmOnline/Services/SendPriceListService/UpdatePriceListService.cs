using System;
using System.Collections.Generic;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    public class UpdatePriceListService : IUpdatePriceListService
    {
        private readonly IActivePromoStorage _activePromoStorage;
        private readonly IPromoBenefitStorage _promoBenefitService;

        public UpdatePriceListService(IActivePromoStorage activePromoStorage, IPromoBenefitStorage promoBenefitStorage)
        {
            _activePromoStorage = activePromoStorage;
            _promoBenefitService = promoBenefitStorage;
        }

        public bool IsPriceListUsedInPromotion(Guid priceListId)
        {
            var promoIds = _activePromoStorage.GetActivePromoIds();
            PurchaseBenefitDto[] purchaseBenefits = _promoBenefitService.GetBenefits(promoIds);
            IList<Guid> priceListIds = BenefitPriceListService.GetPriceListIds(purchaseBenefits);
            return priceListIds.Contains(priceListId);
        }
    }
}
