/*
 * Answers whether a product has a price in a price list and reads that price. Both methods share
 * one per-instance list of lookups keyed by the product and price list objects. Whichever method
 * queries a pair first stores the existence flag and the price, so the other method then answers
 * from memory. The list is never evicted.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Storage
{
    /// <summary>
    /// Memoized result for a pair; Price is null whenever Exists is false.
    /// </summary>
    public class ProductPriceItem
    {
        public Product Product { get; set; }

        public PriceList PriceList { get; set; }

        public double? Price { get; set; }

        public bool Exists { get; set; }
    }

    public class ProductPriceStorage : IProductPriceStorage
    {
        private readonly IStorage _storage;
        /// <summary>
        /// The list starts with room for eight entries and grows for the instance's lifetime.
        /// </summary>
        private readonly List<ProductPriceItem> _priceListItems = new List<ProductPriceItem>(8);

        public ProductPriceStorage(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The price defaults to null, so a call that passes only exists records a pair with no
        /// price.
        /// </summary>
        public void AddToCache(Product product, PriceList priceList, bool exists, double? price = null)
        {
            _priceListItems.Add(
                new ProductPriceItem
                {
                    Product = product,
                    PriceList = priceList,
                    Price = price,
                    Exists = exists
                });
        }

        /// <summary>
        /// Matches with the == operator on both objects and returns the first entry added for a
        /// pair.
        /// </summary>
        private ProductPriceItem ExistsInCache(Product product, PriceList priceList)
        {
            return _priceListItems.FirstOrDefault(
                e => e.Product == product && e.PriceList == priceList);
        }

        public bool ExistPriceForProduct(Product product, PriceList priceList)
        {
            ProductPriceItem cacheResult = ExistsInCache(product, priceList);
            if (cacheResult != null)
            {
                return cacheResult.Exists;
            }
            ProductPrice productPrice = _storage.ProductPrice.FirstOrDefault(
                e => e.ProductId == product.Id && e.PriceListId == priceList.Id);
            bool result = productPrice != null;
            // The price is stored as well, so a later TryGetProductPrice for this pair needs no
            // query.
            AddToCache(product, priceList, result, result ? productPrice.Price : (double?)null);
            return result;
        }

        public bool TryGetProductPrice(Product product, PriceList priceList, out double price)
        {
            ProductPriceItem cacheResult = ExistsInCache(product, priceList);
            if (cacheResult != null)
            {
                // Both checks are needed because AddToCache can record Exists as true with no
                // price.
                if (cacheResult.Exists && cacheResult.Price.HasValue)
                {
                    price = cacheResult.Price.Value;
                    return true;   
                }

                // On failure the out value is NaN, so callers must check the return value.
                price = double.NaN;
                return false;
            }

            ProductPrice productPrice = _storage.ProductPrice.FirstOrDefault(
                e => e.ProductId == product.Id && e.PriceListId == priceList.Id);
            bool result = productPrice != null;
            // A missing row is memoized too, so repeated misses for the pair stay in memory.
            AddToCache(product, priceList, result, result ? productPrice.Price : (double?)null);
            if (result)
            {
                price = productPrice.Price;
                return true;
            }
            
            price = double.NaN;
            return false;
        }
    }
}
