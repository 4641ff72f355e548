/*
 * Builds hints about discounts a buyer could still get. Gift-for-set benefits get the number of
 * missing products, worked out from SetCounterService and segment counts; other segment discounts
 * of at least minDiscount get a list of segment products. Hints are grouped per promotion and
 * returned as an array.
 */
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.PossibleDiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class PossibleDiscountService : IPossibleDiscountService
    {
        private readonly IProductInSegmentStorage _productInSegmentStorage;

        /// <summary>
        /// Passed as the count argument to GetSegmentProducts for every hint.
        /// </summary>
        private const int ProductsDisplayedNumber = 20;

        public PossibleDiscountService(IProductInSegmentStorage productInSegmentStorage)
        {
            this._productInSegmentStorage = productInSegmentStorage;
        }

        /// <summary>
        /// Для каждой акции формирется список возможных товаров со скидками
        /// </summary>
        public PossibleDiscountInPromotion[] GetPossibleDiscounts(Purchase purchase, IList<PurchaseBenefit> possibleDiscountBenefits, int minDiscount)
        {
            var possibleDiscounts = new Dictionary<Promotion, PossibleDiscountInPromotion>(2);

            foreach (var possibleBenefit in possibleDiscountBenefits)
            {
                if (possibleBenefit.IsGiftDiscountForSet())
                {
                    AddGiftForSet(purchase, possibleBenefit, possibleDiscounts);
                }
                else if (possibleBenefit.Discount.TargetType == TargetType.ForSegment && possibleBenefit.Discount.Amount >= minDiscount)
                {
                    // Purchase-wide discounts and segment discounts below minDiscount give no
                    // hint; Amount is compared whatever its AmountType, and gift benefits skip
                    // this check.
                    AddPossibleDiscount(possibleDiscounts, new PossibleDiscount(possibleBenefit.Discount, _productInSegmentStorage.GetSegmentProducts(possibleBenefit.Discount.Segment, ProductsDisplayedNumber)), possibleBenefit.Promotion);
                }
            }
            
            return possibleDiscounts.Values.ToArray();
        }

        private void AddGiftForSet(Purchase purchase, PurchaseBenefit benefit, IDictionary<Promotion,PossibleDiscountInPromotion> possibleDiscounts)
        {
            var setsCount = SetCounterService.CountSets(purchase, benefit.Conditions, benefit.Discount.SetUsingType, _productInSegmentStorage);

            // Under ForEverySet, a purchase that makes exactly one set gives no hint.
            if (setsCount == 1 && benefit.Discount.SetUsingType == SetUsingType.ForEverySet)
                return;

            int purchaseProductFromSegmentCounts = GetPurchaseProductFromSegmentCounts(purchase.Products, benefit.Discount.Segment);

            int missingProductCount;
            // Same segment for gift and condition: items beyond full sets count toward the next
            // set. Example: condition 2 items, gift 1, 5 items bought: sets 2, overtaken 1,
            // missing 1, within the gift quantity, so 1 is shown; a missing count above the gift
            // quantity becomes 0.
            if (benefit.Discount.SegmentId == benefit.Conditions[0].SegmentId)
            {
                int requiredProductCount = (int) benefit.Conditions[0].AmountFrom;
                int overtakenCount = (purchaseProductFromSegmentCounts - setsCount * requiredProductCount);
                missingProductCount = (requiredProductCount - overtakenCount) <= benefit.Discount.ProductQuantity
                    ? requiredProductCount - overtakenCount
                    : 0;
            }
            else
            {
                // Separate gift segment: each set earns ProductQuantity gifts, less the
                // gift-segment items already bought; 1 per set, 3 sets, 2 bought gives 1.
                missingProductCount = (benefit.Discount.ProductQuantity * setsCount) - purchaseProductFromSegmentCounts;
            }


            // Zero or negative means nothing is missing, so no hint.
            if (missingProductCount > 0)
            {
                AddPossibleDiscount(possibleDiscounts, new PossibleDiscount(benefit.Discount, missingProductCount, _productInSegmentStorage.GetSegmentProducts(benefit.Discount.Segment, ProductsDisplayedNumber)), benefit.Promotion);
            }
        }

        private int GetPurchaseProductFromSegmentCounts(IList<PurchaseProduct> purchaseProducts, ProductSegment segment)
        {
            var productCounts = 0;

            foreach (var product in purchaseProducts)
            {
                if (segment.ContainsProduct(product.Product,_productInSegmentStorage))
                {
                    // Each quantity is truncated to int before summing, so 1.5 counts as 1.
                    productCounts += (int) product.Quantity;
                }
            }

            return productCounts;
        }

        private static void AddPossibleDiscount(IDictionary<Promotion, PossibleDiscountInPromotion> possibleDiscounts, PossibleDiscount possibleDiscount, Promotion promo)
        {
            // The first hint for a promotion creates its entry; the dictionary's equality for
            // Promotion decides grouping.
            if (!possibleDiscounts.TryGetValue(promo, out var info))
            {
                info = new PossibleDiscountInPromotion(promo, new List<PossibleDiscount>(2));
                possibleDiscounts.Add(promo, info);
            }
            info.Discounts.Add(possibleDiscount);
        }
    }
}
