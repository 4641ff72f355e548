/*
 * Declares refreshing promo segments from separate lists of contact, shop and product segment ids,
 * and refreshing one contact's membership in the given contact segments.
 */
using System;
using System.Collections.Generic;
using Terrasoft.Core.DB;

namespace Talneren.Loyalty.BpmOnline.Services.UpdateSegmentService
{
    public interface IUpdatePromoSegmentService
    {
        void UpdatePromoSegments(IList<Guid> contactSegmentIds, IList<Guid> shopSegmentIds, IList<Guid> productSegmentIds);
        void UpdateContactInPromoSegments(Guid contactId, Guid[] contactSegmentIds);
    }
}
