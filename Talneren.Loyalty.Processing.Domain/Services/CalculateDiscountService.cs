/*
 * Computes per-line discounts for a purchase by walking a tree of promo groups and promotions. It
 * also splits a bonus payment across purchase lines. CalculateDiscounts starts at the root group,
 * and CalculatePromoGroupDiscount recurses through CalculateNode, so every level returns an array
 * with one discount list per purchase product, index-aligned with purchase.Products. Promotions
 * fill those lists from their benefits, and groups merge, pick or cap the lists from their child
 * nodes. The final lists are appended to the products, adjusted by the min-price service, and the
 * purchase's entry in the re-check store is removed. DistributeBonus is independent and adds
 * spent-bonus discounts in proportion to each line's allowed share.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class CalculateDiscountService : ICalculateDiscountService
    {
        /// <summary>
        /// Segment membership lookup, passed to every Segment.ContainsProduct call.
        /// </summary>
        private readonly IProductInSegmentStorage _productInSegmentStorage;
        /// <summary>
        /// Price-list lookup, used only by fixed-price benefits of type FromPriceList.
        /// </summary>
        private readonly IProductPriceStorage _productPriceStorage;
        /// <summary>
        /// Applied once to the final product list, after all discounts have been appended.
        /// </summary>
        private readonly IProductMinPriceService _productMinPriceService;
        /// <summary>
        /// Per-purchase store that OneByOne groups consult for amount ranges; the purchase's entry
        /// is removed once discounts are applied.
        /// </summary>
        private readonly CalculateReCheckerStore _calculateReCheckerStore;

        public CalculateDiscountService(
            IProductInSegmentStorage productInSegmentStorage,
            IProductPriceStorage productPriceStorage,
            IProductMinPriceService productMinPriceService,
            CalculateReCheckerStore calculateReCheckerStore)
        {
            _productInSegmentStorage = productInSegmentStorage;
            _productPriceStorage = productPriceStorage;
            _productMinPriceService = productMinPriceService;
            _calculateReCheckerStore = calculateReCheckerStore;
        }

        /// <summary>
        /// When useMaxDiscount is set, each product keeps only its single largest discount. For
        /// example, a line with candidate discounts of 30 and 50 receives only 50. When the root is
        /// null or the tree yields no discounts, the method returns early, so the min-price
        /// adjustment and the store removal do not run.
        /// </summary>
        public void CalculateDiscounts(Purchase purchase, PromoGroup rootPromoGroup, bool useMaxDiscount = false)
        {
            if (rootPromoGroup == null)
            {
                return;
            }

            var discounts = CalculatePromoGroupDiscount(purchase, rootPromoGroup);
            if (discounts == null)
            {
                return;
            }

            // Position i in discounts maps to purchase.Products[i], because every array is sized
            // from Products.Count in CalculatePromotion.
            for (int i = 0; i < discounts.Length; i++)
            {
                purchase.Products[i].Discounts.AddRange(useMaxDiscount ? discounts[i].OrderByDescending(d => d.Discount).Take(1) : discounts[i]);
            }

            _productMinPriceService.AdjustDiscounts(purchase.Products);

            _calculateReCheckerStore.RemoveItem(purchase.Id);
        }

        /// <summary>
        /// An empty group returns null, and a null result means "no contribution" to every parent
        /// merge. An unknown DiscountRule throws.
        /// </summary>
        private List<ProductDiscount>[] CalculatePromoGroupDiscount(Purchase purchase, PromoGroup promoGroup)
        {
            if (promoGroup.Nodes.Count == 0)
            {
                return null;
            }

            List<ProductDiscount>[] result;
            switch (promoGroup.DiscountRule)
            {
                case DiscountRule.OneByOne:
                    result = CalculateOneByOneDiscount(purchase, promoGroup);
                    break;
                case DiscountRule.Sum:
                    result = CalculateSumDiscount(purchase, promoGroup);
                    break;
                case DiscountRule.MaximumProfit:
                    result = CalculateMaximumProfitDiscount(purchase, promoGroup);
                    break;
                case DiscountRule.Exclude:
                    result = CalculateExcludeDiscount(purchase, promoGroup);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The cap runs at every nesting level, after the group's own rule has combined its
            // children.
            if (promoGroup.UseMaxDiscount && result != null)
            {
                LimitMaxDiscount(result, purchase, promoGroup.MaxDiscountAmount);
            }

            return result;
        }

        /// <summary>
        /// The percent is a whole-number share of purchase.Amount. When the total discount exceeds
        /// that share, every discount is scaled by the same factor. For example, with an amount of
        /// 1000 and a percent of 10, the allowed discount is 100. A total of 150 gives a factor of
        /// 2/3, so discounts of 90 and 60 become 60 and 40.
        /// </summary>
        private void LimitMaxDiscount(List<ProductDiscount>[] discounts, Purchase purchase, int percent)
        {
            double totalAmount = purchase.Amount;

            double totalDiscount = discounts
                .Sum(d => d.Sum(pd => (double)pd.Discount));

            double allowedDiscount = totalAmount * percent / 100;

            if (totalDiscount <= allowedDiscount)
            {
                return;
            }

            double allowedPercent = allowedDiscount / totalDiscount;

            foreach (var items in discounts)
            {
                foreach (var item in items)
                {
                    item.Discount = Money.FromDouble((double)item.Discount * allowedPercent);
                }
            }

            // The total is recomputed after the conversion to Money, so any difference from
            // allowedDiscount can be corrected.
            totalDiscount = discounts
                .Sum(d => d.Sum(pd => (double)pd.Discount));

            // The leftover difference is added to the last discount of the first non-empty product
            // list, so the group total lands on allowedDiscount.
            var delta = allowedDiscount - totalDiscount;

            if (Math.Abs(delta) > double.Epsilon)
            {
                var lastItem = discounts
                    .FirstOrDefault(p => p.Count > 0)
                    .Last();

                var newValue = (double)lastItem.Discount + delta;

                lastItem.Discount = Money.FromDouble(newValue);
            }
        }

        /// <summary>
        /// Each node sees prices already reduced by the discounts of earlier nodes. After each
        /// contributing node, the purchase's products are replaced with discounted copies, and the
        /// original lines are restored at the end.
        /// </summary>
        private List<ProductDiscount>[] CalculateOneByOneDiscount(Purchase purchase, PromoGroup promoGroup)
        {
            List<ProductDiscount>[] result = null;

            List<PurchaseProduct> purchaseProductsSave = new List<PurchaseProduct>(purchase.Products);

            foreach (var node in promoGroup.Nodes)
            {
                // Only promotions that have a re-checker entry for this purchase get the range
                // check. They are skipped when the purchase amount lies outside
                // AmountFrom..AmountTo, and both bounds are inclusive.
                if (node is Promotion promotion && _calculateReCheckerStore.IsSpecificPromoExistsInPurchase(
                    purchase.Id,
                    promotion.Id,
                    out var item))
                {
                    if (purchase.Amount < item.AmountFrom)
                    {
                        continue;
                    }

                    if (purchase.Amount > item.AmountTo)
                    {
                        continue;
                    }
                }

                var discounts = CalculateNode(purchase, node);

                if (discounts != null)
                {
                    AddDiscountsList(ref result, discounts);

                    // The copies are built from the saved original lines using the cumulative
                    // result, so each discount is subtracted once from the original amount and
                    // never stacked on an already reduced amount.
                    var purchaseProductWithDiscount = CreatePurchaseProductListWithDiscounts(purchaseProductsSave, result);

                    purchase.UpdateProducts(purchaseProductWithDiscount);
                }
            }

            // Restores the original lines, so CalculateDiscounts and later callers index discounts
            // against the same products the arrays were sized for.
            purchase.UpdateProducts(purchaseProductsSave);

            return result;
        }

        /// <summary>
        /// All node results are appended into one set of lists. The first non-null array becomes
        /// the accumulator.
        /// </summary>
        private List<ProductDiscount>[] CalculateSumDiscount(Purchase purchase, PromoGroup promoGroup)
        {
            List<ProductDiscount>[] result = null;
            foreach (var node in promoGroup.Nodes)
            {
                var discounts = CalculateNode(purchase, node);
                if (discounts != null)
                {
                    AddDiscountsList(ref result, discounts);
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps the whole result of the single node with the largest total discount. Because the
        /// comparison is strict, a tie keeps the earlier node. For example, node totals of 120 and
        /// then 80 keep the 120 result.
        /// </summary>
        private List<ProductDiscount>[] CalculateMaximumProfitDiscount(Purchase purchase, PromoGroup promoGroup)
        {
            List<ProductDiscount>[] result = null;

            foreach (var node in promoGroup.Nodes)
            {
                var discounts = CalculateNode(purchase, node);
                if (discounts != null)
                {
                    if (result == null)
                    {
                        result = discounts;
                    }
                    else
                    {
                        if (result.Sum(r => r.Sum(d => (double)d.Discount)) < discounts.Sum(r => r.Sum(d => (double)d.Discount)))
                        {
                            result = discounts;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// With ByProduct, nodes are tried in order, and each product takes discounts only from the
        /// first node that gives it any. For example, node A discounts product 0 and node B
        /// discounts products 0 and 1, so product 0 keeps A's discount and product 1 gets B's. The
        /// loop stops once every product has a discount. With OnPurchase, only the first node is
        /// evaluated; the group is known to be non-empty here. Any other exclude type yields null.
        /// </summary>
        private List<ProductDiscount>[] CalculateExcludeDiscount(Purchase purchase, PromoGroup promoGroup)
        {
            List<ProductDiscount>[] result = null;
            switch (promoGroup.DiscountRuleExcludedType)
            {
                case ExcludeRuleType.ByProduct:
                    for (int i = 0; i < promoGroup.Nodes.Count && (result == null || result.Any(d => d.Count == 0)); i++)
                    {
                        var discounts = CalculateNode(purchase, promoGroup.Nodes[i]);
                        if (discounts != null)
                        {
                            if (result == null)
                            {
                                // The first non-null array becomes result itself, so the copy loop
                                // below adds nothing for that node.
                                result = discounts;
                            }

                            for (int j = 0; j < result.Length; j++)
                            {
                                if (discounts[j].Count > 0 && result[j].Count == 0)
                                {
                                    result[j].AddRange(discounts[j]);
                                }
                            }
                        }
                    }

                    break;
                case ExcludeRuleType.OnPurchase:
                    var node = promoGroup.Nodes.First();
                    var discountsOnPurchase = CalculateNode(purchase, node);
                    if (discountsOnPurchase != null)
                    {
                        AddDiscountsList(ref result, discountsOnPurchase);
                    }

                    break;
            }

            return result;
        }

        /// <summary>
        /// Node types other than PromoGroup and Promotion throw.
        /// </summary>
        private List<ProductDiscount>[] CalculateNode(Purchase purchase, IPromoNode node)
        {
            switch (node)
            {
                case PromoGroup promoGroup:
                    return CalculatePromoGroupDiscount(purchase, promoGroup);
                case Promotion promotion:
                    return CalculatePromotion(purchase, promotion);
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Always returns a non-null array with one list per product, even when no benefit applies,
        /// so a promotion always counts as a contribution to its group. Benefit types other than
        /// Discount and FixedPrice add nothing.
        /// </summary>
        private List<ProductDiscount>[] CalculatePromotion(Purchase purchase, Promotion promotion)
        {
            List<ProductDiscount>[] discounts = new List<ProductDiscount>[purchase.Products.Count];
            for (int i = 0; i < discounts.Length; i++)
            {
                discounts[i] = new List<ProductDiscount>(4);
            }

            foreach (var discountBenefit in promotion.Benefits)
            {
                switch (discountBenefit.Type)
                {
                    case BenefitType.Discount:
                        CalculatePercentDiscounts(purchase, discountBenefit, discounts);
                        break;
                    case BenefitType.FixedPrice:
                        CalculateFixedPriceDiscounts(purchase, discountBenefit, discounts);
                        break;
                }
            }

            return discounts;
        }

        /// <summary>
        /// For each product in the benefit's segment, the discount is the line amount minus the
        /// target unit price times the quantity, and it is added only when positive. For example,
        /// an amount of 300 with quantity 2 and a fixed price of 100 gives 100, which
        /// CreateDiscount then caps by line amount and min price. With FromPriceList, the product
        /// is skipped unless the price both exists and can be read.
        /// </summary>
        private void CalculateFixedPriceDiscounts(Purchase purchase, PurchaseBenefit benefit, List<ProductDiscount>[] discounts)
        {
            for (int i = 0; i < purchase.Products.Count; i++)
            {
                PurchaseProduct purchaseProduct = purchase.Products[i];
                if (!benefit.FixedPrice.Segment.ContainsProduct(purchaseProduct.Product, _productInSegmentStorage))
                {
                    continue;
                }

                double expectedPrice;
                switch (benefit.FixedPrice.Type)
                {
                    case FixedPriceType.Const:
                        expectedPrice = benefit.FixedPrice.Amount;
                        break;
                    case FixedPriceType.FromPriceList:
                    {
                        if (!purchaseProduct.Product.ExistPrice(benefit.FixedPrice.PriceList, _productPriceStorage))
                        {
                            continue;
                        }

                        if (!purchaseProduct.Product.TryGetPrice(benefit.FixedPrice.PriceList, _productPriceStorage, out expectedPrice))
                        {
                            continue;
                        }

                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                var discountAmount = purchaseProduct.Amount - expectedPrice * purchaseProduct.Quantity;
                if (discountAmount > 0)
                {
                    discounts[i].Add(CreateDiscount(benefit, discountAmount, AmountType.Const, purchaseProduct, purchaseProduct.Quantity));
                }
            }
        }

        /// <summary>
        /// The checks run in order: receipt-wide first, then all-products, then gift distribution
        /// (only when DistributeGiftAmount is set and at least one condition exists), and otherwise
        /// set-based discounts. Conditions[0] acts as the main condition.
        /// </summary>
        private void CalculatePercentDiscounts(Purchase purchase, PurchaseBenefit discountBenefit, List<ProductDiscount>[] discounts)
        {
            var discountAction = discountBenefit.Discount;
            if (discountAction.OnReceipt())
            {
                AddDiscountOnReceipt(purchase.Products, discountBenefit, discounts);
                return;
            }

            if (discountAction.OnAllProducts())
            {
                switch (discountAction.TargetType)
                {
                    case TargetType.ForPurchase:
                        AddDiscountOnPurchase(purchase.Products, discountBenefit, discounts);
                        break;
                    case TargetType.ForSegment:
                        AddDiscountOnSegment(purchase.Products, discountBenefit, discounts);
                        break;
                }

                return;
            }

            if (discountBenefit.Discount.DistributeGiftAmount && discountBenefit.Conditions.Count > 0)
            {
                var mainCondition = discountBenefit.Conditions[0];
                var plainList = CreatePlainList(purchase);
                // Sorted ascending by unit amount, so the cheapest units are considered first as
                // gift units.
                plainList.Sort(ComparisonListItems);
                if (mainCondition.Type == ConditionType.Quantity)
                {
                    DistributeGiftDiscountByQuantityCondition(purchase, discountBenefit, mainCondition, plainList, discounts);
                }
                else
                {
                    DistributeGiftDiscountByAmountCondition(purchase, discountBenefit, mainCondition, plainList, discounts);
                }

                return;
            }

            AddDiscountOnSets(purchase, discountBenefit, discounts);
        }

        /// <summary>
        /// Builds a single set from the cheapest-first units. The first ProductQuantity × sets
        /// units that match the discount target become gift units, and their amounts add up to
        /// GiftAmount. Each remaining unit that matches the main condition's target joins the set
        /// and counts toward currentAmount. Units matching neither are left out.
        /// </summary>
        private void DistributeGiftDiscountByAmountCondition(
            Purchase purchase,
            PurchaseBenefit benefit,
            BenefitCondition mainCondition,
            List<PlainListItem> plainList,
            List<ProductDiscount>[] discounts)
        {
            var set = new Set();
            var added = 0;
            var currentAmount = 0d;
            int sets = SetCounterService.CountSets(purchase, benefit.Conditions, benefit.Discount.SetUsingType, _productInSegmentStorage);

            foreach (var plainItem in plainList)
            {
                bool addedToSetItems = false;
                if (added < benefit.Discount.ProductQuantity * sets)
                {
                    if (benefit.Discount.TargetType == TargetType.ForPurchase)
                    {
                        addedToSetItems = true;
                        set.Items.Add(plainItem);
                        set.GiftAmount += plainItem.Amount;
                        added++;
                    }
                    else if (benefit.Discount.Segment.ContainsProduct(plainItem.PurchaseProduct.Product, _productInSegmentStorage))
                    {
                        addedToSetItems = true;
                        set.Items.Add(plainItem);
                        set.GiftAmount += plainItem.Amount;
                        added++;
                    }
                }

                if (!addedToSetItems)
                {
                    if (mainCondition.TargetType == TargetType.ForPurchase)
                    {
                        set.Items.Add(plainItem);
                        currentAmount += plainItem.Amount;
                    }
                    else if (mainCondition.Segment.ContainsProduct(plainItem.PurchaseProduct.Product, _productInSegmentStorage))
                    {
                        set.Items.Add(plainItem);
                        currentAmount += plainItem.Amount;
                    }
                }
            }

            // The gift value is spread only when the non-gift qualifying amount reaches the
            // condition's AmountFrom.
            if (currentAmount >= mainCondition.AmountFrom)
            {
                AddSetDiscounts(purchase, benefit, new List<Set> { set }, discounts);
            }
        }

        /// <summary>
        /// AmountFrom is read as the number of condition units each set needs. Each set takes the
        /// next ProductQuantity cheapest target units as gifts, and Added counts the gifts that
        /// also meet the main condition. Each set is then topped up from the remaining units. For
        /// example, with AmountFrom 3 and ProductQuantity 1, a gift that meets the condition needs
        /// 2 more units, while one that does not needs 3.
        /// </summary>
        private void DistributeGiftDiscountByQuantityCondition(
            Purchase purchase,
            PurchaseBenefit benefit,
            BenefitCondition mainCondition,
            List<PlainListItem> plainList,
            List<ProductDiscount>[] discounts)
        {
            var setProductsCount = (int)mainCondition.AmountFrom;
            if (setProductsCount < 1)
            {
                return;
            }

            int sets = SetCounterService.CountSets(purchase, benefit.Conditions, benefit.Discount.SetUsingType, _productInSegmentStorage);
            var targetProducts = GetTargetProducts(plainList, benefit.Discount);
            var tempSetList = new List<Set>(2);
            for (int i = 0; i < sets; i++)
            {
                // Set building stops once fewer target units remain than one set's gift count.
                if (targetProducts.Count < benefit.Discount.ProductQuantity)
                {
                    break;
                }

                var set = new Set();
                for (int j = 0; j < benefit.Discount.ProductQuantity; j++)
                {
                    var item = targetProducts[j];

                    set.Items.Add(item);
                    set.GiftAmount += item.Amount;
                    if (mainCondition.TargetType == TargetType.ForPurchase)
                    {
                        set.Added++;
                    }
                    else if (mainCondition.Segment.ContainsProduct(item.PurchaseProduct.Product, _productInSegmentStorage))
                    {
                        set.Added++;
                    }

                    // Gift units leave plainList so they cannot be reused as filler.
                    // targetProducts is a separate list, so it is trimmed separately below.
                    plainList.Remove(item);
                }

                targetProducts.RemoveRange(0, benefit.Discount.ProductQuantity);
                tempSetList.Add(set);
            }

            foreach (var set in tempSetList)
            {
                var need = setProductsCount - set.Added;
                if (need > 0)
                {
                    var added = 0;
                    foreach (var item in plainList)
                    {
                        if (mainCondition.TargetType == TargetType.ForPurchase)
                        {
                            set.Items.Add(item);
                            added++;
                        }
                        else if (mainCondition.Segment.ContainsProduct(item.PurchaseProduct.Product, _productInSegmentStorage))
                        {
                            set.Items.Add(item);
                            added++;
                        }

                        if (added == need)
                        {
                            break;
                        }
                    }

                    // Filler units are removed so later sets cannot reuse them. A set that could
                    // not be fully topped up is still passed on.
                    plainList.RemoveAll(p => set.Items.Contains(p));
                }
            }

            AddSetDiscounts(purchase, benefit, tempSetList, discounts);
        }

        /// <summary>
        /// Spreads each set's GiftAmount over all of its items in proportion to unit amount, sums
        /// the shares per purchase line, and emits one Const discount per line. For example, a set
        /// with units of 100 (the gift), 200 and 300 has a total of 600, giving shares of 16.67,
        /// 33.33 and 50. Lines that are in no set get nothing.
        /// </summary>
        private void AddSetDiscounts(Purchase purchase, PurchaseBenefit benefit, List<Set> sets, List<ProductDiscount>[] discounts)
        {
            var keys = new Dictionary<PurchaseProduct, double>(3);
            foreach (var set in sets)
            {
                double totalAmount = set.Items.Sum(e => e.Amount);

                foreach (var setItem in set.Items)
                {
                    double discountAmount = setItem.Amount * set.GiftAmount / totalAmount;

                    if (keys.TryGetValue(setItem.PurchaseProduct, out var discountPrevAmount))
                    {
                        keys[setItem.PurchaseProduct] = discountPrevAmount + discountAmount;
                    }
                    else
                    {
                        keys.Add(setItem.PurchaseProduct, discountAmount);
                    }
                }
            }

            for (int i = 0; i < purchase.Products.Count; i++)
            {
                var pp = purchase.Products[i];
                if (keys.TryGetValue(pp, out var amount))
                {
                    discounts[i].Add(CreateDiscount(benefit, amount, AmountType.Const, pp, pp.Quantity));
                }
            }
        }

        /// <summary>
        /// Expands each line into one item per unit, each carrying the line amount divided by the
        /// integer quantity. For example, an amount of 90 with quantity 3 gives three items of 30.
        /// A fractional quantity is truncated by the cast, so 2.5 gives two items of amount/2.
        /// </summary>
        private static List<PlainListItem> CreatePlainList(Purchase purchase)
        {
            var list = new List<PlainListItem>(purchase.Products.Count);

            foreach (var purchaseProduct in purchase.Products)
            {
                var quantity = (int)purchaseProduct.Quantity;
                var amount = purchaseProduct.Amount / quantity;
                for (int i = 0; i < quantity; i++)
                {
                    list.Add(new PlainListItem
                    {
                        PurchaseProduct = purchaseProduct,
                        Amount = amount
                    });
                }
            }

            return list;
        }

        private static int ComparisonListItems(PlainListItem x, PlainListItem y)
        {
            // Ascending order by per-unit amount, used to put the cheapest units first.
            if (x.Amount > y.Amount)
            {
                return 1;
            }

            if (x.Amount < y.Amount)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Discounts up to sets × ProductQuantity units of target products. Percent discounts go to
        /// the cheapest lines first, by unit Price, while Const discounts follow purchase order.
        /// Each line that fits within the remaining units is discounted for its whole quantity. The
        /// first line that exceeds the remainder gets a partial discount, and the method returns.
        /// </summary>
        private void AddDiscountOnSets(Purchase purchase, PurchaseBenefit discountBenefit, List<ProductDiscount>[] discounts)
        {
            var discount = discountBenefit.Discount;
            var totalSetsProductCount = SetCounterService.CountSets(purchase, discountBenefit.Conditions, discountBenefit.Discount.SetUsingType, _productInSegmentStorage) * discount.ProductQuantity;
            if (totalSetsProductCount <= 0)
            {
                return;
            }

            var targetProducts = GetTargetProducts(purchase.Products.ToList(), discount);
            if (targetProducts.Count == 0)
            {
                return;
            }

            if (discount.AmountType == AmountType.Percent)
            {
                targetProducts.Sort(Comparison);
            }

            foreach (var pp in targetProducts)
            {
                var qty = (int)pp.Quantity;
                // For example, with 3 allowed units and lines of quantity 2 and then 4, the first
                // line is fully discounted with 1 unit left, and the second line takes the partial
                // branch.
                if (qty <= totalSetsProductCount)
                {
                    if (discount.AmountType == AmountType.Percent)
                    {
                        var amount = discount.Amount;
                        // IndexOf maps back to the line's position in purchase.Products, because
                        // targetProducts holds the same product references.
                        var pos = purchase.Products.IndexOf(pp);
                        discounts[pos].Add(CreateDiscount(discountBenefit, amount, AmountType.Percent, pp, qty));
                    }
                    else
                    {
                        var amount = discount.Amount * pp.Quantity;
                        var pos = purchase.Products.IndexOf(pp);
                        discounts[pos].Add(CreateDiscount(discountBenefit, amount, AmountType.Const, pp, qty));
                    }

                    totalSetsProductCount -= qty;
                    if (totalSetsProductCount == 0)
                    {
                        return;
                    }
                }
                else
                {
                    if (discount.AmountType == AmountType.Percent)
                    {
                        // Scales the percent to the covered share of the line. For example, 20%
                        // with 1 of 4 units covered becomes 5% of the whole line amount, recorded
                        // for quantity 1.
                        var amount = discount.Amount * totalSetsProductCount / qty;
                        var pos = purchase.Products.IndexOf(pp);
                        discounts[pos].Add(CreateDiscount(discountBenefit, amount, AmountType.Percent, pp, totalSetsProductCount));
                    }
                    else
                    {
                        var amount = discount.Amount * totalSetsProductCount;
                        var pos = purchase.Products.IndexOf(pp);
                        discounts[pos].Add(CreateDiscount(discountBenefit, amount, AmountType.Const, pp, totalSetsProductCount));
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Generic over ITargetProduct, so it serves both purchase lines and per-unit plain items.
        /// It always returns a new list, so callers can sort it or remove from it without touching
        /// the input.
        /// </summary>
        private List<T> GetTargetProducts<T>(IList<T> purchaseProducts, Discount discount) where T : ITargetProduct
        {
            if (discount.TargetType == TargetType.ForPurchase)
            {
                return purchaseProducts.ToList();
            }

            var list = new List<T>(purchaseProducts.Count);
            foreach (var purchaseProduct in purchaseProducts)
            {
                if (discount.Segment.ContainsProduct(purchaseProduct.Product, _productInSegmentStorage))
                {
                    list.Add(purchaseProduct);
                }
            }

            return list;
        }

        //sort by raise
        private static int Comparison(PurchaseProduct x, PurchaseProduct y)
        {
            // Ascending by unit Price.
            if (x.Price > y.Price)
            {
                return 1;
            }

            if (x.Price < y.Price)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Each product in the segment gets either the percent of its line amount or the constant
        /// per-unit amount times its quantity.
        /// </summary>
        private void AddDiscountOnSegment(IList<PurchaseProduct> purchaseProducts, PurchaseBenefit discountBenefit, List<ProductDiscount>[] discounts)
        {
            var segment = discountBenefit.Discount.Segment;
            if (discountBenefit.Discount.AmountType == AmountType.Percent)
            {
                for (int i = 0; i < purchaseProducts.Count; i++)
                {
                    var product = purchaseProducts[i];
                    if (segment.ContainsProduct(product.Product, _productInSegmentStorage))
                    {
                        discounts[i].Add(CreateDiscount(discountBenefit, discountBenefit.Discount.Amount, AmountType.Percent, product, product.Quantity));
                    }
                }
            }
            else
            {
                for (int i = 0; i < purchaseProducts.Count; i++)
                {
                    var product = purchaseProducts[i];
                    if (segment.ContainsProduct(product.Product, _productInSegmentStorage))
                    {
                        discounts[i].Add(CreateDiscount(discountBenefit, discountBenefit.Discount.Amount * product.Quantity, AmountType.Const, product, product.Quantity));
                    }
                }
            }
        }

        /// <summary>
        /// Only Const amounts are handled; a Percent receipt discount adds nothing. The fixed
        /// amount is split across lines in proportion to each line's headroom above its min price,
        /// or its full amount when it has no min price. Each share is capped at that headroom. The
        /// last line takes the remainder, also capped. For example, a discount of 100 with
        /// headrooms of 300 and 100 gives 75 and then min(100, 25) = 25. These discounts bypass
        /// CreateDiscount.
        /// </summary>
        private void AddDiscountOnReceipt(IList<PurchaseProduct> products, PurchaseBenefit discountBenefit, List<ProductDiscount>[] discounts)
        {
            if (discountBenefit.Discount.AmountType == AmountType.Const)
            {
                double[] diffsWithMinPrice = products
                    .Select(p =>
                    {
                        if (!p.MinPrice.HasValue)
                        {
                            return p.Amount;
                        }

                        return p.Amount - p.MinPrice.Value * p.Quantity;
                    })
                    .ToArray();
                double totalAmount = diffsWithMinPrice.Sum();
                double discountRest = discountBenefit.Discount.Amount;
                for (int i = 0; i < products.Count - 1; i++)
                {
                    double diff = diffsWithMinPrice[i];
                    double p = diff / totalAmount;
                    var discount = new ProductDiscount(discountBenefit, Math.Min(diff, discountBenefit.Discount.Amount * p));
                    discounts[i].Add(discount);
                    // Subtracts the value after conversion to Money, so the remainder reflects
                    // what was actually recorded.
                    discountRest -= (double)discount.Discount;
                }

                discounts.Last().Add(new ProductDiscount(discountBenefit, Math.Min(diffsWithMinPrice.Last(), discountRest)));
            }
        }

        /// <summary>
        /// Every line gets either the percent of its amount or the constant per-unit amount times
        /// its quantity.
        /// </summary>
        private void AddDiscountOnPurchase(IList<PurchaseProduct> products, PurchaseBenefit discountBenefit, List<ProductDiscount>[] discounts)
        {
            if (discountBenefit.Discount.AmountType == AmountType.Percent)
            {
                for (int i = 0; i < products.Count; i++)
                {
                    var p = products[i];
                    discounts[i].Add(CreateDiscount(discountBenefit, discountBenefit.Discount.Amount, AmountType.Percent, p, p.Quantity));
                }
            }
            else
            {
                for (int i = 0; i < products.Count; i++)
                {
                    var p = products[i];
                    discounts[i].Add(CreateDiscount(discountBenefit, discountBenefit.Discount.Amount * p.Quantity, AmountType.Const, p, p.Quantity));
                }
            }
        }

        /// <summary>
        /// allowBonusPaymentPercents is index-aligned with products, and each line's cap is its
        /// amount times its percent / 100. Lines are sorted by cap, largest first, before the bonus
        /// is split. When every cap is zero, nothing is added.
        /// </summary>
        public void DistributeBonus(IList<PurchaseProduct> products, double bonusToPay, double[] allowBonusPaymentPercents)
        {
            Span<AvailableDiscountWithIndex> availableDiscountsWithIndex = stackalloc AvailableDiscountWithIndex[products.Count];
            double totalAvailableDiscount = 0;
            for (int i = 0; i < products.Count; i++)
            {
                double availableDiscount = products[i].Amount * allowBonusPaymentPercents[i] / 100;
                availableDiscountsWithIndex[i].Index = i;
                availableDiscountsWithIndex[i].AvailableDiscount = availableDiscount;
                totalAvailableDiscount += availableDiscount;
            }

            if (totalAvailableDiscount > 0)
            {
                SortByAmount(availableDiscountsWithIndex);

                AddBonusDiscounts(products, bonusToPay, availableDiscountsWithIndex, totalAvailableDiscount);
            }
        }

        /// <summary>
        /// The bonus is first clamped to the total cap. Every line except the last in sorted order
        /// gets a proportional share, and the last gets the remainder, capped at its own cap. For
        /// example, a bonus of 25 with caps of 50 and 50 gives 12.5, floored to 12, and then
        /// min(13, 50) = 13.
        /// </summary>
        private void AddBonusDiscounts(
            IList<PurchaseProduct> products,
            double bonusToPay,
            Span<AvailableDiscountWithIndex> availableDiscountsWithIndex,
            double totalAvailableDiscount)
        {
            if (bonusToPay > totalAvailableDiscount)
            {
                bonusToPay = totalAvailableDiscount;
            }

            double totalAdded = 0;
            for (int i = 0; i < products.Count; i++)
            {
                double availableDiscount = availableDiscountsWithIndex[i].AvailableDiscount;
                int index = availableDiscountsWithIndex[i].Index;
                double bonusDiscount;
                if (i == products.Count - 1)
                {
                    //last item
                    bonusDiscount = Math.Min(bonusToPay - totalAdded, availableDiscount);
                }
                else
                {
                    bonusDiscount = bonusToPay * availableDiscount / totalAvailableDiscount;
                }

                // A zero share is recorded only for a line whose own amount is zero; && binds
                // tighter than ||.
                if (bonusDiscount > 0 || bonusDiscount == 0 && products[index].Amount == 0)
                {
                    // Rounding to 2 decimals before flooring turns a value like 12.999999999 from
                    // the division into 13 rather than 12.
                    bonusDiscount = Math.Round(bonusDiscount, 2);
                    bonusDiscount = Math.Floor(bonusDiscount);

                    AddSpentBonusDiscount(products[index], bonusDiscount);

                    totalAdded += bonusDiscount;
                }
            }
        }

        private static void SortByAmount(Span<AvailableDiscountWithIndex> amountsWithIndex)
        {
            BubbleSort(amountsWithIndex, AmountComparer);
        }

        /// <summary>
        /// Returns positive when x has the smaller cap, which yields descending order.
        /// </summary>
        private static int AmountComparer(AvailableDiscountWithIndex x, AvailableDiscountWithIndex y)
        {
            if (x.AvailableDiscount < y.AvailableDiscount)
            {
                return 1;
            }

            if (x.AvailableDiscount > y.AvailableDiscount)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Repeats passes that swap adjacent out-of-order pairs until a pass makes no swap. Equal
        /// elements are never swapped, so lines with equal caps keep their index order.
        /// </summary>
        private static void BubbleSort<T>(Span<T> list, Comparison<T> comparer)
        {
            var flag = true;
            while (flag)
            {
                flag = false;
                for (var i = 0; i < list.Length - 1; i++)
                {
                    var first = list[i];
                    var second = list[i + 1];
                    if (comparer(first, second) > 0)
                    {
                        list[i] = second;
                        list[i + 1] = first;
                        flag = true;
                    }
                }
            }
        }

        private void AddSpentBonusDiscount(PurchaseProduct product, double bonusDiscount)
        {
            // Spent-bonus discounts carry no benefit, only the amount and the SpentBonus type.
            product.Discounts.Add(new ProductDiscount(bonusDiscount, DiscountType.SpentBonus));
        }

        /// <summary>
        /// A Const amount is capped at the line amount, and a Percent amount is taken as a
        /// percentage of the line amount. With a min price, the result is also capped at (Price −
        /// MinPrice) × quantity, where quantity is the number of discounted units. For example, a
        /// price of 100, a min price of 80 and 2 units give a cap of 40.
        /// </summary>
        private ProductDiscount CreateDiscount(PurchaseBenefit benefit, double amount, AmountType amountType, PurchaseProduct product, double quantity)
        {
            double discountAmount;
            if (amountType == AmountType.Const)
            {
                discountAmount = Math.Min(amount, product.Amount);
            }
            else
            {
                discountAmount = amount * product.Amount / 100;
            }

            if (product.MinPrice != null)
            {
                discountAmount = Math.Min(discountAmount, (product.Price - product.MinPrice.Value) * quantity);
            }

            return new ProductDiscount(benefit, discountAmount);
        }

        /// <summary>
        /// Builds new lines whose amount is the original amount minus the summed discounts, with
        /// the unit price derived from that remainder over the quantity. Index, product, paid
        /// bonuses and min price are carried over.
        /// </summary>
        private IList<PurchaseProduct> CreatePurchaseProductListWithDiscounts(IList<PurchaseProduct> purchaseProducts, List<ProductDiscount>[] discounts)
        {
            var list = new List<PurchaseProduct>(purchaseProducts.Count);
            for (var i = 0; i < purchaseProducts.Count; i++)
            {
                PurchaseProduct product = purchaseProducts[i];

                var amountAfterDiscounts = product.Amount - discounts[i].Sum(d => (double)d.Discount);

                list.Add(new PurchaseProduct(
                    product.Index,
                    product.Product,
                    amountAfterDiscounts / product.Quantity,
                    product.Quantity,
                    amountAfterDiscounts,
                    product.PaidBonusesAmount,
                    product.MinPrice));
            }

            return list;
        }

        /// <summary>
        /// On the first call, result takes the added array itself, so later AddRange calls extend
        /// those same lists.
        /// </summary>
        private void AddDiscountsList(ref List<ProductDiscount>[] result, List<ProductDiscount>[] addedDiscounts)
        {
            if (result == null)
            {
                result = addedDiscounts;
            }
            else
            {
                for (int i = 0; i < result.Length; i++)
                {
                    result[i].AddRange(addedDiscounts[i]);
                }
            }
        }

        /// <summary>
        /// One unit of a purchase line; Amount is the per-unit share of the line amount.
        /// </summary>
        public class PlainListItem : ITargetProduct
        {
            public PurchaseProduct PurchaseProduct { get; set; }

            public double Amount { get; set; }

            public Product Product => PurchaseProduct.Product;
        }

        /// <summary>
        /// Gift grouping. Items holds all units in the set, GiftAmount is the gift value spread
        /// over them, and Added counts gift units that also meet the main condition (used only by
        /// the quantity path).
        /// </summary>
        public class Set
        {
            public HashSet<PlainListItem> Items { get; set; } = new HashSet<PlainListItem>(2);
            public double GiftAmount { get; set; }
            public int Added { get; set; }
        }
    }
}
