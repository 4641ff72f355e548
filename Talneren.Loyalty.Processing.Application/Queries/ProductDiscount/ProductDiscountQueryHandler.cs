/*
 * Answers a product discount query in three steps. It resolves each product code to a stored
 * product Id, fetches the promotions suitable for the purchase, and passes both to the discount
 * calculator. The Id lookup must run first because the calculator matches product segments by Id.
 * An unknown code ends the query with an error result instead of discounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    public class ProductDiscountQueryHandler : IQueryHandler<ProductDiscountQuery, ProductDiscountResultDto>
    {
        private readonly IStorage _storage;
        private readonly IPromotionStorage _promotionStorage;
        private readonly ICalculateDiscountService _calculateDiscountService;


        public ProductDiscountQueryHandler(IStorage storage, IPromotionStorage promotionStorage, ICalculateDiscountService calculateDiscountService)
        {
            _storage = storage;
            _promotionStorage = promotionStorage;
            _calculateDiscountService = calculateDiscountService;
        }

        public ProductDiscountResultDto Ask(ProductDiscountQuery query)
        {
            // Products must not be null; an empty array skips all lookups and returns the empty
            // success result below.
            if (query.Products.Length > 0)
            {
                // Fails with product_not_found when any distinct code has no stored product, and
                // nothing is calculated in that case.
                if (!TryFillProductIds(query.Products))
                {
                    return new ProductDiscountResultDto
                    {
                        IsSuccess = false,
                        ErrorCode = "product_not_found"
                    };
                }

                var promos = GetSuitablePromos(query);

                // Every suitable promotion is reported as activated, whether or not it changed any
                // line's discount.
                return new ProductDiscountResultDto
                {
                    IsSuccess = true,
                    ProductDiscounts = _calculateDiscountService.CalculateDiscounts(query.Products, promos),
                    ActivatedPromotions = promos.Select(p => new PromoDto
                    {
                        Name = p.Name
                    }).ToArray()
                };
            }

            return new ProductDiscountResultDto
            {
                IsSuccess = true,
                ActivatedPromotions = new PromoDto[0],
                ProductDiscounts = new ProductDiscountDto[0]
            };
        }

        private class ProductIdWithCode
        {
            public Guid ProductId { get; set; }
            public string Code { get; set; }
        }
        /// <summary>
        /// Resolves all distinct codes in one untracked query and writes the Id into each
        /// ProductDto, which changes the caller's array. Duplicate codes share one lookup entry.
        /// </summary>
        private bool TryFillProductIds(ProductDto[] products)
        {
            var productCode = products.Select(p => p.ProductCode).Distinct().ToArray();
            var db = _storage.Product.AsNoTracking().Where(p => productCode.Contains(p.Code));
            // ToDictionary throws if two stored products share a code.
            var dbDict = db.Select(p => new ProductIdWithCode{Code = p.Code, ProductId = p.Id}).ToDictionary(pc => pc.Code, pc => pc.ProductId);

            // Only requested codes come back, so fewer entries means an unknown code. For codes A,
            // A, B there are two distinct codes, and finding only A gives 1 < 2.
            if (dbDict.Count < productCode.Length)
            {
                return false;
            }

            foreach (var productDto in products)
            {
                productDto.Id = dbDict[productDto.ProductCode];
            }

            return true;
        }

        private IList<Promotion> GetSuitablePromos(ProductDiscountQuery query)
        {
            // Promotion selection sees the query's contact, shop, date and products, with Ids
            // already filled.
            var purchase = new PurchaseDto
            {
                ContactId = query.ContactId,
                Date = query.Date,
                Products = query.Products,
                ShopId = query.ShopId
            };
            
            return _promotionStorage.GetSuitablePromotions(purchase);
        }
    }
}
