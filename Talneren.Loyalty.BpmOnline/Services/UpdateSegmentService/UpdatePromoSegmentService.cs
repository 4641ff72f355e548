/*
 * Turns segment ids into SegmentFilter objects through ISegmentFilterStorage and hands them to
 * ISendSegmentService. Promo-wide updates resolve contact, shop and product segments against the
 * Contact, SmrShop and Product schemas and send each filter. A single-contact update resolves only
 * contact segments and sends them together with the contact id.
 */
using System;
using System.Collections.Generic;
using Talneren.Loyalty.BpmOnline.Services.SegmentFilterStorage;
using Talneren.Loyalty.BpmOnline.Services.SendSegmentService;

namespace Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService
{
    public class UpdatePromoSegmentService : IUpdatePromoSegmentService
    {
        private readonly ISegmentFilterStorage _segmentFilterStorage;
        private readonly ISendSegmentService _sendSegmentService;

        public UpdatePromoSegmentService(ISendSegmentService sendSegmentService, ISegmentFilterStorage segmentFilterStorage)
        {
            _sendSegmentService = sendSegmentService;
            _segmentFilterStorage = segmentFilterStorage;
        }

        /// <summary>
        /// Returns without any storage call when all three lists are empty, and skips the storage
        /// call for any single empty list. Filters are sent one at a time in the order contact,
        /// shop, product.
        /// </summary>
        public void UpdatePromoSegments(IList<Guid> contactSegmentIds, IList<Guid> shopSegmentIds, IList<Guid> productSegmentIds)
        {
            var count = contactSegmentIds.Count + shopSegmentIds.Count + productSegmentIds.Count;
            if (count <= 0)
            {
                return;
            }

            var segmentFilters = new List<SegmentFilter>(count);
            if (contactSegmentIds.Count > 0)
            {
                segmentFilters.AddRange(_segmentFilterStorage.LoadSegmentFilters("Contact", contactSegmentIds));
            }

            if (shopSegmentIds.Count > 0)
            {
                segmentFilters.AddRange(_segmentFilterStorage.LoadSegmentFilters("SmrShop", shopSegmentIds));
            }

            if (productSegmentIds.Count > 0)
            {
                segmentFilters.AddRange(_segmentFilterStorage.LoadSegmentFilters("Product", productSegmentIds));
            }

            foreach (var segmentFilter in segmentFilters)
            {
                _sendSegmentService.SendSegment(segmentFilter);
            }
        }

        /// <summary>
        /// Unlike UpdatePromoSegments, this method has no empty-list check, so an empty array still
        /// reaches the storage.
        /// </summary>
        public void UpdateContactInPromoSegments(Guid contactId, Guid[] contactSegmentIds)
        {
            var segments = _segmentFilterStorage.LoadSegmentFilters("Contact", contactSegmentIds);
            _sendSegmentService.SendUpdatedSegments(segments, contactId);
        }
    }
}
