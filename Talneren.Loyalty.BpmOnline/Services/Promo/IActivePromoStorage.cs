/*
 * Declares getting the ids of active promos as a list of Guids.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface IActivePromoStorage
    {
        IList<Guid> GetActivePromoIds();
    }
}
