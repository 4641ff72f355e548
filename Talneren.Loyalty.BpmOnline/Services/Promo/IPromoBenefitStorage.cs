/*
 * Declares looking up benefits for a list of promo ids in two shapes: arrays of the
 * integration-event PurchaseBenefitDto, or arrays of BenefitDtos.BenefitDto.
 */
using Talneren.Loyalty.IntegrationEvents.Promo;
using System;
using System.Collections.Generic;

namespace Talneren.Loyalty.BpmOnline.Services.Promo
{
    public interface IPromoBenefitStorage
    {
        PurchaseBenefitDto[] GetBenefits(IList<Guid> promoIds);
        BenefitDtos.BenefitDto[] GetBenefitsLikeDB(IList<Guid> promoIds);
    }
}
