/*
 * A fixed price for one product segment, taken either from a constant amount or from a price list.
 * Each public constructor sets Type to match and stores both the reference and its Id.
 */
using System;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.DB.Benefits.FixedPriceBenefit
{
    public class FixedPrice
    {
        public FixedPriceType Type { get; protected set; }

        public double Amount { get; protected set; }

        public ProductSegment Segment { get; set; }
        
        public Guid? SegmentId { get; protected set; }
        
        public PriceList PriceList { get; set; }

        public Guid? PriceListId { get; protected set; }
        
        protected FixedPrice()
        {
        }

        public FixedPrice(double amount, ProductSegment segment)
        {
            Type = FixedPriceType.Const;
            Amount = amount;
            Segment = segment;
            SegmentId = Segment.Id;
        }
        
        /// <summary>
        /// Amount stays 0. priceList and segment must both be non-null, because their Ids are read.
        /// </summary>
        public FixedPrice(PriceList priceList, ProductSegment segment)
        {
            Type = FixedPriceType.FromPriceList;
            PriceList = priceList;
            PriceListId = PriceList.Id;
            Segment = segment;
            SegmentId = Segment.Id;
        }
        
        /// <summary>
        /// Type keeps its enum default, Const, and Segment and PriceList stay null.
        /// </summary>
        public static FixedPrice Empty()
        {
            return new FixedPrice
            {
                Amount = 0
            };
        }
    }

    public enum FixedPriceType
    {
        Const,
        FromPriceList
    }
}
