/*
 * Declares adding a text message tied to both a promo id and a contact id.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Feed
{
    public interface IPromoFeedService
    {
        void AddMessage(string text, Guid promoId, Guid contactId);
    }
}
