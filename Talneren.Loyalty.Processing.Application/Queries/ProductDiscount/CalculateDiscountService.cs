/*
 * Turns purchased products and the promotions that apply into a money discount per line.
 * CalculateDiscounts gives each product a result and a percent slot in one shared buffer. Every
 * promotion adds its purchase-wide and product-specific percents into that buffer, and the sums
 * are converted into money once at the end. Percents from all benefits add up freely, and only the
 * final conversion caps a line at its amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Application.SharedDto;
using Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Application.Queries.ProductDiscount
{
    /// <summary>
    /// Сервис для вычисления скидки на продукты
    /// </summary>
    public class CalculateDiscountService : ICalculateDiscountService
    {
        public ProductDiscountDto[] CalculateDiscounts(IList<ProductDto> queryProducts, IList<Promotion> promos)
        {
            // result[i] always belongs to queryProducts[i] and starts at zero discount; an empty
            // product list yields an empty array.
            var result = new ProductDiscountDto[queryProducts.Count];

            if (queryProducts.Count > 0)
            {
                for (int i = 0; i < queryProducts.Count; i++)
                {
                    result[i] = new ProductDiscountDto {Index = queryProducts[i].Index, Discount = 0};
                }

                if (promos.Count > 0)
                {
                    // Purchase-wide thresholds compare against this sum of each line's Amount.
                    var purchaseTotalAmount = queryProducts.Sum(p => p.Amount);

                    // Slot i accumulates the total percent for product i across all promotions.
                    Span<double> discountPercent = new double[queryProducts.Count];

                    foreach (var promotion in promos)
                    {
                        // The order of these two calls does not matter because both only add
                        // percents.
                        CalculateDiscountPercentForPurchaseBenefits(promotion.PurchaseBenefits, discountPercent, purchaseTotalAmount);
                        CalculateDiscountPercentForProductBenefits(queryProducts, promotion.ProductBenefits, discountPercent);
                    }

                    CalculateDiscountInMoney(queryProducts, result, discountPercent);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies only discount-type benefits. A segment marked All raises every line, and
        /// otherwise only lines whose Id is in ProductIds, which requires Ids to be filled before
        /// the call.
        /// </summary>
        private static void CalculateDiscountPercentForProductBenefits(IList<ProductDto> queryProducts, IList<ProductBenefit> productBenefits, Span<double> discountPercent)
        {
            foreach (var benefit in productBenefits)
            {
                if (benefit.Type == BenefitType.Discount)
                {
                    if (benefit.ProductSegment.All)
                    {
                        AddDiscountPercent(discountPercent, benefit.Discount.Percent);
                    }
                    else
                    {
                        for (int i = 0; i < queryProducts.Count; i++)
                        {
                            if (benefit.ProductSegment.ProductIds.Contains(queryProducts[i].Id))
                            {
                                discountPercent[i] += benefit.Discount.Percent;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds each discount-type benefit's percent to every line, either when its amount
        /// condition is empty or when the total reaches AmountFrom. For AmountFrom 1000, a total of
        /// 1000 qualifies and 999.99 does not.
        /// </summary>
        private static void CalculateDiscountPercentForPurchaseBenefits(IList<PurchaseBenefit> purchaseBenefits, Span<double> discountPercent, double totalAmount)
        {
            foreach (var benefit in purchaseBenefits)
            {
                if (benefit.Type == BenefitType.Discount)
                {
                    if (benefit.AmountCondition.IsEmpty())
                    {
                        AddDiscountPercent(discountPercent, benefit.Discount.Percent);
                    }
                    else
                    {
                        if (totalAmount >= benefit.AmountCondition.AmountFrom)
                        {
                            AddDiscountPercent(discountPercent, benefit.Discount.Percent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Amount 200 at 15% gives 30. At 100% or more the discount is the whole Amount, so 120% on
        /// 200 gives 200.
        /// </summary>
        private static void CalculateDiscountInMoney(IList<ProductDto> queryProducts, ProductDiscountDto[] result, ReadOnlySpan<double> discountPercent)
        {
            for (int i = 0; i < queryProducts.Count; i++)
            {
                result[i].Discount = discountPercent[i] > 100
                    ? queryProducts[i].Amount
                    : (queryProducts[i].Amount * discountPercent[i]) / 100;
            }
        }

        private static void AddDiscountPercent(Span<double> discountPercent, int percent)
        {
            for (int i = 0; i < discountPercent.Length; i++)
            {
                discountPercent[i] += percent;
            }
        }
    }
}
