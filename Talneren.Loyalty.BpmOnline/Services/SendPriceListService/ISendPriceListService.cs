/*
 * Declares sending a whole price list by id, and sending the removal of one product's price from a
 * price list.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.SendPriceListService
{
    public interface ISendPriceListService
    {
        void SendPriceList(Guid priceListId);
        void SendRemovedProductPrice(Guid priceListId, Guid productId);
    }
}
