/*
 * Turns promo launch and stop integration events into stored promotions and refreshes the cached
 * promo groups of the workspace. On launch, the handler picks the promotion id and maps each part
 * of the event into domain objects: the validity period, shops, shop and contact segments,
 * benefits with their conditions, promo code pools, payment forms and delivery methods. Referenced
 * entities are loaded from the storage along the way. It then either relaunches the stored
 * promotion or adds a new one. Both handlers save first and evict the cached promo groups
 * afterwards, and a stop for an unknown promotion changes nothing.
 */
using System;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Common.Events;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Talneren.Loyalty.IntegrationEvents.Promo.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.IntegrationEvents.Promo.FixedPriceBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Promo = Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Promotion
{
    public class PromotionEventHandler :
        IIntegrationEventHandler<PromoLaunchedEvent>,
        IIntegrationEventHandler<PromoStoppedEvent>
    {
        /// <summary>
        /// Source of the referenced entities (shops, segments, pools, bonus types, price lists) and
        /// the store the promotions are written to; nothing is committed until SaveChanges.
        /// </summary>
        private readonly IStorage _storage;
        /// <summary>
        /// Shared cache holding one CancellationTokenSource per workspace, under the key that
        /// ForgetPromoGroups builds.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        public PromotionEventHandler(IStorage storage, IMemoryCache memoryCache)
        {
            _storage = storage;
            _memoryCache = memoryCache;
        }

        public void Handle(PromoLaunchedEvent @event)
        {
            // A non-empty RecordId wins and an empty Guid falls back to PromoId. The stop handler
            // uses the same rule, so a launch and a stop of one promo reach the same stored
            // promotion.
            var promotionId = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoId;
            var validityPeriod = new PromoValidityPeriod(@event.ValidityPeriod.StartDate,
                @event.ValidityPeriod.FinishDate,
                @event.ValidityPeriod.DayOfWeeks,
                @event.ValidityPeriod.StartTime,
                @event.ValidityPeriod.FinishTime
                );
            // All mapping runs before the lookup and the save. A mapping that throws, such as an
            // unknown benefit or target type, therefore ends the launch with nothing saved.
            var shopSegments = CreateShopSegments(@event.ShopSegments);
            var shops = CreateShops(@event.Shops);
            var contactSegments = CreateContactSegments(@event.ContactSegments);
            var purchaseBenefits = CreatePurchaseBenefits(@event.Benefits);
            var promoCodePools = CreatePromoCodePools(@event.PromoCodePools);
            var paymentForms = CreatePaymentForms(@event.PaymentForms);
            var deliveryMethods = CreateDeliveryMethods(@event.DeliveryMethods);

            // An existing promotion is relaunched with the new settings through Launch and keeps
            // its identity, while an unknown id leads to a new promotion being added.
            var promotion = _storage.Promotion.Find(promotionId);
            if (promotion != null)
            {
                promotion.Launch(
                    @event.PromoGroupId,
                    @event.Name,
                    @event.Description,
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegments,
                    @event.Priority,
                    purchaseBenefits,
                    promoCodePools,
                    paymentForms,
                    deliveryMethods
                );
            }
            else
            {
                promotion = new Domain.Promotion(promotionId,
                    @event.PromoGroupId,
                    @event.Name, 
                    @event.Description, 
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegments, 
                    @event.Priority, 
                    purchaseBenefits, 
                    promoCodePools, 
                    paymentForms, 
                    deliveryMethods
                    );
                _storage.Promotion.Add(promotion);
            }
            // Saving comes before the eviction, so a calculation that reloads promo groups after
            // the eviction reads the committed promotion.
            _storage.SaveChanges();
            ForgetPromoGroups();
        }

        /// <summary>
        /// Ids with no stored shop are left out without error. The first ToList runs the filter
        /// against storage, and the wrapping in ShopInPromotion happens in memory afterwards.
        /// </summary>
        private IList<ShopInPromotion> CreateShops(Guid[] shopIds)
        {
            return _storage.Shop
                .Where(s => shopIds.Contains(s.Id))
                .ToList()
                .Select(s => new ShopInPromotion(s))
                .ToList();
        }

        /// <summary>
        /// Each value is converted by its numeric value, so the event enum and the domain enum must
        /// keep matching numbers.
        /// </summary>
        private static IList<Domain.PaymentForm> CreatePaymentForms(IList<Talneren.Loyalty.IntegrationEvents.Purchase.PaymentForm> paymentForms)
        {
            return paymentForms.Select(p => (Domain.PaymentForm)p).ToList();
        }
        /// <summary>
        /// A null list gives null here, not an empty list; each value is cast by number as with
        /// payment forms.
        /// </summary>
        private static IList<Domain.DeliveryMethod> CreateDeliveryMethods(IList<Talneren.Loyalty.IntegrationEvents.Purchase.DeliveryMethod> deliveryMethods)
        {
            return deliveryMethods?.Select(p => (Domain.DeliveryMethod)p).ToList();
        }

        /// <summary>
        /// A null or empty id list returns an empty list without querying storage; other ids are
        /// matched like shops, and unknown ones are left out.
        /// </summary>
        private IList<PromoCodePoolInPromotion> CreatePromoCodePools(Guid[] poolIds)
        {
            if (poolIds == null || poolIds.Length == 0)
            {
                return new List<PromoCodePoolInPromotion>();
            }
            return _storage.PromoCodePool
                .Where(s => poolIds.Contains(s.Id))
                .ToList()
                .Select(s => new PromoCodePoolInPromotion(s))
                .ToList();
        }

        /// <summary>
        /// Same pattern as CreateShops: only segments found in storage are included, each wrapped
        /// for the promotion.
        /// </summary>
        private IList<ShopSegmentInPromotion> CreateShopSegments(Guid[] segmentIds)
        {
            return _storage.ShopSegment
                .Where(s => segmentIds.Contains(s.Id))
                .ToList()
                .Select(s => new ShopSegmentInPromotion(s))
                .ToList();
        }

        /// <summary>
        /// Same pattern as CreateShops, for contact segments; unknown ids are left out.
        /// </summary>
        private IList<ContactSegmentInPromotion> CreateContactSegments(Guid[] segmentIds)
        {
            return _storage.ContactSegment
                .Where(s => segmentIds.Contains(s.Id))
                .ToList()
                .Select(s => new ContactSegmentInPromotion(s))
                .ToList();
        }

        public void Handle(PromoStoppedEvent @event)
        {
            // Same id choice as in the launch handler: RecordId when non-empty, otherwise PromoId.
            var promotion = _storage.Promotion.Find(@event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoId);
            // For an unknown promotion nothing is saved and the cache is left as it is.
            if (promotion != null)
            {
                promotion.Stop();
                _storage.SaveChanges();
                ForgetPromoGroups();
            }
        }

        /// <summary>
        /// Evicts the workspace's cached promo groups, also those that a calculation loaded before this change and caches after it.
        /// </summary>
        private void ForgetPromoGroups()
        {
            // The key includes the workspace id, so cached promo groups of other workspaces are
            // not touched.
            var key = $"PromoGroups_{_storage.WorkspaceId}_Changes";
            // Cancel comes before Remove, because removing the entry alone would leave items tied
            // to the old token alive. When no source is cached, Get yields null and only the
            // Remove runs.
            _memoryCache.Get<CancellationTokenSource>(key)?.Cancel();
            // Dropping the cancelled source keeps it from being found again under this key.
            _memoryCache.Remove(key);
        }

        private IList<PurchaseBenefit> CreatePurchaseBenefits(PurchaseBenefitDto[] purchaseBenefits)
        {
            // Builds one PurchaseBenefit per DTO, in input order, and attaches the conditions of
            // that DTO whatever the benefit type.
            var result = new List<PurchaseBenefit>(purchaseBenefits.Length);
            foreach (var benefit in purchaseBenefits)
            {
                var conditions = CreateConditions(benefit.BenefitConditions);
                PurchaseBenefit purchaseBenefit;
                switch (benefit.Type)
                {
                    case Promo.BenefitType.Discount:
                        purchaseBenefit = new PurchaseBenefit(CreateDiscount(benefit.Discount), conditions);
                        break;
                    case Promo.BenefitType.ChargeBonus:
                        purchaseBenefit = new PurchaseBenefit(CreateChargeBonus(benefit.ChargeBonus), conditions);
                        break;
                    case Promo.BenefitType.AllowBonusPayment:
                        purchaseBenefit = new PurchaseBenefit(
                            CreateAllowBonusPayment(benefit.AllowBonusPayment), conditions);
                        break;
                    case Promo.BenefitType.FixedPrice:
                        purchaseBenefit = new PurchaseBenefit(
                            CreateFixedPrice(benefit.FixedPrice), conditions);
                        break;
                    default:
                        // A benefit type outside the four handled cases throws, which abandons the
                        // whole launch before any save.
                        throw new ArgumentOutOfRangeException();
                }

                result.Add(purchaseBenefit);
            }

            return result;
        }

        /// <summary>
        /// Null conditions become an empty list. ForSegment conditions get the product segment
        /// looked up by SegmentId, and any other target type builds the condition without a
        /// segment. ConditionType is cast by its numeric value.
        /// </summary>
        private IList<BenefitCondition> CreateConditions(BenefitConditionDto[] benefitConditions)
        {
            if (benefitConditions == null)
            {
                return new List<BenefitCondition>();
            }
            return benefitConditions.Select(c =>
            {
                return c.TargetType == Promo.TargetType.ForSegment
                    ? new BenefitCondition((Domain.Benefits.Conditions.ConditionType)c.Type, GetProductSegment(c.SegmentId), c.AmountFrom, c.AmountTo)
                    : new BenefitCondition((Domain.Benefits.Conditions.ConditionType)c.Type, c.AmountFrom, c.AmountTo);
            }).ToList();
        }

        private Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams CreateAllowBonusPayment(
            AllowBonusPaymentDto allowBonusPaymentDto)
        {
            var bonusType = _storage.BonusType.Find(allowBonusPaymentDto.BonusType);
            // ForPurchase builds the params from the bonus type and the amount range only.
            // ForSegment also passes the product segment found by ProductSegmentId, and any other
            // target type throws.
            switch (allowBonusPaymentDto.TargetType)
            {
                case Promo.TargetType.ForPurchase:
                    return new Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams(bonusType,
                        allowBonusPaymentDto.AmountFrom,
                        allowBonusPaymentDto.AmountTo);
                case Promo.TargetType.ForSegment:
                    return new Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams(bonusType,
                        allowBonusPaymentDto.AmountFrom,
                        allowBonusPaymentDto.AmountTo,
                        GetProductSegment(allowBonusPaymentDto.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain.Benefits.ChargeBonusBenefit.ChargeBonus CreateChargeBonus(ChargeBonusDto chargeBonusDto)
        {
            // Starts as null. A ValidityType outside Date, Period and Now leaves it null, because
            // the switch has no default.
            BonusActivation activation = null;
            if (chargeBonusDto.Activation != null)
            {
                switch ((ActivateType)chargeBonusDto.Activation.ValidityType)
                {
                    case ActivateType.Date:
                        activation = BonusActivation.FromDate(chargeBonusDto.Activation.Date);
                        break;
                    case ActivateType.Period:
                        activation = BonusActivation.ThroughPeriod(
                            new Period((Domain.Benefits.ChargeBonusBenefit.PeriodType)chargeBonusDto.Activation.PeriodType, chargeBonusDto.Activation.Period),
                            (Domain.Benefits.ChargeBonusBenefit.DateType)chargeBonusDto.Activation.DateType);
                        break;
                    case ActivateType.Now:
                        activation = BonusActivation.Now((Domain.Benefits.ChargeBonusBenefit.DateType)chargeBonusDto.Activation.DateType);
                        break;
                }
            }
            else
            {
                // With no activation in the DTO, the bonus activates at once, relative to the
                // purchase date.
                activation = BonusActivation.Now(Domain.Benefits.ChargeBonusBenefit.DateType.Purchase);
            }

            BonusExpiration expiration;
            if (chargeBonusDto.Expiration != null)
            {
                // The date and the period are both passed whatever ValidityType says, and the enum
                // values are cast by number.
                expiration = new BonusExpiration((ExpireType)chargeBonusDto.Expiration.ValidityType,
                    chargeBonusDto.Expiration.Date,
                    new Period((Domain.Benefits.ChargeBonusBenefit.PeriodType)chargeBonusDto.Expiration.PeriodType, chargeBonusDto.Expiration.Period));
            }
            else
            {
                // With no expiration in the DTO, the bonus never expires.
                expiration = BonusExpiration.NoExpire();
            }

            var bonusType = _storage.BonusType.Find(chargeBonusDto.Type);
            // Percent pairs the amount with a PercentCharge and Const pairs it with a ConstCharge;
            // any other amount type throws after activation and expiration are already built.
            switch (chargeBonusDto.AmountType)
            {
                case Promo.AmountType.Percent:
                    return new Domain.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreatePercentCharge(chargeBonusDto.PercentCharge), activation, expiration);
                case Promo.AmountType.Const:
                    return new Domain.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreateConstCharge(chargeBonusDto.ConstCharge), activation, expiration);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Domain.Benefits.ChargeBonusBenefit.ConstCharge CreateConstCharge(ConstChargeDto constCharge)
        {
            // The charge type is cast by its numeric value into SetUsingType.
            return new Domain.Benefits.ChargeBonusBenefit.ConstCharge((Domain.Benefits.SetUsingType)constCharge.Type);
        }

        private Domain.Benefits.ChargeBonusBenefit.PercentCharge CreatePercentCharge(PercentChargeDto percentCharge)
        {
            // ForPurchase builds a charge without a segment, ForSegment passes the product segment
            // looked up by id, and any other type throws.
            switch (percentCharge.Type)
            {
                case Promo.TargetType.ForPurchase:
                    return new Domain.Benefits.ChargeBonusBenefit.PercentCharge();
                case Promo.TargetType.ForSegment:
                    return new Domain.Benefits.ChargeBonusBenefit.PercentCharge(GetProductSegment(percentCharge.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain.Benefits.DiscountBenefit.Discount CreateDiscount(DiscountDto discountDto)
        {
            // Both branches pass the same amount, quantity, gift distribution and set using
            // values; only ForSegment adds the product segment, and any other type throws.
            switch (discountDto.Type)
            {
                case Promo.TargetType.ForPurchase:
                    return new Domain.Benefits.DiscountBenefit.Discount(discountDto.Amount, (Domain.Benefits.AmountType)discountDto.AmountType,
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount, (Domain.Benefits.SetUsingType)discountDto.SetUsingType);
                case Promo.TargetType.ForSegment:
                    return new Domain.Benefits.DiscountBenefit.Discount(discountDto.Amount, (Domain.Benefits.AmountType)discountDto.AmountType,
                        GetProductSegment(discountDto.ProductSegmentId),
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount, (Domain.Benefits.SetUsingType)discountDto.SetUsingType);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain.Benefits.FixedPriceBenefit.FixedPrice CreateFixedPrice(FixedPriceDto fixedPriceDto)
        {
            // Const takes the amount from the DTO and FromPriceList takes the price list looked up
            // by id. Both need the product segment, and any other type throws.
            switch (fixedPriceDto.Type)
            {
                case FixedPriceType.Const:
                    return new Domain.Benefits.FixedPriceBenefit.FixedPrice(fixedPriceDto.Amount,
                        GetProductSegment(fixedPriceDto.ProductSegmentId));
                case FixedPriceType.FromPriceList:
                    return new Domain.Benefits.FixedPriceBenefit.FixedPrice(GetPriceList(fixedPriceDto.PriceListId),
                        GetProductSegment(fixedPriceDto.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Single lookup shared by every segment-targeted benefit, charge and condition above.
        /// </summary>
        private Domain.ProductSegment GetProductSegment(Guid productSegmentId)
        {
            return _storage.ProductSegment.Find(productSegmentId);
        }

        private Domain.PriceList GetPriceList(Guid priceListId)
        {
            return _storage.PriceList.Find(priceListId);
        }
    }
}
