/*
 * Records one discount applied to a purchased product: its amount and type, and the promotion or
 * promo code behind it, both optional; protected setters leave it unchanged after construction
 * except by subclasses.
 */
using System;
namespace Talneren.Loyalty.Processing.Domain
{
    public class DiscountInPurchaseProduct
    {
        public double Discount { get; protected set; }
        public Services.DiscountType Type { get; protected set; }
        public Guid? PromotionId { get; protected set; }
        public Guid? PromoCodeId { get; protected set; }

        /// <summary>
        /// Stores the arguments as given, with no checks, so either id, or both, may be null.
        /// </summary>
        public DiscountInPurchaseProduct(double discount, Services.DiscountType type, Guid? promotionId, Guid? promoCodeId)
        {
            Discount = discount;
            Type = type;
            PromotionId = promotionId;
            PromoCodeId = promoCodeId;
        }
    }
}
