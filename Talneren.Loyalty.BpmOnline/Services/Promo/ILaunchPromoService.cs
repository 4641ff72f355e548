/*
 * Declares launching a promo for a given user and contact, with the outcome reported as a
 * PromoActionResult.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface ILaunchPromoService
    {
        PromoActionResult Launch(Guid promoId, Guid userId, Guid contactId);
    }
}
