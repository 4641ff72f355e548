/*
 * A discount given as a percent or a constant, on the whole purchase or on one product segment. It
 * also carries a product quantity, a gift-amount distribution flag and a set-usage mode. The
 * constructor overload chosen sets TargetType, and Empty gives a zero-amount placeholder.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit
{
    public class Discount
    {
        /// <summary>
        /// Default for productQuantity in both constructors.
        /// </summary>
        private const int AllProducts = 0;

        private const int Receipt = -1;


        public TargetType TargetType { get; protected set; }
        public double Amount { get; protected set; }
        public AmountType AmountType { get; protected set; }
        public int ProductQuantity { get; protected set; }
        public ProductSegment Segment { get; set; }
        public Guid? SegmentId { get; protected set; }
        public bool DistributeGiftAmount { get; protected set; }
        public SetUsingType SetUsingType { get; protected set; }


        /// <summary>
        /// Purchase-wide form: Segment and SegmentId stay null.
        /// </summary>
        public Discount(double amount, AmountType amountType = AmountType.Percent,
            int productQuantity = AllProducts, bool distributeGiftAmount = false,
            SetUsingType setUsingType = SetUsingType.ForEverySet)
        {
            Amount = amount;
            AmountType = amountType;
            ProductQuantity = productQuantity;
            TargetType = TargetType.ForPurchase;
            DistributeGiftAmount = distributeGiftAmount;
            SetUsingType = setUsingType;
        }

        /// <summary>
        /// Segment form: amountType has no default here. segment must be non-null, because its Id
        /// is read.
        /// </summary>
        public Discount(double amount, AmountType amountType, ProductSegment segment,
            int productQuantity = AllProducts,
            bool distributeGiftAmount = false, SetUsingType setUsingType = SetUsingType.ForEverySet)
        {
            Amount = amount;
            AmountType = amountType;
            Segment = segment;
            SegmentId = Segment.Id;
            ProductQuantity = productQuantity;
            TargetType = TargetType.ForSegment;
            DistributeGiftAmount = distributeGiftAmount;
            SetUsingType = setUsingType;
        }

        /// <summary>
        /// Zero amount, with every other field at its type default. So SetUsingType is
        /// OnceForPurchase here, while the constructors default it to ForEverySet.
        /// </summary>
        public static Discount Empty()
        {
            return new Discount
            {
                Amount = 0
            };
        }

        protected Discount()
        {
        }
    }
}

namespace Talneren.Loyalty.Core.DB.Benefits
{
    public enum SetUsingType
    {
        OnceForPurchase,
        ForEverySet
    }
    
    /// <summary>
    /// ForPurchase is the first member, so fields that are never set report it.
    /// </summary>
    public enum TargetType
    {
        ForPurchase,
        ForSegment
    }
    
    public enum AmountType
    {
        Percent,
        Const
    }
}
