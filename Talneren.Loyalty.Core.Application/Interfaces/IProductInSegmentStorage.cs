/*
 * Declares product-segment lookups: membership of one product, and a segment's products read from
 * a given offset.
 */
using System.Collections.Generic;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.Interfaces;

public interface IProductInSegmentStorage
{
    public bool ProductExistInSegment(Product product, ProductSegment segment);
    public IList<Product> GetSegmentProducts(ProductSegment segment, int offset);
}
