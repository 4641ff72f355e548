/*
 * Declares lookups for whether a product belongs to a segment, and for listing a segment's
 * products.
 */
namespace Talneren.Loyalty.Processing.Domain
{
    public interface IProductInSegmentStorage
    {
        bool ProductExistInSegment(Product product, ProductSegment segment);
        Product[] GetSegmentProducts(ProductSegment segment, int offset);
    }
}
