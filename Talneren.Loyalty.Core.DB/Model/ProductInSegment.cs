/*
 * Links a product to a segment by their two Ids only, with no navigation objects; nothing here
 * checks that either Id exists or that the pair is unique.
 */
using System;

#pragma warning disable 8618

namespace Talneren.Loyalty.Core.DB.Model
{
    /// <summary>
    /// Реляционная таблица, показывающая, какие продукты принадлежат каким сегментам
    /// </summary>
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
