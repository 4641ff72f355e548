/*
 * Describes a fixed-price benefit for a product segment, with the price either given as a constant
 * Amount or taken from a price list. CanApplyForPurchase asks the segment and price storages
 * whether the purchase holds any product the benefit can reach.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit
{
    public class FixedPrice: IValueObject
    {
        public FixedPriceType Type { get; protected set; }
        public double Amount { get; protected set; }
        public ProductSegment? Segment { get; set; }
        public Guid? SegmentId { get; protected set; }
        public PriceList? PriceList { get; set; }
        public Guid? PriceListId { get; protected set; }
        
        /// <summary>
        /// Const type: the price is the given amount, and SegmentId is copied from the segment
        /// passed in.
        /// </summary>
        public FixedPrice(double amount, ProductSegment? segment)
        {
            Type = FixedPriceType.Const;
            Amount = amount;
            Segment = segment;
            SegmentId = Segment.Id;
        }

        public FixedPrice(PriceList priceList, ProductSegment? segment)
        {
            Type = FixedPriceType.FromPriceList;
            PriceList = priceList;
            PriceListId = PriceList.Id;
            Segment = segment;
            SegmentId = Segment.Id;
        }
        
        /// <summary>
        /// Placeholder used by PurchaseBenefit for benefits of other types; Type, segment and price
        /// list stay at their defaults.
        /// </summary>
        public static FixedPrice Empty()
        {
            return new FixedPrice()
            {
                Amount = 0
            };
        }

        protected FixedPrice()
        {
        }

        public bool CanApplyForPurchase(Purchase purchase, IProductInSegmentStorage productInSegmentStorage,
            IProductPriceStorage productPriceStorage)
        {
            // True when at least one purchased product is in the segment.
            var condition =  purchase.Products.Any(p => Segment.ContainsProduct(p.Product, productInSegmentStorage));
            if (Type == FixedPriceType.FromPriceList)
            {
                // For price-list prices, some purchased product must also have a price in the
                // list; it may be a different product from the one that met the segment check.
                condition = condition && purchase.Products.Any(p => p.Product.ExistPrice(PriceList, productPriceStorage));
            }

            return condition;
        }
    }
}
