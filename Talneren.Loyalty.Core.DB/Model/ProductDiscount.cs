using System;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Structs;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Information about product discounts
    /// </summary>
    public class ProductDiscount
    {
        /// <summary>
        /// The size of the current discount
        /// <para>Specified as an integer percentage</para>
        /// <para>Cannot be less than zero or greater than one hundred</para>
        /// </summary>
        public Money Discount { get; set; }

        /// <summary>
        /// Discount type
        /// </summary>
        public DiscountType Type { get; protected set; }

        /// <summary>
        /// Promotion Id giving a discount
        /// </summary>
        public Guid? PromotionId { get; protected set; }

        /// <summary>
        /// Promotional code ID of the promotion that gives the discount
        /// </summary>
        public Guid? PromoCodeId { get; protected set; }


        /// <summary>
        /// No constructor is declared, so this, Type and both ids are set only by subclasses or
        /// reflection.
        /// </summary>
        public PurchaseBenefit Benefit { get; protected set; }
    }
}
