namespace Talneren.Loyalty.Processing.Application
{
    public class ProductInSegment
    {
        public long ProductId { get; set; }
        public int SegmentId { get; set; }

        public ProductInSegment(long productId, int segmentId)
        {
            ProductId = productId;
            SegmentId = segmentId;
        }

        protected ProductInSegment()
        {
        }
    }
}
