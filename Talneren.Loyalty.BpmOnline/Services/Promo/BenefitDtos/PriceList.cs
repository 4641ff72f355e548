/*
 * A price list reference, held only by its Guid.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class PriceList
    {
        public Guid Value { get; set; }
    }
}
