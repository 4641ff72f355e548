/*
 * A promo code given by its record id and code text.
 */
using System;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class PromoCodeDto
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
    }
}
