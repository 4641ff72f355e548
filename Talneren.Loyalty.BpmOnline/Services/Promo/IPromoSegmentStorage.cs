/*
 * Declares finding the segment ids in the given promos, within the schema named by schemaName.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface IPromoSegmentStorage
    {
        Guid[] GetSegmentIdsInPromos(string schemaName, IList<Guid> promoIds);
    }
}
