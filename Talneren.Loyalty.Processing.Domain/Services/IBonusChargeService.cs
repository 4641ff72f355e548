/*
 * Lists the bonus charges that a promo group yields for a purchase; k defaults to 1.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IBonusChargeService
    {
        IList<BonusCharge> GetChargesForPurchase(Purchase purchase, PromoGroup promoGroup, double k = 1);
    }
}
