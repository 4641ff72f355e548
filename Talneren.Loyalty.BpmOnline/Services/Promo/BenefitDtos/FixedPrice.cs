/*
 * A fixed price benefit, with the amount, the segment and the price list it uses.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.Promo.BenefitDtos
{
    public class FixedPrice
    {
        public string Type { get; set; }
        public double Amount { get; set; }
        public Segment Segment { get; set; }
        public PriceList PriceList { get; set; }
    }

    
}
