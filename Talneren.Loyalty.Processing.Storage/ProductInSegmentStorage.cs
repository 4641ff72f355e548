/*
 * Answers whether a product belongs to a segment and memoizes each answer in a list owned by the
 * instance. Later calls for the same pair skip the database. Entries match only when the ==
 * operator holds for the same Product and ProductSegment objects. The list is scanned linearly and
 * never evicts. It also loads the products of a segment in a single query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Storage
{
    /// <summary>
    /// One memoized answer, which may be negative, for a product and segment pair.
    /// </summary>
    public class ProductSegmentItem
    {
        public Product Product { get; set; }

        public ProductSegment Segment { get; set; }

        public bool Exists { get; set; }
    }

    public class ProductInSegmentStorage : IProductInSegmentStorage
    {
        private readonly IStorage _storage;
        /// <summary>
        /// The list starts with room for eight entries and grows for the life of this instance.
        /// </summary>
        private readonly List<ProductSegmentItem> _segmentItems = new List<ProductSegmentItem>(8);

        public ProductInSegmentStorage(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// No duplicate check is done here, so a repeated pair adds a second entry and
        /// ExistsInCache returns the first one.
        /// </summary>
        public void AddToCache(Product product, ProductSegment segment, bool exists)
        {
            _segmentItems.Add(
                new ProductSegmentItem
                {
                    Product = product,
                    Segment = segment,
                    Exists = exists
                });
        }

        private ProductSegmentItem ExistsInCache(Product product, ProductSegment segment)
        {
            return _segmentItems.FirstOrDefault(
                e => e.Product == product && e.Segment == segment);
        }

        public bool ProductExistInSegment(Product product, ProductSegment segment)
        {
            ProductSegmentItem cacheResult = ExistsInCache(product, segment);
            // A hit returns the stored answer, including a stored false, without querying.
            if (cacheResult != null)
            {
                return cacheResult.Exists;
            }
            
            bool exists = _storage.ProductInSegment.Any(
                e => e.ProductId == product.Id && e.SegmentId == segment.Id);
            AddToCache(product, segment, exists);
            return exists;
        }

        /// <summary>
        /// The offset goes to Take, so it limits how many segment rows are used rather than
        /// skipping any. With no ordering, which rows are chosen is not specified.
        /// </summary>
        public System.Collections.Generic.IList<Product> GetSegmentProducts(ProductSegment segment, int offset)
        {
            // This stays an IQueryable, so it becomes part of the product query and runs only
            // once, at ToList.
            IQueryable<Guid> productsInSegment = _storage.ProductInSegment.Where(e => e.SegmentId == segment.Id)
                .Select(e => e.ProductId).Take(offset);
            return _storage.Product
                .Where(p => productsInSegment.Contains(p.Id))
                .ToList();
        }
    }
}
