/*
 * Declares raising a bonus charge from a request, which returns a Guid, and checking whether a
 * promo has a bonus charge.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface IIncreaseBonusChargeService
    {
        Guid IncreaseBonusCharge(IncreaseBonusChargeRequest request);
        bool HasBonusCharge(Guid promoId);
    }
}
