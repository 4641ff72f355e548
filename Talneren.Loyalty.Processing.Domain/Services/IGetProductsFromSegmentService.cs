/*
 * Declares one operation that returns an array of products for a given segment and offset.
 */
using Talneren.Loyalty.Processing.Domain.Entities;
using Talneren.Loyalty.Processing.Domain.Enums;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public interface IGetProductsFromSegmentService
    {
        Product[] GetSegmentProducts(ProductSegment segment, int offset);
    }
}
