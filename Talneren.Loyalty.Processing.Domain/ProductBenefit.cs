/*
 * Describes a benefit attached to a product segment, which is either a discount or a charge bonus
 * depending on which constructor runs. The unused kind is set to its Empty() value. The segment
 * and its id are always assigned together. PurchaseAmountCondition is a separate value object
 * holding an amount range, where zero at both ends means empty.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain
{
    public class ProductBenefit : IHasId
    {
        public Guid Id { get; protected set; }
        public Guid ProductSegmentId { get; protected set; }
        public ProductSegment ProductSegment { get; protected set; }
        public BenefitType Type { get; protected set; }
        public Discount Discount { get; protected set; }
        public ChargeBonusParameters ChargeBonus { get; protected set; }

        public ProductBenefit(ProductSegment productSegment, Discount discount)
        {
            // Every construction draws a new random id, so benefits built from identical arguments
            // remain distinct.
            this.Id = Guid.NewGuid();
            this.ProductSegment = productSegment;
            // Reading Id from a null segment throws here, so a segment is required.
            this.ProductSegmentId = productSegment.Id;
            this.Type = BenefitType.Discount;
            this.Discount = discount;
            this.ChargeBonus = ChargeBonusParameters.Empty();
        }

        public ProductBenefit(ProductSegment productSegment, ChargeBonusParameters chargeBonus)
        {
            this.Id = Guid.NewGuid();
            this.ProductSegment = productSegment;
            this.ProductSegmentId = productSegment.Id;
            this.Type = BenefitType.ChargeBonus;
            this.ChargeBonus = chargeBonus;
            this.Discount = Discount.Empty();
        }

        public void UpdateProductSegment(ProductSegment productSegment)
        {
            this.ProductSegment = productSegment;
            // Kept paired with the reference above, as the constructors do.
            this.ProductSegmentId = productSegment.Id;
        }

        protected ProductBenefit() { }
    }

    public class PurchaseAmountCondition : IValueObject
    {
        public double AmountFrom { get; protected set; }
        public double AmountTo { get; protected set; }

        public PurchaseAmountCondition(
            double amountFrom,
            double amountTo)
        {
            this.AmountFrom = amountFrom;
            this.AmountTo = amountTo;
        }

        public static PurchaseAmountCondition Empty()
        {
            return new PurchaseAmountCondition() { AmountFrom = 0, AmountTo = 0 };
        }

        public bool IsEmpty()
        {
            // Exact comparison, so new PurchaseAmountCondition(0, 0) also counts as empty, while
            // (0, 50) does not.
            return this.AmountFrom == 0 && this.AmountTo == 0;
        }

        protected PurchaseAmountCondition() { }
    }
}
