/*
 * Collects the distinct price list ids that purchase benefits reference through their fixed
 * prices, skipping Guid.Empty and keeping first-seen order.
 */
namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    using System;
    using System.Collections.Generic;
    using Talneren.Loyalty.IntegrationEvents.Promo;

    public class BenefitPriceListService
    {
        public static IList<Guid> GetPriceListIds(PurchaseBenefitDto[] benefits)
        {
            var priceListIds = new List<Guid>();
            foreach (var benefit in benefits)
            {
                if (benefit.FixedPrice.PriceListId != Guid.Empty)
                {
                    AddUnique(priceListIds, benefit.FixedPrice.PriceListId);
                }
            }
            return priceListIds;
        }

        private static void AddUnique(IList<Guid> list, Guid value)
        {
            // List.Contains scans linearly, so each benefit costs one pass over the ids already
            // collected.
            if (!list.Contains(value))
            {
                list.Add(value);
            }
        }
    }
}
