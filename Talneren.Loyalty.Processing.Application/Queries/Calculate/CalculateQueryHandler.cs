/*
 * Answers a price-calculation query for a prospective purchase without recording it. Ask resolves
 * the shop, brand, contact, products and promo codes in turn and returns the first failure. It
 * then builds an in-memory Purchase, loads the promotion tree for it, and uses that tree to
 * compute per-product discounts, possible gifts, and bonus balances with spending limits. Discount
 * rows are rounded to cents, and each product's first row absorbs the rounding difference.
 * _activatedPromotions holds state for each handler instance and is filled only while discount
 * rows are built.
 */
using Talneren.Common.CQRS;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Application.Services;
using Talneren.Loyalty.Processing.Application.Services.BonusBalance;
using Talneren.Loyalty.Processing.Application.Services.PromoCodeServices;
using System;
using System.Collections.Generic;
using Talneren.Common;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Services;

namespace Talneren.Loyalty.Processing.Application.Queries.Calculate
{
    public class CalculateQueryHandler : IQueryHandler<CalculateQuery, Result<CalculateResultDto>>
    {
        private readonly IShopStorage _shopStorage;
        private readonly IBrandStorage _brandStorage;

        private readonly ICalculateDiscountService _calculateDiscountService;
        private readonly IPossibleDiscountService _possibleDiscountService;
        private readonly IAllowBonusPaymentService _allowBonusPaymentService;

        private readonly IPromotionStorage _promotionStorage;
        private readonly IPurchaseProductsConverter _productsConverter;
        private readonly IPromoCodeService _promoCodeService;
        private readonly IBonusBalanceService _bonusBalanceService;
        private readonly IContactService _contactService;

        /// <summary>
        /// Holds promotions referenced by discount rows, one per promotion id. CreatePromoDto fills
        /// it while CalculateDiscounts runs, and the list is returned as ActivatedPromotions.
        /// </summary>
        private readonly List<PromoDto> _activatedPromotions = new List<PromoDto>(4);

        public CalculateQueryHandler(IShopStorage shopStorage,
            IBrandStorage brandStorage,
            ICalculateDiscountService calculateDiscountService,
            IPossibleDiscountService possibleDiscountService,
            IPromotionStorage promotionStorage,
            IPurchaseProductsConverter productsConverter,
            IPromoCodeService promoCodeService,
            IBonusBalanceService bonusBalanceService,
            IAllowBonusPaymentService allowBonusPaymentService,
            IContactService contactService)
        {
            _shopStorage = shopStorage;
            _brandStorage = brandStorage;
            _calculateDiscountService = calculateDiscountService;
            _possibleDiscountService = possibleDiscountService;
            _promotionStorage = promotionStorage;
            _productsConverter = productsConverter;
            _promoCodeService = promoCodeService;
            _bonusBalanceService = bonusBalanceService;
            _allowBonusPaymentService = allowBonusPaymentService;
            _contactService = contactService;
        }

        public Result<CalculateResultDto> Ask(CalculateQuery query)
        {
            // Promo code creation, the purchase and the bonus balance lookup all use this UTC
            // value.
            var queryDate = query.Date.ToUniversalTime();
            var shop = GetShop(query.ShopCode);
            if (!shop.Success)
            {
                return Result.Fail<CalculateResultDto>(shop.Error);
            }

            var brand = GetBrand(query.Client.BrandCode);
            if (!brand.Success)
            {
                return Result.Fail<CalculateResultDto>(brand.Error);
            }

            var contactResult = _contactService.GetContact(query.Client, brand.Data);
            if (!contactResult.Success)
            {
                return Result.Fail<CalculateResultDto>(contactResult.Error);
            }

            var productsResult = _productsConverter.CreatePurchaseProducts(query.Products, true);
            if (!productsResult.Success)
            {
                return Result.Fail<CalculateResultDto>(productsResult.Error);
            }

            var promoCodesResult = _promoCodeService.CreatePromoCodes(query.PromoCodes, contactResult.Data, queryDate, true);
            if (!promoCodesResult.Success)
            {
                return Result.Fail<CalculateResultDto>(promoCodesResult.Error);
            }

            // The purchase exists only in memory for this calculation. It has "0" in its first two
            // string arguments, no payments, and the converted products and promo codes.
            var purchase = new Purchase("0", "0", queryDate, contactResult.Data, shop.Data, null, null, Array.Empty<Payment>(), productsResult.Data.PurchaseProducts, promoCodesResult.Data, null, query.PaymentForm, query.DeliveryMethod);
            var activeBenefits = _promotionStorage.GetRootPromoGroup(purchase);

            var discounts = CalculateDiscounts(purchase, activeBenefits, query.UseMaxDiscount, query.BonusAmountToPay);
            var possibleGifts = GetPossibleGifts(purchase, activeBenefits);
            var bonusBalance = _bonusBalanceService.GetBalance(queryDate, contactResult.Data.Id);
            // Runs after CalculateDiscounts, over the same promotion tree and purchase.
            var allowBonusPayment = _allowBonusPaymentService.GetAllowBonusPaymentAmount(
                _allowBonusPaymentService.GetAllowBonusPaymentPercents(activeBenefits.Root, purchase), purchase);

            var bonusInfo = CreateBonusInfo(bonusBalance, allowBonusPayment);
            // The flat bonus fields report only the default bonus type. The indexer throws
            // KeyNotFoundException if the balance service returned no entry for that code.
            var bonusInfoDto = bonusInfo[Constants.DefaultBonusType.Code]; //legacy 

            return new CalculateResultDto
            {
                Client = new ContactDto
                {
                    Id = contactResult.Data.Id,
                    Name = contactResult.Data.GetNameString(),
                    MobilePhone = contactResult.Data.Phone,
                    Brand = new BrandDto { Code = brand.Data.Code }
                },
                BonusInfo = bonusInfo,
                BonusBalance = bonusInfoDto.Balance,
                TotalBonusBalance = bonusInfoDto.TotalBalance,
                ProductDiscounts = discounts,
                ActivatedPromotions = _activatedPromotions,
                AvailableBonusAmount = bonusInfoDto.AvailableAmount,
                MinAvailableBonusAmount = bonusInfoDto.MinAvailableAmount,
                PossibleDiscounts = possibleGifts
            };
        }

