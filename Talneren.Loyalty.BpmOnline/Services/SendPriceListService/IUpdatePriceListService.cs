/*
 * Checks whether a price list is used by an active promotion.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    public interface IUpdatePriceListService
    {
        bool IsPriceListUsedInPromotion(Guid priceListId);
    }
}
