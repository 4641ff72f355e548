/*
 * Holds an integer amount and its target: the whole purchase through the one-argument constructor,
 * or a product segment through the two-argument one.
 */
using System;

namespace Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit
{

    public class ForEveryMoney : IValueObject
    {
        public int Amount { get; protected set; }
        public TargetType Type { get; protected set; }
        public ProductSegment ProductSegment { get; set; }
        public Guid? ProductSegmentId { get; set; }

        public ForEveryMoney(int amount)
        {
            Amount = amount;
            Type = TargetType.ForPurchase;
        }

        public ForEveryMoney(int amount, ProductSegment productSegment)
        {
            Amount = amount;
            ProductSegment = productSegment;
            // The segment must not be null, since its Id is read here; the id is stored beside the
            // reference.
            ProductSegmentId = ProductSegment.Id;
            Type = TargetType.ForSegment;
        }

        protected ForEveryMoney()
        {
        }

        /// <summary>
        /// A zero amount that targets the whole purchase.
        /// </summary>
        public static ForEveryMoney Empty()
        {
            return new ForEveryMoney(0);
        }
    }
}