        /// <summary>
        /// Builds one entry for each bonus type in the balance map. Types with no allowance entry
        /// leave AvailableAmount and MinAvailableAmount unset, and allowance types missing from the
        /// balance map are ignored.
        /// </summary>
        private static Dictionary<string, BonusInfoDto> CreateBonusInfo(Dictionary<string, BonusBalanceInfo> bonusBalance, Dictionary<string, AllowBonusAmount> allowBonusPayment)
        {
            var bonusInfo = new Dictionary<string, BonusInfoDto>(bonusBalance.Count);

            foreach (var info in bonusBalance)
            {
                var bonusInfoDto = new BonusInfoDto
                {
                    Balance = info.Value.Balance,
                    TotalBalance = info.Value.TotalBalance
                };

                if (allowBonusPayment.TryGetValue(info.Key, out var allowBonusAmount))
                {
                    // The spendable amount is capped by the balance. For example, a balance of 150
                    // with an allowed maximum of 200 gives 150, and a balance of 300 gives 200.
                    bonusInfoDto.AvailableAmount = Math.Min(bonusInfoDto.Balance, allowBonusAmount.Max);
                    bonusInfoDto.MinAvailableAmount = allowBonusAmount.Min;
                }

                bonusInfo.Add(info.Key, bonusInfoDto);
            }

            return bonusInfo;
        }

        /// <summary>
        /// Maps a missing brand to brand_not_found. A found brand converts implicitly to a
        /// successful Result.
        /// </summary>
        private Result<Brand> GetBrand(string brandCode)
        {
            var brand = _brandStorage.GetByCode(brandCode);
            if (brand == null)
            {
                return Result.Fail<Brand>("brand_not_found");
            }

            return brand;
        }

        /// <summary>
        /// Returns one row per purchase product, in product order. An empty product list returns an
        /// empty array before any discount service runs.
        /// </summary>
        private ProductDiscountDto[] CalculateDiscounts(Purchase purchase, PromoGroupWithActiveBenefits activeBenefits, bool useMaxDiscount, double? bonusAmountToPay)
        {
            if (purchase.Products.Count == 0)
            {
                return Array.Empty<ProductDiscountDto>();
            }

            _calculateDiscountService.CalculateDiscounts(purchase, activeBenefits.Root, useMaxDiscount);
            // When the client asks to pay partly with bonus points, the amount is distributed with
            // per-product caps taken from the default bonus type's maximums. If there is no
            // default entry, the fallback array of nulls maps every cap to 0.
            if (bonusAmountToPay != null)
            {
                var allowBonusPaymentPercents =
                    _allowBonusPaymentService.GetAllowBonusPaymentPercents(activeBenefits.Root, purchase)
                        .GetValueOrDefault(Constants.DefaultBonusType.Code, new AllowBonusAmount[purchase.Products.Count]);

                _calculateDiscountService.DistributeBonus(
                    purchase.Products,
                    bonusAmountToPay.Value,
                    allowBonusPaymentPercents.Select(a => a?.Max ?? 0).ToArray());
            }

            var result = new ProductDiscountDto[purchase.Products.Count];
            for (var i = 0; i < purchase.Products.Count; i++)
            {
                var product = purchase.Products[i];
                var productPrice = CalculateDiscountedPrice(product);
                // The initializer order matters. Discount is evaluated before Discounts, so the
                // rounding correction CalculateTotalDiscount applies to the first discount row is
                // in place when the rows are projected.
                result[i] = new ProductDiscountDto
                {
                    Index = purchase.Products[i].Index,
                    DiscountedPrice = productPrice,
                    Discount = CalculateTotalDiscount(product, productPrice),
                    Discounts = product.Discounts.Select(d => new DiscountDto
                    {
                        Discount = Math.Round(d.Discount, 2),
                        Type = d.Type,
                        Promotion = CreatePromoDto(d.Benefit),
                        PromoCode = d.Benefit == null 
                            ? null 
                            : GetPromoCode(activeBenefits.AppliedPromoCodes, d.Benefit.Promotion)
                    }).ToArray()
                };
            }

            return result;
        }

