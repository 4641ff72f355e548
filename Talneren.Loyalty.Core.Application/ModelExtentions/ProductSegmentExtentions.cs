/*
 * Renames a product segment, sets its all-products flag, and tests whether a product belongs to
 * it.
 */
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;

namespace Talneren.Loyalty.Core.Application.ModelExtentions
{
    public static class ProductSegmentExtentions
    {
        public static void Rename(this ProductSegment productSegment, string newName)
        {
            productSegment.Name = newName;
        }
        /// <summary>
        /// Writes only the All flag; no product ids are passed or stored.
        /// </summary>
        public static void UpdateProductIds(this ProductSegment productSegment, bool isAllProducts)
        {
            productSegment.All = isAllProducts;
        }
        public static bool ContainsProduct(this ProductSegment productSegment, Product product, IProductInSegmentStorage segmentStorage)
        {
            // All short-circuits to true without touching storage; otherwise the storage lookup
            // decides membership.
            return productSegment.All || segmentStorage.ProductExistInSegment(product, productSegment);
        }
    }
}
