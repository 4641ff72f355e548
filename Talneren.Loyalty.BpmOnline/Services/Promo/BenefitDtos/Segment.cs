/*
 * A segment reference, holding its Guid and display text.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class Segment
    {
        public Guid Value { get; set; }
        public string DisplayValue { get; set; }
    }
}
