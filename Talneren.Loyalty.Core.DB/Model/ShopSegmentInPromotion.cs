/*
 * Wraps a shop segment together with its Id. segment must be non-null, because its Id is read.
 */
using System;

namespace Talneren.Loyalty.Core.DB.Model
{
    public class ShopSegmentInPromotion
    {
        public ShopSegment ShopSegment { get; protected set; }
        public Guid ShopSegmentId { get; protected set; }

        public ShopSegmentInPromotion(ShopSegment segment)
        {
            ShopSegment = segment;
            ShopSegmentId = segment.Id;
        }

        protected ShopSegmentInPromotion()
        {
        } 
    }
}