        private PossibleDiscountInPromotionDto[] GetPossibleGifts(Purchase purchase, PromoGroupWithActiveBenefits benefits)
        {
            return _possibleDiscountService.GetPossibleDiscounts(purchase, benefits.PossibleDiscounts, 100)
                .Select(p => new PossibleDiscountInPromotionDto
                {
                    Discounts = p.Discounts.Select(d => new PossibleDiscountDto
                    {
                        Percent = d.Discount.Amount,
                        ProductQuantity = d.Quantity,
                        Products = d.Products.Select(c => new PossibleDiscountProductDto
                        {
                            Code = c.Code
                        }).ToArray()
                    }).ToArray(),
                    Promotion = new PromoDto
                    {
                        Id = p.Promotion.Id,
                        Name = p.Promotion.Name,
                        Description = p.Promotion.Description
                    }
                })
                .ToArray();
        }

        /// <summary>
        /// Computes the per-unit price after discount, rounded up to the cent, with anything under
        /// 0.006 becoming 0. For example, price 10, quantity 3 and total discount 5 give 10 -
        /// 1.6667 = 8.3333, which rounds up to 8.34. Without a positive discount, the original
        /// price is returned.
        /// </summary>
        private static double CalculateDiscountedPrice(PurchaseProduct product)
        {
            var price = product.Price - product.TotalDiscount / product.Quantity;
            if (product.TotalDiscount > 0)
            {
                price = price < 0.006 ? 0 : Math.Ceiling(price * 100) / 100;
            }
            else
            {
                price = product.Price;
            }

            return price;
        }

        /// <summary>
        /// Takes the line amount minus the discounted line price rounded down to the cent, then
        /// folds the difference from the rounded rows into the first row. For example, with amount
        /// 30 and 8.34 × 3 = 25.02, the total is 4.98; rows rounding to 5.00 lower the first row by
        /// 0.02.
        /// </summary>
        private static double CalculateTotalDiscount(PurchaseProduct product, double discountedPrice)
        {
            var calculatedTotalAmount = product.TotalDiscount > 0
                ? product.Amount - Math.Floor((discountedPrice * product.Quantity + 0.0001) * 100) / 100
                : 0;

            var discounts = product.Discounts.Sum(d => Math.Round(d.Discount, 2));

            var difference = calculatedTotalAmount - discounts;
            if (Math.Abs(difference) > double.Epsilon)
            {
                // The correction is written back to the product, so later reads of
                // product.Discounts see the adjusted first row.
                product.Discounts[0].Discount = Money.FromDouble(product.Discounts[0].Discount + Math.Round(difference, 2));
            }

            return Math.Round(calculatedTotalAmount, 2);
        }

        /// <summary>
        /// Returns the code of the first applied promo code whose Promotion equals the benefit's
        /// promotion, or null when none matches.
        /// </summary>
        private static PromoCodeDto GetPromoCode(List<AppliedPromoCode> appliedPromoCodes, Promotion promotion)
        {
            var appliedPromoCode = appliedPromoCodes.FirstOrDefault(p => p.Promotion == promotion);
            if (appliedPromoCode != null)
            {
                return new PromoCodeDto
                {
                    Code = appliedPromoCode.PromoCode.Code
                };
            }

            return null;
        }

        /// <summary>
        /// Returns the already-listed DTO for a promotion id, so each promotion appears once in
        /// _activatedPromotions however many rows it discounts. A null benefit yields null and adds
        /// nothing.
        /// </summary>
        private PromoDto CreatePromoDto(Domain.Benefits.PurchaseBenefit benefit)
        {
            if (benefit == null)
            {
                return null;
            }

            var promoDto = _activatedPromotions.FirstOrDefault(d => d.Id == benefit.Promotion.Id);
            if (promoDto != null)
            {
                return promoDto;
            }

            var promotion = new PromoDto
            {
                Id = benefit.Promotion.Id,
                Name = benefit.Promotion.Name,
                Description = benefit.Promotion.Description
            };
            _activatedPromotions.Add(promotion);

            return promotion;
        }

        /// <summary>
        /// Maps a missing shop to shop_not_found. A found shop converts implicitly to a successful
        /// Result, as in GetBrand.
        /// </summary>
        private Result<Domain.Shop> GetShop(string shopCode)
        {
            var shop = _shopStorage.GetByCode(shopCode);
            if (shop == null)
            {
                return Result.Fail<Domain.Shop>("shop_not_found");
            }

            return shop;
        }
    }
}
