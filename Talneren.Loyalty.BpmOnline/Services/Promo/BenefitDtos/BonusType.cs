/*
 * A bonus type reference, holding its Guid and display text.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class BonusType
    {
        public Guid Value { get; set; }
        public string DisplayValue { get; set; }
    }
}
