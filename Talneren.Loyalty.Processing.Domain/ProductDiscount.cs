/*
 * A discount amount on a product, marked with its kind and with either promotion and promo code
 * ids or the purchase benefit behind it; discounts are ordered by amount.
 */
using System;

using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Domain;

public class ProductDiscount : IComparable<ProductDiscount>
{
    public Money Discount { get; set; }
    public DiscountType Type { get; protected set; }
    public Guid? PromotionId { get; protected set; }
    public Guid? PromoCodeId { get; protected set; }
    public PurchaseBenefit? Benefit { get; protected set; }

    public ProductDiscount(double discount, DiscountType type, Guid? promotionId = null, Guid? promoCodeId = null)
    {
        Discount = Money.FromDouble(discount);
        Type = type;
        PromotionId = promotionId;
        PromoCodeId = promoCodeId;
    }

    /// <summary>
    /// Discounts made from a benefit are always of type Promotion and carry no promotion or promo
    /// code id.
    /// </summary>
    public ProductDiscount(PurchaseBenefit benefit, double discount)
    {
        Benefit = benefit;
        Type = DiscountType.Promotion;
        Discount = Money.FromDouble(discount);
    }

    /// <summary>
    /// Compares by Discount only; a null argument throws NullReferenceException.
    /// </summary>
    public int CompareTo(ProductDiscount? otherProductDiscount)
    {
        return Discount.CompareTo(otherProductDiscount!.Discount);
    }
}
