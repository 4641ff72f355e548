/*
 * Type and segment for a percent charge.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class PercentCharge
    {
        public string Type { get; set; }
        public Segment Segment { get; set; }
    }
}
