/*
 * Converts incoming product DTOs into domain purchase lines, resolving each product code to an
 * existing Product or a newly created one. Three public overloads (plain products, products with
 * discounts, and products with a minimum price) all feed the generic CreatePurchaseProducts, each
 * passing the matching CreatePurchaseProduct overload as the line factory. In tracking mode,
 * products with discounts are first checked so that every promotion they reference exists, and
 * newly created products are added to the storage's Product set. In no-tracking mode, lookups are
 * untracked, and new products are built but not added.
 */
using Microsoft.EntityFrameworkCore;
using Talneren.Common;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using System.Collections.Generic;
using System.Linq;
using DomainProduct = Talneren.Loyalty.Processing.Domain.Product;
using SharedProduct = Talneren.Loyalty.Processing.Application.SharedDto.ProductDto;
using ProductWithDiscounts = Talneren.Loyalty.Processing.Application.SharedDto.ProductWithDiscountsDto;
using WithMinPrice = Talneren.Loyalty.Processing.Application.SharedDto.ProductWithMinPriceDto;
using System;

namespace Talneren.Loyalty.Processing.Application.Services
{
    public class PurchaseProductsConverter : IPurchaseProductsConverter
    {
        private readonly IStorage _storage;

        public PurchaseProductsConverter(IStorage storage)
        {
            _storage = storage;
        }
        public Result<PurchaseProductsConverterResult> CreatePurchaseProducts(SharedProduct[] commandProducts, bool isNoTracking = false)
        {
            // T is SharedProduct here, so the method group binds to the CreatePurchaseProduct
            // overload that takes SharedProduct.
            return CreatePurchaseProducts(commandProducts, isNoTracking, CreatePurchaseProduct);
        }

        public Result<PurchaseProductsConverterResult> CreatePurchaseProducts(ProductWithDiscounts[] commandProducts, bool isNoTracking = false)
        {
            // Promotions are checked only when tracking. The first product that references an
            // unknown promotion fails the whole conversion, before any product lookup happens.
            if (!isNoTracking)
            {
                foreach (var productDto in commandProducts)
                {
                    if (!CheckPromotionExists(productDto.Discounts))
                    {
                        return Result.Fail<PurchaseProductsConverterResult>("promotion_not_found");
                    }
                }
            }
            return CreatePurchaseProducts(commandProducts, isNoTracking, CreatePurchaseProduct);
        }

        public Result<PurchaseProductsConverterResult> CreatePurchaseProducts(WithMinPrice[] commandProducts, bool isNoTracking = false)
        {
            return CreatePurchaseProducts(commandProducts, isNoTracking, CreatePurchaseProduct);
        }

        /// <summary>
        /// Keeps the order of the input: each DTO produces exactly one purchase line, added in
        /// input order.
        /// </summary>
        private Result<PurchaseProductsConverterResult> CreatePurchaseProducts<T>(
            T[] commandProducts, bool isNoTracking, 
            Func<T, DomainProduct, Domain.PurchaseProduct> createPurchaseProduct) where T : SharedProduct
        {
            var result = new PurchaseProductsConverterResult
            {
                NewProducts = new List<DomainProduct>(),
                PurchaseProducts = new List<Domain.PurchaseProduct>(commandProducts.Length)
            };

            // Holds the products already resolved in this call. A code repeated within one request
            // reuses the same instance and queries storage only once.
            var existProducts = new List<DomainProduct>();

            foreach (var productDto in commandProducts)
            {
                var existProduct = existProducts.FirstOrDefault(p => p.Code == productDto.Code);
                if (existProduct == null)
                {
                    if (isNoTracking)
                    {
                        existProduct = _storage.Product.AsNoTracking()
                            .FirstOrDefault(p => p.Code == productDto.Code);
                    }
                    else
                    {
                        existProduct = _storage.Product
                            .FirstOrDefault(p => p.Code == productDto.Code);
                    }
                    if (existProduct == null)
                    {
                        existProduct = CreateProduct(productDto);
                        // Without tracking, the new product is still used for the purchase line,
                        // but it is not listed in NewProducts and so is never added to storage.
                        if (!isNoTracking)
                        {
                            result.NewProducts.Add(existProduct);
                        }
                    }
                    existProducts.Add(existProduct);
                }

                result.PurchaseProducts.Add(createPurchaseProduct(productDto, existProduct));
            }

            if (result.NewProducts.Count > 0)
            {
                // AddRange stages the new products in the Product set; this method does not save
                // them.
                _storage.Product.AddRange(result.NewProducts);
            }

            return result;
        }

        private bool CheckPromotionExists(DiscountDto[] discounts)
        {
            if (discounts == null || discounts.Length == 0)
            {
                return true;
            }

            // Discounts without a promotion, or with a null promotion id, are ignored. Ids are
            // de-duplicated so the count comparison below matches one row per id. Example: ids A,
            // A, B become two ids; if storage finds only A, then 1 < 2 and the check fails.
            var promoIds = discounts
                .Where(d => d.Promotion?.Id.HasValue == true)
                .Select(d => d.Promotion.Id.Value)
                .Distinct()
                .ToList();
            if (promoIds.Count == 0)
            {
                return true;
            }
            var count = _storage.Promotion.Count(p => promoIds.Contains(p.Id));
            if (count < promoIds.Count)
            {
                return false;
            }

            return true;
        }

        private static DomainProduct CreateProduct(SharedProduct productDto)
        {
            // A new product gets a fresh Guid and only the code from the DTO.
            return new DomainProduct(Guid.NewGuid(), productDto.Code);
        }

        private Domain.PurchaseProduct CreatePurchaseProduct(SharedProduct productDto, DomainProduct product)
        {
            // The line total is price times quantity; for example, price 2.5 and quantity 4 give
            // 10.
            return new Domain.PurchaseProduct(
                productDto.Index,
                product,
                productDto.Price,
                productDto.Quantity,
                productDto.Price * productDto.Quantity
            );
        }

        /// <summary>
        /// Each discount keeps its promotion id and resolves its promo code text to the stored
        /// PromoCode id, with one query per discount. An unknown code gives a null id, and null
        /// Discounts gives a null list.
        /// </summary>
        private Domain.PurchaseProduct CreatePurchaseProduct(ProductWithDiscounts productDto, DomainProduct product)
        {
            return new Domain.PurchaseProduct(
                productDto.Index,
                product,
                productDto.Price,
                productDto.Quantity,
                productDto.Price * productDto.Quantity,
                productDto.Discounts?.Select(
                    d => new ProductDiscount(d.Discount, d.Type, d.Promotion?.Id,
                        d.PromoCode == null ? null : _storage.PromoCode.FirstOrDefault(p => p.Code == d.PromoCode.Code)?.Id)).ToList(),
                customFields: productDto.CustomFields
            );
        }

        private Domain.PurchaseProduct CreatePurchaseProduct(WithMinPrice productDto, DomainProduct product)
        {
            // Built like the plain line, with the DTO's minimum price passed through.
            return new Domain.PurchaseProduct(
                productDto.Index,
                product,
                productDto.Price,
                productDto.Quantity,
                productDto.Price * productDto.Quantity,
                minPrice: productDto.MinPrice
            );
        }
    }
}
