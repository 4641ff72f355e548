/*
 * Refreshes what active promotions depend on. UpdateSegments reads the active promo ids and
 * gathers their contact and shop segment ids from the two link tables and their product segment
 * ids from their benefits. It sends those segments, then sends every price list the same benefits
 * refer to. UpdateContactInSegments sends only the active promos' contact segments, for one
 * contact.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.BpmOnline.Services.SendPriceListService;

namespace Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService
{
    public class UpdateSegmentService : IUpdateSegmentService
    {
        private readonly IActivePromoStorage _activePromoStorage;
        private readonly IPromoBenefitStorage _promoBenefitStorage;
        private readonly IUpdatePromoSegmentService _updatePromoSegmentService;
        private readonly IPromoSegmentStorage _promoSegmentStorage;
        private readonly ISendPriceListService _sendPriceListService;
        private readonly ILog _logger;

        public UpdateSegmentService(
            IActivePromoStorage activePromoStorage, IPromoBenefitStorage promoBenefitStorage,
            IUpdatePromoSegmentService updatePromoSegmentService, IPromoSegmentStorage promoSegmentStorage,
            ISendPriceListService sendPriceListService)
        {
            _activePromoStorage = activePromoStorage;
            _promoBenefitStorage = promoBenefitStorage;
            _updatePromoSegmentService = updatePromoSegmentService;
            _promoSegmentStorage = promoSegmentStorage;
            _sendPriceListService = sendPriceListService;
            _logger = LogManager.GetLogger("Loyalty");
        }

        /// <summary>
        /// Steps run in sequence inside one try, so a failure while sending segments also skips the
        /// price lists. The exception is logged, not rethrown, and the finish message is not
        /// written.
        /// </summary>
        public void UpdateSegments()
        {
            try
            {
                _logger.Info("Update segments started");
                var promoIds = _activePromoStorage.GetActivePromoIds();
                var contactSegmentIds = _promoSegmentStorage.GetSegmentIdsInPromos("SmrContactSegmentInPromo", promoIds);
                var shopSegmentIds = _promoSegmentStorage.GetSegmentIdsInPromos("SmrShopSegmentInPromo", promoIds);
                // Benefits are loaded once and used for both the product segment ids and the price
                // list ids.
                var benefits = _promoBenefitStorage.GetBenefits(promoIds);
                var productSegmentIds = BenefitSegmentService.GetSegments(benefits);
                _updatePromoSegmentService.UpdatePromoSegments(contactSegmentIds, shopSegmentIds, productSegmentIds);
                var priceListIds = BenefitPriceListService.GetPriceListIds(benefits);
                UpdatePriceLists(priceListIds);
                _logger.Info("Update segments finished");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void UpdatePriceLists(IList<Guid> priceListIds)
        {
            foreach (var priceListId in priceListIds)
            {
                _sendPriceListService.SendPriceList(priceListId);
            }
        }

        /// <summary>
        /// This method has no try/catch: exceptions from the storages or from sending reach the
        /// caller.
        /// </summary>
        public void UpdateContactInSegments(Guid contactId)
        {
            var promoIds = _activePromoStorage.GetActivePromoIds();
            var contactSegmentIds = _promoSegmentStorage.GetSegmentIdsInPromos("SmrContactSegmentInPromo", promoIds);
            _updatePromoSegmentService.UpdateContactInPromoSegments(contactId, contactSegmentIds);
        }
    }
}
