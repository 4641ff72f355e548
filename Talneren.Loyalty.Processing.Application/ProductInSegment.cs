/*
 * Records that a product belongs to a segment as a pair of ids. The protected parameterless
 * constructor allows creation without arguments by derived or reflection-based code.
 */
using System;

namespace Talneren.Loyalty.Processing.Application
{
    public class ProductInSegment
    {
        public Guid ProductId { get; set; }
        public Guid SegmentId { get; set; }

        public ProductInSegment(Guid productId, Guid segmentId)
        {
            ProductId = productId;
            SegmentId = segmentId;
        }

        protected ProductInSegment()
        {
        }
    }
}
