/*
 * Builds, for one purchase, the tree of promotion groups holding only the promotions that qualify
 * for it, and can attach such a tree back to the data context. GetRootPromoGroup loads the
 * workspace's groups with their active promotions, possibly from the memory cache, and takes the
 * parentless group as root. InitRoot then walks down the hierarchy and filters each group's
 * promotions by period, payment form, delivery method, shop, contact, promo code and benefits.
 * These checks look up segments, price lists and bonus types through the injected storages.
 * Surviving promotions and child groups become each group's Nodes, while the benefit checks also
 * fill the result's possible discounts and the recheck store.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Interfaces;
using Talneren.Loyalty.Processing.Domain.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static Talneren.Loyalty.Processing.Domain.Benefits.Conditions.ConditionType;
using static Talneren.Loyalty.Processing.Domain.Benefits.TargetType;
using static Talneren.Loyalty.Processing.Domain.Services.CalculateReCheckerStore;

namespace Talneren.Loyalty.Processing.Storage
{
    public class PromotionStorage : IPromotionStorage
    {
        private readonly IStorage _storage;
        private readonly IMemoryCache _memoryCache;
        private readonly IContactSegmentStorage _contactSegmentStorage;
        private readonly IContactInSegmentStorage _contactInSegmentStorage;
        private readonly IProductInSegmentStorage _productInSegmentStorage;
        private readonly IProductSegmentStorage _productSegmentStorage;
        private readonly IPriceListStorage _priceListStorage;
        private readonly IProductPriceStorage _productPriceStorage;
        private readonly IShopSegmentStorage _shopSegmentStorage;
        private readonly IBonusTypeStorage _bonusTypeStorage;
        /// <summary>
        /// Receives, under the OneByOne rule, the purchase-level amount range of discount
        /// conditions, keyed by purchase id and promotion id.
        /// </summary>
        private readonly CalculateReCheckerStore _calculateReCheckerStore;

        public PromotionStorage(
            IStorage storage, IMemoryCache memoryCache, 
            IContactSegmentStorage contactSegmentStorage,
            IContactInSegmentStorage contactInSegmentStorage,
            IProductInSegmentStorage productInSegmentStorage,
            IProductSegmentStorage productSegmentStorage,
            IPriceListStorage priceListStorage,
            IProductPriceStorage productPriceStorage,
            IShopSegmentStorage shopSegmentStorage,
            IBonusTypeStorage bonusTypeStorage, 
            CalculateReCheckerStore calculateReCheckerStore)
        {
            _storage = storage;
            _memoryCache = memoryCache;
            _contactSegmentStorage = contactSegmentStorage;
            _contactInSegmentStorage = contactInSegmentStorage;
            _productInSegmentStorage = productInSegmentStorage;
            _productSegmentStorage = productSegmentStorage;
            _priceListStorage = priceListStorage;
            _productPriceStorage = productPriceStorage;
            _shopSegmentStorage = shopSegmentStorage;
            _bonusTypeStorage = bonusTypeStorage;
            _calculateReCheckerStore = calculateReCheckerStore;
        }

        /// <summary>
        /// Returns the workspace's groups, each with only its active promotions, read without
        /// change tracking. The entry is cached only after a miss with a non-empty result and
        /// confirmed false, and it lasts two minutes or until the companion "_Changes" token source
        /// is cancelled. A hit with confirmed true evicts the entry but still returns the cached
        /// list, so the next call reads the database again. A miss with confirmed true reads the
        /// database and leaves the cache empty.
        /// </summary>
        private IList<PromoGroup> GetPromoGroups(bool confirmed = true)
        {
            var key = $"PromoGroups_{_storage.WorkspaceId}";
            var result = _memoryCache.Get<IList<PromoGroup>>(key);

            if (result == null)
            {
                // The token source is kept under its own key, so cancelling it expires the group
                // entry registered with its token below.
                var changes = _memoryCache.GetOrCreate(key + "_Changes", _ => new CancellationTokenSource());
                result = _storage.PromoGroup.AsNoTracking()
                    .Include(g => g.Promotions.Where(p => p.IsActive)).ToList();

                if (result.Count > 0 && !confirmed)
                {
                    _memoryCache.Set(key, result, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(2),
                        ExpirationTokens = { new CancellationChangeToken(changes.Token) }
                    });
                }
            }
            else if (confirmed)
            {
                _memoryCache.Remove(key);
            }

            return result;
        }

        /// <summary>
        /// Passes confirmed false by default, so a miss caches the loaded groups, unlike the
        /// default of GetPromoGroups itself.
        /// </summary>
        public PromoGroupWithActiveBenefits GetRootPromoGroup(Purchase purchase, bool confirmed = false)
        {
            var groups = GetPromoGroups(confirmed);
            var activeBenefits = new PromoGroupWithActiveBenefits();
            // Only the first group without a parent is used as the root, and parentless groups
            // after it are never visited.
            var root = groups.FirstOrDefault(g => g.ParentGroupId == null);

            // With no stored root, PromoGroup.Root is returned as is and InitRoot is skipped, so
            // AppliedPromoCodes and PossibleDiscounts stay as newly constructed.
            if (root == null)
            {
                activeBenefits.Root = PromoGroup.Root;
                return activeBenefits;
            }

            activeBenefits.Root = root;
            InitRoot(root, purchase, groups, activeBenefits);

            return activeBenefits;
        }

        /// <summary>
        /// Fills root.Nodes depth first: each child group is initialised before it is added, then
        /// root's own promotions are filtered for the purchase. The groups list is scanned once per
        /// group, so the work grows with the square of the group count. Nodes and benefit lists are
        /// written onto the objects returned by GetPromoGroups, which may be the instances held in
        /// the memory cache.
        /// </summary>
        private void InitRoot(PromoGroup root, Purchase purchase, IList<PromoGroup> groups, PromoGroupWithActiveBenefits activeBenefits)
        {
            var childrenGroups = groups.Where(g => g.ParentGroupId == root.Id).ToList();
            var children = new List<IPromoNode>(6);

            foreach (var g in childrenGroups)
            {
                InitRoot(g, purchase, groups, activeBenefits);
                children.Add(g);
            }

            foreach (var promo in root.Promotions)
            {
                // The checks short-circuit in this order, so the segment and benefit lookups run
                // only for promotions that passed the earlier checks.
                if (ForPeriod(promo, purchase.Date) &&
                    ForPaymentForm(promo, purchase.PaymentForm) &&
                    ForDeliveryMethod(promo, purchase.DeliveryMethod) &&
                    ForShop(promo, purchase.Shop) &&
                    ForContact(promo, purchase.Contact) &&
                    ForPromoCodes(promo, purchase.PromoCodes, activeBenefits.AppliedPromoCodes) &&
                    CanApplyBenefits(promo, purchase, activeBenefits.PossibleDiscounts, root.DiscountRule))
                {
                    children.Add(promo);
                }
            }

            // OrderByDescending is stable, so nodes of equal Priority keep insertion order, with
            // child groups first and then promotions as listed. Example: group 5, promo 5 and
            // promo 8 end up as promo 8, group 5, promo 5.
            root.Nodes = children.OrderByDescending(n => n.Priority).ToList();
        }

        /// <summary>
        /// A fixed-price benefit without a product segment id never applies. Otherwise the segment
        /// is loaded onto the benefit, and so is the price list when one is set. FixedPrice then
        /// decides, using the product-in-segment and product price lookups.
        /// </summary>
        private bool CheckAppliedFixedPriceBenefit(PurchaseBenefit benefit, Purchase purchase)
        {
            if (!benefit.FixedPrice.SegmentId.HasValue)
            {
                return false;
            }

            benefit.FixedPrice.Segment = _productSegmentStorage.GetById(benefit.FixedPrice.SegmentId.Value);

            if (benefit.FixedPrice.PriceListId.HasValue)
            {
                benefit.FixedPrice.PriceList = _priceListStorage.GetById(benefit.FixedPrice.PriceListId.Value);
            }

            return benefit.FixedPrice.CanApplyForPurchase(purchase, _productInSegmentStorage, _productPriceStorage);
        }

        /// <summary>
        /// A promotion without benefits always qualifies. Otherwise each benefit whose conditions
        /// the purchase satisfies is checked by type, and the promotion qualifies when at least one
        /// benefit passes. In that case its benefit list is replaced by just the passing benefits,
        /// so later readers see only those.
        /// </summary>
        private bool CanApplyBenefits(Promotion promotion, Purchase purchase, IList<PurchaseBenefit> possibleDiscountBenefits, DiscountRule discountRule)
        {
            if (promotion.Benefits.Count == 0)
            {
                return true;
            }

            var appliedBenefits = new List<PurchaseBenefit>(2);
            bool applied = false;

            foreach (var benefit in promotion.Benefits)
            {
                // Condition segments are loaded first so the condition check below finds them on
                // the benefit.
                LoadConditionSegments(benefit);

                if (purchase.SatisfiesAllConditions(benefit, _productInSegmentStorage))
                {
                    switch (benefit.Type)
                    {
                        case BenefitType.Discount:
                            LoadDiscountSegment(benefit);

                            if (benefit.Discount.CanApplyForPurchase(purchase, _productInSegmentStorage))
                            {
                                appliedBenefits.Add(benefit);
                                applied = true;
                            }

                            // Under MaximumProfit, each discount whose conditions hold goes into
                            // the shared list, whether or not CanApplyForPurchase accepted it.
                            if (discountRule == DiscountRule.MaximumProfit)
                            {
                                possibleDiscountBenefits.Add(benefit);
                            }

                            if (discountRule == DiscountRule.OneByOne)
                            {
                                // Under OneByOne, the AmountFrom and AmountTo of the first
                                // purchase-level Amount condition are stored for this purchase and
                                // promotion. A discount without such a condition records nothing.
                                if (benefit.Conditions.Any(c => c.TargetType == TargetType.ForPurchase && c.Type == Amount))
                                {
                                    var condition = benefit.Conditions.FirstOrDefault(c => c.TargetType == TargetType.ForPurchase && c.Type == Amount);

                                    _calculateReCheckerStore.AddItem(purchase.Id, promotion.Id, new ReCheckerItem
                                    { 
                                        AmountFrom = condition.AmountFrom,
                                        AmountTo = condition.AmountTo
                                    });
                                }
                            }

                            break;
                        case BenefitType.ChargeBonus:
                            LoadChargeBonusRelatedObjects(benefit);

                            if (benefit.ChargeBonus.CanApplyForPurchase(purchase, _productInSegmentStorage))
                            {
                                appliedBenefits.Add(benefit);
                                applied = true;
                            }
                            break;
                        // Bonus payment permission needs no further check once its conditions
                        // hold.
                        case BenefitType.AllowBonusPayment:
                            LoadAllowBonusPaymentRelatedObjects(benefit);
                            appliedBenefits.Add(benefit);
                            applied = true;
                            break;
                        case BenefitType.FixedPrice:
                            if (CheckAppliedFixedPriceBenefit(benefit, purchase))
                            {
                                appliedBenefits.Add(benefit);
                                applied = true;
                            }
                            break;
                    }
                }
            }

            // When nothing passed, the benefit list is left untouched and InitRoot leaves the
            // promotion out.
            if (applied)
            {
                promotion.SetBenefits(appliedBenefits);
            }

            return applied;
        }

        /// <summary>
        /// Loads the bonus type when its id is set. The product segment is loaded only for
        /// segment-targeted parameters that carry an id, and missing ids leave the related objects
        /// as they were.
        /// </summary>
        private void LoadAllowBonusPaymentRelatedObjects(PurchaseBenefit benefit)
        {
            if (benefit.AllowBonusPaymentParams.BonusTypeId.HasValue)
            {
                benefit.AllowBonusPaymentParams.BonusType = _bonusTypeStorage.GetById(benefit.AllowBonusPaymentParams.BonusTypeId.Value);
            }

            if (benefit.AllowBonusPaymentParams.TargetType == ForSegment)
            {
                if (benefit.AllowBonusPaymentParams.ProductSegmentId.HasValue)
                {
                    benefit.AllowBonusPaymentParams.ProductSegment = _productSegmentStorage.GetById(benefit.AllowBonusPaymentParams.ProductSegmentId.Value);
                }
            }
        }

        /// <summary>
        /// The bonus type is loaded whenever its id is set, but the product segment is read only
        /// for percent charges that carry a segment id.
        /// </summary>
        private void LoadChargeBonusRelatedObjects(PurchaseBenefit benefit)
        {
            if (benefit.ChargeBonus.BonusTypeId.HasValue)
            {
                benefit.ChargeBonus.BonusType = _bonusTypeStorage.GetById(benefit.ChargeBonus.BonusTypeId.Value);
            }

            if (benefit.ChargeBonus.AmountType == AmountType.Percent)
            {
                if (benefit.ChargeBonus.PercentCharge.ProductSegmentId.HasValue)
                {
                    benefit.ChargeBonus.PercentCharge.ProductSegment =
                        _productSegmentStorage.GetById(benefit.ChargeBonus.PercentCharge.ProductSegmentId.Value);
                }
            }
        }

        /// <summary>
        /// Only segment-targeted discounts with a segment id get their product segment loaded.
        /// </summary>
        private void LoadDiscountSegment(PurchaseBenefit benefit)
        {
            if (benefit.Discount.TargetType == ForSegment)
            {
                if (benefit.Discount.SegmentId.HasValue)
                {
                    benefit.Discount.Segment = _productSegmentStorage.GetById(benefit.Discount.SegmentId.Value);
                }
            }
        }

        /// <summary>
        /// Loads the product segment of every segment-targeted condition that has an id, replacing
        /// any segment already set.
        /// </summary>
        private void LoadConditionSegments(PurchaseBenefit benefit)
        {
            foreach (var condition in benefit.Conditions)
            {
                if (condition.TargetType == ForSegment)
                {
                    if (condition.SegmentId.HasValue)
                    {
                        condition.Segment = _productSegmentStorage.GetById(condition.SegmentId.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Both bounds are inclusive and compare the full date and time.
        /// </summary>
        private bool ForDate(PromoValidityPeriod period, DateTime dateTime)
        {
            return period.StartDate <= dateTime && period.FinishDate >= dateTime;
        }

        private bool ForDayOfWeek(PromoValidityPeriod period, DateTime dateTime)
        {
            // A period that lists no days of the week matches no purchase.
            return period.DaysOfWeek.Contains(dateTime.DayOfWeek);
        }

        /// <summary>
        /// A missing start or finish time leaves that side open. A finish time of zero ticks, which
        /// is midnight, also counts as no upper bound. Example: 09:00 to 18:00 accepts 18:00
        /// exactly and rejects 18:30, while 22:00 to 00:00 accepts 23:30.
        /// </summary>
        private bool ForTime(PromoValidityPeriod period, DateTime dateTime)
        {
            if (period.StartTime.HasValue)
            {
                if (dateTime.TimeOfDay < period.StartTime.Value)
                {
                    return false;
                }
            }

            if (period.FinishTime.HasValue)
            {
                if (period.FinishTime.Value.Ticks > 0)
                {
                    if (dateTime.TimeOfDay > period.FinishTime.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The date range is tested first, then the time of day, then the weekday, and the first
        /// failure stops the check.
        /// </summary>
        private bool ForPeriod(Promotion promotion, DateTime dateTime)
        {
            return ForDate(promotion.ValidityPeriod, dateTime) && ForTime(promotion.ValidityPeriod, dateTime) && ForDayOfWeek(promotion.ValidityPeriod, dateTime);
        }

        /// <summary>
        /// An empty payment form list matches no payment form, and the same holds for delivery
        /// methods below.
        /// </summary>
        private bool ForPaymentForm(Promotion promotion, PaymentForm paymentForm)
        {
            return promotion.PaymentForms.Contains(paymentForm);
        }

        private bool ForDeliveryMethod(Promotion promotion, DeliveryMethod deliveryMethod)
        {
            return promotion.DeliveryMethods.Contains(deliveryMethod);
        }

        /// <summary>
        /// Passes as soon as one contact segment contains the contact. Segment ids that are not
        /// found are skipped, and a promotion with no contact segments never passes.
        /// </summary>
        private bool ForContact(Promotion promotion, Contact contact)
        {
            foreach (var promotionSegment in promotion.ContactSegments)
            {
                var segment = _contactSegmentStorage.GetById(promotionSegment.ContactSegmentId);

                if (segment != null)
                {
                    if (segment.ContainsContact(contact, _contactInSegmentStorage))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Explicit shop links are checked before shop segments, and a match in either one passes.
        /// A promotion with neither shops nor matching segments fails.
        /// </summary>
        private bool ForShop(Promotion promotion, Shop shop)
        {
            if (promotion.Shops.Count > 0 && promotion.Shops.Any(s => s.ShopId == shop.Id))
            {
                return true;
            }

            foreach (var promotionSegment in promotion.ShopSegments)
            {
                var segment = _shopSegmentStorage.GetById(promotionSegment.ShopSegmentId);

                if (segment != null)
                {
                    if (segment.ContainsShop(shop))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Promotions without pools accept every purchase. Otherwise the purchase must carry a code
        /// from one of the pools. Only the first matching code is recorded in appliedPromocodes,
        /// paired with the promotion. Example: with pools A and B and codes from C, then B, then A,
        /// only the B code is recorded.
        /// </summary>
        private bool ForPromoCodes(Promotion promotion, IList<PromoCodeInPurchase> promoCodes,
            IList<AppliedPromoCode> appliedPromocodes)
        {
            if (promotion.PromoCodePools.Count == 0)
            {
                return true;
            }

            if (promotion.PromoCodePools.Count > 0)
            {
                if (promoCodes == null || promoCodes.Count == 0)
                {
                    return false;
                }
            }

            var poolIds = promotion.PromoCodePools.Select(p => p.PoolId).ToList();

            foreach (var promoCode in promoCodes)
            {
                if (poolIds.Contains(promoCode.PromoCode.PoolId))
                {
                    appliedPromocodes.Add(new AppliedPromoCode { PromoCode = promoCode.PromoCode, Promotion = promotion });

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the Nodes tree built by GetRootPromoGroup and attaches each group and promotion to
        /// the context, so EF Core tracks them as Unchanged existing rows. Nodes must be set on the
        /// root and on every nested group, as InitRoot does.
        /// </summary>
        public void AttachRootPromoGroup(PromoGroup root)
        {
            _storage.PromoGroup.Attach(root);

            foreach (var node in root.Nodes)
            {
                if (node is PromoGroup promoGroup)
                {
                    AttachRootPromoGroup(promoGroup);
                    continue;
                }

                if (node is Promotion promo)
                {
                    AttachRootPromo(promo);
                }
            }
        }

        private void AttachRootPromo(Promotion promo)
        {
            _storage.Promotion.Attach(promo);
        }
    }
}
