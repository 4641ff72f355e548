/*
 * A discount on a product, linked to an optional promotion and promo code.
 */
using System;

namespace Talneren.Loyalty.IntegrationEvents.Purchase
{
    public class ProductDiscountDto
    {
        public double Discount { get; set; }
        public DiscountType Type { get; set; }

        /// <summary>
        /// Both are nullable, so a discount may come from neither a promotion nor a promo code.
        /// </summary>
        public Guid? PromotionId { get; set; }
        public Guid? PromoCodeId { get; set; }
    }
}
