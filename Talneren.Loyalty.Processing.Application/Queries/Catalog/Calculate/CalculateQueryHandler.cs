/*
 * Computes catalog discounts one product at a time, although the class handles
 * CatalogCalculateQuery. Ask resolves the shop, the brand and the contact in that order. It
 * returns the first failure unchanged. It then turns the catalog items into single-unit purchase
 * products. For each product it builds a one-product Purchase, fetches the promo group for that
 * purchase, and runs the discount service on it. Each product's discounts are therefore computed
 * on their own, never against the other items. The injected services are stored once by the
 * constructor and only read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Common;
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Application.Queries.Catalog.Calculate
{
    public class CalculateQueryHandler : IQueryHandler<CatalogCalculateQuery, Result<CatalogCalculateResultDto>>
    {
        private readonly IShopStorage _shopStorage;
        private readonly IBrandStorage _brandStorage;
        private readonly ICalculateDiscountService _calculateDiscountService;
        private readonly IPromotionStorage _promotionStorage;
        private readonly IPurchaseProductsConverter _productsConverter;
        private readonly IContactService _contactService;


        public CalculateQueryHandler(IShopStorage shopStorage, IBrandStorage brandStorage,
            ICalculateDiscountService calculateDiscountService, IPromotionStorage promotionStorage,
            IPurchaseProductsConverter productsConverter, IContactService contactService)
        {
            _shopStorage = shopStorage;
            _brandStorage = brandStorage;
            _calculateDiscountService = calculateDiscountService;
            _promotionStorage = promotionStorage;
            _productsConverter = productsConverter;
            _contactService = contactService;
        }

        public Result<CatalogCalculateResultDto> Ask(CatalogCalculateQuery query)
        {
            // Converting to UTC treats an Unspecified-kind date as local time.
            var utcDate = query.Date.ToUniversalTime();
            var shopResult = GetShop(query.ShopCode);
            if (!shopResult.Success)
                return Result.Fail<CatalogCalculateResultDto>(shopResult.Error);

            // The brand must be resolved before the contact, because the contact lookup takes the
            // brand.
            var brandResult = GetBrand(query.Client.BrandCode);
            if (!brandResult.Success)
                return Result.Fail<CatalogCalculateResultDto>(brandResult.Error);

            var contactResult = _contactService.GetContact(query.Client, brandResult.Data);
            if (!contactResult.Success)
                return Result.Fail<CatalogCalculateResultDto>(contactResult.Error);

            // The capacity of 4 is only an initial size; the list grows to one entry per converted
            // product.
            var dicounts = new List<CatalogProductDiscountDto>(4);
            // Quantity is forced to 1, so every discount returned is for a single unit at the
            // given price.
            var productsWithMinPrices = query.Products.Select(p => new ProductWithMinPriceDto
            {
                Code = p.Code,
                Quantity = 1,
                Price = p.Price,
                MinPrice = p.MinPrice
            }).ToArray();
            var createdPurchaseProducts = _productsConverter.CreatePurchaseProducts(productsWithMinPrices, true);
            if (!createdPurchaseProducts.Success)
                return Result.Fail<CatalogCalculateResultDto>(createdPurchaseProducts.Error);

            // Results follow the order of the converter's output, one entry per purchase product.
            foreach (var product in createdPurchaseProducts.Data.PurchaseProducts)
            {
                // The purchase holds exactly this one product, which is what lets
                // CalculateDiscounts read Products[0].
                var purchase = new Purchase("0", "0", utcDate, contactResult.Data, shopResult.Data, null, null,
                    new List<Payment>(), new List<PurchaseProduct>() {product}, null,
                    null, query.PaymentForm, query.DeliveryMethod);
                // The promo group is fetched per purchase because it is looked up from that
                // purchase's data, such as its shop, contact, date, payment form and delivery
                // method.
                var activeBenefits = _promotionStorage.GetRootPromoGroup(purchase);

                dicounts.Add(CalculateDiscounts(purchase, activeBenefits, query.UseMaxDiscount));
            }

            // The DTO becomes the Result return value through an implicit conversion, just as
            // GetBrand and GetShop return bare entities.
            return new CatalogCalculateResultDto()
            {
                Client = new ContactDto()
                {
                    Id = contactResult.Data.Id,
                    Name = contactResult.Data.GetNameString(),
                    MobilePhone = contactResult.Data.Phone,
                    Brand = new BrandDto()
                    {
                        Code = brandResult.Data.Code
                    }
                },
                ProductDiscounts = dicounts.ToArray()
            };
        }

        /// <summary>
        /// A missing brand yields the error code "brand_not_found"; a found brand is wrapped as a
        /// successful Result.
        /// </summary>
        private Result<Brand> GetBrand(string brandCode)
        {
            var brand = _brandStorage.GetByCode(brandCode);
            if (brand == null)
                return Result.Fail<Brand>("brand_not_found");
            return brand;
        }

        /// <summary>
        /// The discount service changes the purchase in place. Afterwards the single product
        /// carries its TotalDiscount and its per-promotion Discounts, and both are copied into the
        /// DTO.
        /// </summary>
        private CatalogProductDiscountDto CalculateDiscounts(
            Purchase purchase, PromoGroupWithActiveBenefits activeBenefits, bool useMaxDiscount)
        {
            _calculateDiscountService.CalculateDiscounts(purchase, activeBenefits.Root, useMaxDiscount);
            var purchaseProduct = purchase.Products[0];
            return new CatalogProductDiscountDto
            {
                Discount = purchaseProduct.TotalDiscount,
                Code = purchaseProduct.Product.Code,
                Discounts = purchaseProduct.Discounts
                    .Select(d => new CatalogDiscountDto()
                    {
                        Discount = d.Discount,
                        Type = d.Type,
                        Promotion = CreatePromoDto(d.Benefit)
                    }).ToArray()
            };
        }

        /// <summary>
        /// A discount with no benefit gets a null Promotion. Otherwise the promotion's id, name and
        /// description are copied.
        /// </summary>
        private static PromoDto CreatePromoDto(Domain.Benefits.PurchaseBenefit benefit)
        {
            if (benefit == null)
                return null;

            return new PromoDto()
            {
                Id = benefit.Promotion.Id,
                Name = benefit.Promotion.Name,
                Description = benefit.Promotion.Description
            };
        }

        /// <summary>
        /// A missing shop yields the error code "shop_not_found".
        /// </summary>
        private Result<Domain.Shop> GetShop(string shopCode)
        {
            var shop = _shopStorage.GetByCode(shopCode);
            if (shop == null)
                return Result.Fail<Domain.Shop>("shop_not_found");
            return shop;
        }
    }
}
