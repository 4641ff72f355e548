/*
 * Computes, for each bonus type code, what percentage of a purchase may be paid with bonuses, and
 * then turns those percentages into money amounts. GetAllowBonusPaymentPercents first fills a
 * per-product array of available bonus percents from the min-price service. It then walks the tree
 * of promo groups and promotions through CalculatePromoGroup and CalculateNode, combining the
 * children of each group by that group's discount rule. Each result maps a bonus code to an array
 * with one slot per purchase product, or a single slot when the purchase has no products; a null
 * slot means no range was set for that product. GetAllowBonusPaymentAmount takes such a dictionary
 * and multiplies it by product or purchase amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class AllowBonusPaymentService : IAllowBonusPaymentService
    {
        private readonly IProductMinPriceService _productMinPriceService;
        private readonly IProductInSegmentStorage _productInSegmentStorage;
        /// <summary>
        /// Percent of each product's amount still open to bonus payment, indexed like
        /// purchase.Products. Every GetAllowBonusPaymentPercents call overwrites it and the nested
        /// calculations read it, so two concurrent calls on one instance would overwrite each
        /// other's values.
        /// </summary>
        private double[] _availableBonusPercent;

        public AllowBonusPaymentService(
            IProductMinPriceService productMinPriceService,
            IProductInSegmentStorage productInSegmentStorage)
        {
            _productMinPriceService = productMinPriceService;
            _productInSegmentStorage = productInSegmentStorage;
        }

        public Dictionary<string, AllowBonusAmount[]> GetAllowBonusPaymentPercents(PromoGroup rootPromoGroup,
            Purchase purchase)
        {
            // Must be set before CalculatePromoGroup runs, because for-purchase benefits and
            // max-discount caps read it by product index.
            _availableBonusPercent = GetAvailableBonusPercents(purchase.Products);
            var result = CalculatePromoGroup(purchase, rootPromoGroup);
            // Final clamp: a product's max never exceeds its available percent, so a max of 30
            // with 20 available becomes 20. It is skipped for purchases without products, where
            // the array is empty and the single slot has no matching entry.
            if (result != null && purchase.Products.Count > 0)
                foreach (var (bonusCode, array) in result)
                {
                    for (var i = 0; i < array.Length; i++)
                    {
                        var row = array[i];
                        if (row != null) row.Max = Math.Min(row.Max, _availableBonusPercent[i]);
                    }
                }

            // An empty group, or a tree with no matching benefits, gives an empty dictionary
            // rather than null.
            return result ?? new Dictionary<string, AllowBonusAmount[]>();
        }

        private Dictionary<string, AllowBonusAmount[]> CalculatePromoGroup(Purchase purchase, PromoGroup promoGroup)
        {
            // Returning null lets each parent combiner skip this group through its null check, and
            // it keeps First in CalculateExclude from ever seeing an empty node list.
            if (promoGroup.Nodes.Count == 0) return null;
            var result = promoGroup.DiscountRule switch
            {
                DiscountRule.OneByOne => CalculateOneByOne(purchase, promoGroup),
                DiscountRule.Sum => CalculateSum(purchase, promoGroup),
                DiscountRule.MaximumProfit => CalculateMaximumProfit(purchase, promoGroup),
                DiscountRule.Exclude => CalculateExclude(purchase, promoGroup),
                _ => throw new ArgumentOutOfRangeException()
            };

            // Applies the group's MaxDiscountAmount cap after the children are combined, so the
            // cap holds for the group as a whole.
            if (result != null && promoGroup.UseMaxDiscount)
            {
                if (purchase.Products.Count > 0)
                {
                    foreach (var (bonusCode, array) in result)
                    {
                        for (var i = 0; i < array.Length; i++)
                        {
                            var row = array[i];
                            if (row != null)
                            {
                                // Treats 100 minus the available percent as discount already given
                                // and subtracts it from the group maximum. With MaxDiscountAmount
                                // 50 and 80 available the limit is 50 - 20 = 30, so max is at most
                                // 30; with 40 available the limit is -10 and max becomes 0.
                                var discountLimit = promoGroup.MaxDiscountAmount - (100 - _availableBonusPercent[i]);
                                row.Max = discountLimit > 0 ? Math.Min(row.Max, discountLimit) : 0;
                            }
                        }
                    }
                }
                else
                {
                    // Without products only slot 0 exists, and MaxDiscountAmount caps it directly,
                    // with no correction by available percent.
                    foreach (var (bonusCode, row) in result)
                        if (row[0] != null)
                            row[0].Max = Math.Min(row[0].Max, promoGroup.MaxDiscountAmount);
                }
            }

            return result;
        }

        /// <summary>
        /// CalculateSum and CalculateMaximumProfit share this shape and differ only in the rule
        /// they pass on. The first non-null child result becomes the accumulator itself, so later
        /// merges change that child's arrays in place.
        /// </summary>
        private Dictionary<string, AllowBonusAmount[]> CalculateOneByOne(Purchase purchase, PromoGroup promoGroup)
        {
            Dictionary<string, AllowBonusAmount[]> result = null;
            foreach (var promoNode in promoGroup.Nodes)
            {
                var incomeParams = CalculateNode(purchase, promoNode, DiscountRule.OneByOne);
                if (incomeParams == null) continue;
                if (result == null)
                {
                    result = incomeParams;
                    continue;
                }

                foreach (var (bonusCode, rowIncome) in incomeParams)
                    if (result.TryGetValue(bonusCode, out var rowResult))
                        MergePercents(rowResult, rowIncome, DiscountRule.OneByOne);
                    else
                        result.Add(bonusCode, rowIncome);
            }

            return result;
        }

        /// <summary>
        /// Same combination as CalculateOneByOne, but MergePercents adds the maxes of overlapping
        /// slots.
        /// </summary>
        private Dictionary<string, AllowBonusAmount[]> CalculateSum(Purchase purchase, PromoGroup promoGroup)
        {
            Dictionary<string, AllowBonusAmount[]> result = null;
            foreach (var promoNode in promoGroup.Nodes)
            {
                var incomeParams = CalculateNode(purchase, promoNode, DiscountRule.Sum);
                if (incomeParams == null) continue;
                if (result == null)
                {
                    result = incomeParams;
                    continue;
                }

                foreach (var (bonusCode, rowIncome) in incomeParams)
                    if (result.TryGetValue(bonusCode, out var rowResult))
                        MergePercents(rowResult, rowIncome, DiscountRule.Sum);
                    else
                        result.Add(bonusCode, rowIncome);
            }

            return result;
        }

        /// <summary>
        /// Same combination as CalculateOneByOne, but MergePercents keeps the smaller max of
        /// overlapping slots.
        /// </summary>
        private Dictionary<string, AllowBonusAmount[]> CalculateMaximumProfit(Purchase purchase, PromoGroup promoGroup)
        {
            Dictionary<string, AllowBonusAmount[]> result = null;
            foreach (var promoNode in promoGroup.Nodes)
            {
                var incomeParams = CalculateNode(purchase, promoNode, DiscountRule.MaximumProfit);
                if (incomeParams == null) continue;
                if (result == null)
                {
                    result = incomeParams;
                    continue;
                }

                foreach (var (bonusCode, rowIncome) in incomeParams)
                    if (result.TryGetValue(bonusCode, out var rowResult))
                        MergePercents(rowResult, rowIncome, DiscountRule.MaximumProfit);
                    else
                        result.Add(bonusCode, rowIncome);
            }

            return result;
        }

        /// <summary>
        /// Merges slot by slot into result, so added needs at least as many slots as result. A slot
        /// only in added is taken over by reference. When both exist, min becomes the smaller of
        /// the two and max follows the rule.
        /// </summary>
        private static void MergePercents(IList<AllowBonusAmount> result, IReadOnlyList<AllowBonusAmount> added,
            DiscountRule rule)
        {
            for (var i = 0; i < result.Count; i++)
            {
                var needAdd = added[i];
                if (needAdd == null) continue;
                var current = result[i];
                if (current == null)
                {
                    result[i] = needAdd;
                    continue;
                }

                current.Min = Math.Min(current.Min, needAdd.Min);
                switch (rule)
                {
                    case DiscountRule.OneByOne:
                        // Applies the added max to the share not yet covered. For current 20 and
                        // added 50: min(100, 80) = 80, 80 * 50 / 100 = 40, and 40 + 20 gives 60.
                        current.Max = Math.Min(100, 100 - current.Max) * needAdd.Max / 100 + current.Max;
                        break;
                    case DiscountRule.Sum:
                        // Adds the maxes with a ceiling of 100, so 70 and 50 give 100.
                        current.Max = Math.Min(100, current.Max + needAdd.Max);
                        break;
                    case DiscountRule.MaximumProfit:
                        // Keeps the smaller of the two maxes.
                        current.Max = Math.Min(current.Max, needAdd.Max);
                        break;
                }
            }
        }

        /// <summary>
        /// Exclude never merges ranges; each product slot keeps the value from one child only.
        /// </summary>
        private Dictionary<string, AllowBonusAmount[]> CalculateExclude(Purchase purchase, PromoGroup promoGroup)
        {
            Dictionary<string, AllowBonusAmount[]> result = null;
            switch (promoGroup.DiscountRuleExcludedType)
            {
                case ExcludeRuleType.ByProduct:
                {
                    // ByProduct: the first child that fills a slot wins, and later children only
                    // fill slots that are still null.
                    foreach (var promoNode in promoGroup.Nodes)
                    {
                        var incomeParams = CalculateNode(purchase, promoNode, DiscountRule.Exclude);
                        if (incomeParams == null) continue;
                        if (result == null)
                        {
                            result = incomeParams;
                        }
                        else
                        {
                            foreach (var (bonusCode, rowIncome) in incomeParams)
                            {
                                if (result.TryGetValue(bonusCode, out var incomeResult))
                                {
                                    for (var i = 0; i < incomeResult.Length; i++)
                                        if (incomeResult[i] == null && rowIncome[i] != null)
                                            incomeResult[i] = rowIncome[i];
                                }
                                else
                                {
                                    result.Add(bonusCode, rowIncome);
                                }
                            }
                        }
                    }

                    break;
                }
                case ExcludeRuleType.OnPurchase:
                    // OnPurchase uses only the first node and ignores the rest. The list is not
                    // empty here because CalculatePromoGroup returns early for empty groups.
                    var onlyNode = promoGroup.Nodes.First();
                    result = CalculateNode(purchase, onlyNode, DiscountRule.Exclude);
                    break;
            }


            return result;
        }

        private Dictionary<string, AllowBonusAmount[]> CalculateNode(Purchase purchase, IPromoNode node,
            DiscountRule rule)
        {
            // A nested group recurses into CalculatePromoGroup with its own rule. A promotion gets
            // the parent's rule, which decides how CorrectByPromo scales its percents. Any other
            // node type throws.
            return node switch
            {
                PromoGroup pg => CalculatePromoGroup(purchase, pg),
                Promotion p => CalculatePromotion(purchase, p, rule),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private Dictionary<string, AllowBonusAmount[]>
            CalculatePromotion(Purchase purchase, Promotion promotion, DiscountRule rule)
        {
            var result = new Dictionary<string, AllowBonusAmount[]>();
            // Without products only ForPurchase benefits count. Each bonus code gets one slot
            // holding the raw percents, the first benefit for a code wins, and nothing is scaled
            // by available percent.
            if (purchase.Products.Count == 0)
            {
                foreach (var benefit in promotion.Benefits)
                {
                    if (benefit.Type == BenefitType.AllowBonusPayment
                        && benefit.AllowBonusPaymentParams.TargetType == TargetType.ForPurchase
                        && !result.ContainsKey(benefit.AllowBonusPaymentParams.BonusType.Code))
                        result.Add(benefit.AllowBonusPaymentParams.BonusType.Code, new[]
                        {
                            new AllowBonusAmount
                            {
                                Max = benefit.AllowBonusPaymentParams.PercentTo,
                                Min = benefit.AllowBonusPaymentParams.PercentFrom
                            }
                        });
                }
            }
            else
            {
                foreach (var benefit in promotion.Benefits)
                {
                    if (benefit.Type != BenefitType.AllowBonusPayment) continue;
                    switch (benefit.AllowBonusPaymentParams.TargetType)
                    {
                        case TargetType.ForPurchase:
                            CalculateBenefitForPurchase(benefit, result, purchase, rule);
                            break;
                        case TargetType.ForSegment:
                            CalculateBenefitForSegment(benefit, result, purchase);
                            break;
                        default:
                            // Target types other than purchase and segment throw.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return result;
        }

        private void CalculateBenefitForPurchase(
            PurchaseBenefit benefit,
            Dictionary<string, AllowBonusAmount[]> allowBonusPercents,
            Purchase purchase,
            DiscountRule rule)
        {
            // When the promotion already has a range for this bonus code, the ranges are widened:
            // min takes the smaller and max the larger value.
            if (allowBonusPercents.TryGetValue(benefit.AllowBonusPaymentParams.BonusType.Code, out var paramsByProducts))
            {
                for (var i = 0; i < paramsByProducts.Length; i++)
                {
                    // A null slot, such as one left by a segment benefit for a product outside its
                    // segment, gets a fresh corrected range.
                    if (paramsByProducts[i] == null)
                        paramsByProducts[i] = new AllowBonusAmount
                        {
                            Max = CorrectByPromo(benefit.AllowBonusPaymentParams.PercentTo, _availableBonusPercent[i], rule),
                            Min = CorrectByPromo(benefit.AllowBonusPaymentParams.PercentFrom, _availableBonusPercent[i],
                                rule)
                        };
                    else
                    {
                        var allowBonusProduct = paramsByProducts[i];
                        allowBonusProduct.Min = Math.Min(allowBonusProduct.Min,
                            CorrectByPromo(benefit.AllowBonusPaymentParams.PercentFrom, _availableBonusPercent[i], rule));
                        allowBonusProduct.Max = Math.Max(allowBonusProduct.Max,
                            CorrectByPromo(benefit.AllowBonusPaymentParams.PercentTo, _availableBonusPercent[i], rule));
                    }
                }
            }
            else
            {
                // First benefit for this bonus code: every product gets a slot, unlike segment
                // benefits.
                paramsByProducts = new AllowBonusAmount[purchase.Products.Count];
                for (var i = 0; i < paramsByProducts.Length; i++)
                {
                    paramsByProducts[i] = new AllowBonusAmount
                    {
                        Max = CorrectByPromo(benefit.AllowBonusPaymentParams.PercentTo, _availableBonusPercent[i], rule),
                        Min = CorrectByPromo(benefit.AllowBonusPaymentParams.PercentFrom, _availableBonusPercent[i], rule)
                    };
                }

                allowBonusPercents.Add(benefit.AllowBonusPaymentParams.BonusType.Code, paramsByProducts);
            }
        }

        /// <summary>
        /// Under OneByOne the percent is scaled by the available percent, so 50 with 80 available
        /// gives 40; under other rules it is kept unchanged.
        /// </summary>
        private double CorrectByPromo(int percent, double promoDiscount, DiscountRule rule)
        {
            return rule == DiscountRule.OneByOne ? percent * promoDiscount / 100 : percent;
        }

        /// <summary>
        /// Only products the storage places in the benefit's segment get a range; the others stay
        /// null. These percents are never scaled by available percent.
        /// </summary>
        private void CalculateBenefitForSegment(
            PurchaseBenefit benefit,
            Dictionary<string, AllowBonusAmount[]> allowBonusPercents,
            Purchase purchase)
        {
            if (allowBonusPercents.TryGetValue(benefit.AllowBonusPaymentParams.BonusType.Code, out var paramsByProducts))
            {
                for (var i = 0; i < paramsByProducts.Length; i++)
                {
                    // The segment check runs for every product on every call, once per segment
                    // benefit.
                    if (!_productInSegmentStorage.ProductExistInSegment(purchase.Products[i].Product,
                        benefit.AllowBonusPaymentParams.ProductSegment)) continue;
                    if (paramsByProducts[i] == null)
                        paramsByProducts[i] = new AllowBonusAmount
                        {
                            Max = benefit.AllowBonusPaymentParams.PercentTo,
                            Min = benefit.AllowBonusPaymentParams.PercentFrom
                        };
                    else
                    {
                        var allowBonusProduct = paramsByProducts[i];
                        allowBonusProduct.Min = Math.Min(allowBonusProduct.Min,
                            benefit.AllowBonusPaymentParams.PercentFrom);
                        allowBonusProduct.Max = Math.Max(allowBonusProduct.Max,
                            benefit.AllowBonusPaymentParams.PercentTo);
                    }
                }
            }
            else
            {
                paramsByProducts = new AllowBonusAmount[purchase.Products.Count];
                for (var i = 0; i < paramsByProducts.Length; i++)
                {
                    if (!_productInSegmentStorage.ProductExistInSegment(purchase.Products[i].Product,
                        benefit.AllowBonusPaymentParams.ProductSegment)) continue;
                    paramsByProducts[i] = new AllowBonusAmount
                    {
                        Max = benefit.AllowBonusPaymentParams.PercentTo,
                        Min = benefit.AllowBonusPaymentParams.PercentFrom
                    };
                }

                allowBonusPercents.Add(benefit.AllowBonusPaymentParams.BonusType.Code, paramsByProducts);
            }
        }

        /// <summary>
        /// Converts the percent ranges into money amounts per bonus code. Arrays must be indexed
        /// like purchase.Products, as GetAllowBonusPaymentPercents builds them.
        /// </summary>
        public Dictionary<string, AllowBonusAmount> GetAllowBonusPaymentAmount(
            Dictionary<string, AllowBonusAmount[]> allowBonusPaymentPercents,
            Purchase purchase)
        {
            var result = new Dictionary<string, AllowBonusAmount>();
            if (purchase.Products.Count == 0)
            {
                // Without products the whole purchase amount is scaled by slot 0, so an amount of
                // 200 with max 15 gives 30.
                var amount = purchase.Amount;

                foreach (var (bonusCode, paramsByProducts) in allowBonusPaymentPercents)
                {
                    var row = paramsByProducts[0];
                    result.Add(bonusCode,
                        new AllowBonusAmount { Max = amount * row.Max / 100, Min = amount * row.Min / 100 });
                }
            }
            else
            {
                // With products each bonus code sums amount * percent / 100 over its non-null
                // slots. Products of 100 and 200 with maxes 10 and 20 give 10 + 40 = 50; a product
                // with a null slot adds nothing.
                foreach (var (bonusCode, paramsByProducts) in allowBonusPaymentPercents)
                {
                    var min = 0.0;
                    var max = 0.0;
                    for (var i = 0; i < purchase.Products.Count; i++)
                    {
                        var amount = purchase.Products[i].Amount;
                        var column = paramsByProducts[i];
                        if (column == null) continue;
                        min += amount * column.Min / 100;
                        max += amount * column.Max / 100;
                    }

                    result.Add(bonusCode, new AllowBonusAmount { Max = max, Min = min });
                }
            }

            return result;
        }

        /// <summary>
        /// Available percent is the service's value divided by the product amount times 100, so 30
        /// available on an amount of 120 gives 25. A zero amount gives 0, which avoids dividing by
        /// zero and leaves such products with no bonus room once the final clamp runs.
        /// </summary>
        private double[] GetAvailableBonusPercents(IList<PurchaseProduct> purchaseProducts)
        {
            var result = new double[purchaseProducts.Count];
            // The index is counted by hand so that slot i matches the i-th product the enumeration
            // returns.
            var i = 0;
            foreach (var product in purchaseProducts)
            {
                if (product.Amount != 0)
                    result[i] = _productMinPriceService.CalculateAvailableBonusDiscount(product) / product.Amount * 100;
                else
                    result[i] = 0;

                i++;
            }

            return result;
        }
    }
}
