/*
 * Checks whether a product belongs to a segment, and pages through a segment's products by offset.
 */
using System.Collections.Generic;

namespace Talneren.Loyalty.Processing.Domain.Interfaces
{
    public interface IProductInSegmentStorage
    {
        bool ProductExistInSegment(Product product, ProductSegment segment);
        IList<Product> GetSegmentProducts(ProductSegment segment, int offset);
    }
}
