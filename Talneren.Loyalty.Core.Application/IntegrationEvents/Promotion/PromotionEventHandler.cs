/*
 * Keeps the stored promotions in step with promotion integration events. A launch creates a
 * promotion or relaunches one, a stop or update changes one that exists, and a delete removes one.
 * For a launch, the event's ID arrays and DTOs are turned into domain objects. Each referenced
 * shop, segment, code pool, bonus type, product segment and price list is looked up in the shared
 * storage, and the results go to the promotion's constructor or its Launch method. Every handler
 * writes through the one injected storage and calls SaveChanges only after making its change. The
 * stop, update and delete handlers do nothing when no matching promotion is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Application.ModelExtentions;
using Talneren.Loyalty.Core.DB.Benefits;
using Talneren.Loyalty.Core.DB.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Core.DB.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Core.DB.Benefits.Conditions;
using Talneren.Loyalty.Core.DB.Benefits.DiscountBenefit;
using Talneren.Loyalty.Core.DB.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Core.DB.Enums;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Promo;

namespace Talneren.Loyalty.Core.Application.IntegrationEvents.Promotion
{
    /// <summary>
    /// Implements four event-handler interfaces, so one instance serves launch, stop, update and
    /// delete events for promotions.
    /// </summary>
    public class PromotionEventHandler :
        IIntegrationEventHandler<PromoLaunchedEvent>, IIntegrationEventHandler<PromoStoppedEvent>,
        IIntegrationEventHandler<PromoUpdatedEvent>, IIntegrationEventHandler<PromoDeletedEvent>
    {
        /// <summary>
        /// Holds the promotion set being changed and the reference sets (shops, segments, bonus
        /// types, price lists) that event IDs are resolved against; every handler commits through
        /// its SaveChanges.
        /// </summary>
        private readonly IStorage _storage;

        public PromotionEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Works as an upsert. It builds all the parts first, then relaunches the stored promotion
        /// with them if one exists under the chosen ID, or else creates and adds a new one.
        /// </summary>
        public void Handle(PromoLaunchedEvent @event)
        {
            // RecordId is used unless it is the empty GUID. For example, RecordId = Guid.Empty
            // with PromoId = X gives id X. The stop handler picks its ID the same way, while the
            // update and delete handlers use RecordId alone.
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoId;

            var validityPeriod = new PromoValidityPeriod(
                @event.ValidityPeriod.StartDate,
                @event.ValidityPeriod.FinishDate,
                @event.ValidityPeriod.DayOfWeeks,
                @event.ValidityPeriod.StartTime,
                @event.ValidityPeriod.FinishTime
            );
            // Every child collection is built before the promotion lookup. A benefit, target or
            // amount type that a Create method rejects therefore throws
            // ArgumentOutOfRangeException before any promotion is launched, added or saved.
            var shopSegmentInPromotions = CreateShopSegments(@event.ShopSegments);
            var shops = CreateShops(@event.Shops);
            var contactSegments = CreateContactSegments(@event.ContactSegments);
            var purchaseBenefits = CreatePurchaseBenefits(@event.Benefits);
            var promoCodePools = CreatePromoCodePools(@event.PromoCodePools);
            var paymentForms = CreatePaymentForms(@event.PaymentForms);
            var deliveryMethods = CreateDeliveryMethods(@event.DeliveryMethods);
            var existingPromotion = _storage.Promotion.Find(id);
            if (existingPromotion != null)
            {
                existingPromotion.Launch(
                    @event.PromoGroupId,
                    @event.Name,
                    @event.Description,
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegmentInPromotions,
                    @event.Priority,
                    purchaseBenefits,
                    promoCodePools,
                    paymentForms,
                    deliveryMethods
                );
            }
            else
            {
                // Passes the same parts as the relaunch branch, plus the ID chosen above.
                existingPromotion = new DB.Model.Promotion(id,
                    @event.PromoGroupId,
                    @event.Name,
                    @event.Description,
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegmentInPromotions,
                    @event.Priority,
                    purchaseBenefits,
                    promoCodePools,
                    paymentForms,
                    deliveryMethods);
                // Add only registers the new promotion; it is persisted by the SaveChanges below.
                _storage.Promotion.Add(existingPromotion);
            }

            // A single save covers both branches, so a relaunch and a newly added promotion are
            // committed the same way.
            _storage.SaveChanges();
        }

        /// <summary>
        /// Looks the promotion up by RecordId only, with no fallback to PromoId; a missing record
        /// is ignored and nothing is saved.
        /// </summary>
        public void Handle(PromoDeletedEvent @event)
        {
            var promotion = _storage.Promotion.FirstOrDefault(i => i.Id == @event.RecordId);
            if (promotion != null)
            {
                _storage.Promotion.Remove(promotion);
                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Resolves shop IDs against the stored shops and wraps each match. The result has one
        /// entry per matched stored shop, so unknown or repeated IDs add nothing.
        /// </summary>
        private IList<ShopInPromotion> CreateShops(Guid[] shopIds)
        {
            var shops = _storage.Shop
                .Where(s => shopIds.Contains((s.Id)))
                .ToList();
            return shops.Select(s => new ShopInPromotion(s)).ToList();
        }

        /// <summary>
        /// Casts each event payment form to the DB enum by its numeric value, so the two enums must
        /// share values. Unlike delivery methods, the list is used here without a null check.
        /// </summary>
        private IList<PaymentForm> CreatePaymentForms(IList<Loyalty.IntegrationEvents.Purchase.PaymentForm> paymentForms)
        {
            return paymentForms.Select(p => (PaymentForm) p).ToList();
        }

        /// <summary>
        /// A null list gives null rather than an empty list, because of the null-conditional call.
        /// Otherwise each value is cast by its number into the DB enum.
        /// </summary>
        private IList<DeliveryMethod> CreateDeliveryMethods(IList<Loyalty.IntegrationEvents.Purchase.DeliveryMethod> deliveryMethods)
        {
            return deliveryMethods?.Select(p => (DB.Enums.DeliveryMethod) p).ToList();
        }

        /// <summary>
        /// Same lookup and wrap as for shops. A null or empty ID array returns a new empty list
        /// without querying storage.
        /// </summary>
        private IList<PromoCodePoolInPromotion> CreatePromoCodePools(Guid[] promoCodePoolIds)
        {
            // This guard is the only one among the ID-based builders; shops, shop segments and
            // contact segments are queried without it.
            if (promoCodePoolIds == null || promoCodePoolIds.Length == 0)
                return new List<PromoCodePoolInPromotion>();
            var promoCodePools = _storage.PromoCodePool
                .Where(s => promoCodePoolIds.Contains(s.Id))
                .ToList();
            return promoCodePools.Select(s => new PromoCodePoolInPromotion(s)).ToList();
        }

        /// <summary>
        /// Resolves shop segment IDs the same way as shops: only stored segments whose ID is in the
        /// array become entries.
        /// </summary>
        private IList<ShopSegmentInPromotion> CreateShopSegments(Guid[] segmentIds)
        {
            var segments = _storage.ShopSegment
                .Where(s => segmentIds.Contains((s.Id)))
                .ToList();
            return segments.Select(s => new ShopSegmentInPromotion(s)).ToList();
        }

        /// <summary>
        /// Contact segments follow the same rule, and IDs with no stored segment are left out
        /// silently.
        /// </summary>
        private IList<ContactSegmentInPromotion> CreateContactSegments(Guid[] segmentIds)
        {
            var segments = _storage.ContactSegment
                .Where(s => segmentIds.Contains((s.Id)))
                .ToList();
            return segments.Select(s => new ContactSegmentInPromotion(s)).ToList();
        }

        /// <summary>
        /// Chooses the ID as launch does, taking RecordId, or PromoId when RecordId is empty. When
        /// nothing is found, Stop is not called and nothing is saved.
        /// </summary>
        public void Handle(PromoStoppedEvent @event)
        {
            var id = @event.RecordId != Guid.Empty ? @event.RecordId : @event.PromoId;
            var promotion = _storage.Promotion.Find(id);
            if (promotion != null)
            {
                promotion.Stop();
                _storage.SaveChanges();
            }
        }

        /// <summary>
        /// Maps each benefit DTO to a PurchaseBenefit by its Type, pairing the built payload with
        /// conditions from the same DTO. The output keeps the input order, and an empty array gives
        /// an empty list.
        /// </summary>
        private IList<PurchaseBenefit> CreatePurchaseBenefits(PurchaseBenefitDto[] purchaseBenefits)
        {
            // Capacity is set to the DTO count, since each DTO either adds exactly one benefit or
            // ends the method with an exception.
            var benefits = new List<PurchaseBenefit>(purchaseBenefits.Length);
            foreach (var benefitDto in purchaseBenefits)
            {
                // Conditions are built before the type switch, so their product segments are
                // looked up even for a DTO whose type then throws.
                var conditions = CreateConditions(benefitDto.BenefitConditions);
                PurchaseBenefit benefit;
                switch (benefitDto.Type)
                {
                    case Loyalty.IntegrationEvents.Promo.BenefitType.Discount:
                        benefit = new PurchaseBenefit(CreateDiscount(benefitDto.Discount), conditions);
                        break;
                    case Loyalty.IntegrationEvents.Promo.BenefitType.ChargeBonus:
                        benefit = new PurchaseBenefit(CreateChargeBonus(benefitDto.ChargeBonus), conditions);
                        break;
                    case Loyalty.IntegrationEvents.Promo.BenefitType.AllowBonusPayment:
                        benefit = new PurchaseBenefit(CreateAllowBonusPayment(benefitDto.AllowBonusPayment), conditions);
                        break;
                    case Loyalty.IntegrationEvents.Promo.BenefitType.FixedPrice:
                        benefit = new PurchaseBenefit(CreateFixedPrice(benefitDto.FixedPrice), conditions);
                        break;
                    // Any benefit type other than the four handled ones aborts the whole launch,
                    // because the exception leaves the launch handler before it saves.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                benefits.Add(benefit);
            }

            return benefits;
        }

        /// <summary>
        /// A null array gives an empty list. A condition targeting ForPurchase is built from its
        /// type and amount range only. Every other target type is treated as bound to a segment and
        /// gets the product segment looked up by SegmentId.
        /// </summary>
        private IList<BenefitCondition> CreateConditions(
            Loyalty.IntegrationEvents.Promo.Conditions.BenefitConditionDto[] benefitConditions)
        {
            if (benefitConditions == null) return new List<BenefitCondition>();
            return benefitConditions.Select(c =>
                c.TargetType == Loyalty.IntegrationEvents.Promo.TargetType.ForPurchase
                    ? new BenefitCondition((ConditionType)c.Type, c.AmountFrom, c.AmountTo)
                    : new BenefitCondition((ConditionType)c.Type, GetProductSegment(c.SegmentId), c.AmountFrom, c.AmountTo)
            ).ToList();
        }

        /// <summary>
        /// The bonus type is looked up before the branch. ForPurchase gives params with the amount
        /// range only, ForSegment adds the product segment, and any other target type throws.
        /// </summary>
        private AllowBonusPaymentParams CreateAllowBonusPayment(
            Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit.AllowBonusPaymentDto allowBonusPaymentDto)
        {
            var bonusType = _storage.BonusType.Find(allowBonusPaymentDto.BonusType);
            switch (allowBonusPaymentDto.TargetType)
            {
                case Loyalty.IntegrationEvents.Promo.TargetType.ForPurchase:
                    return new AllowBonusPaymentParams(bonusType,
                        allowBonusPaymentDto.AmountFrom,
                        allowBonusPaymentDto.AmountTo
                    );
                case Loyalty.IntegrationEvents.Promo.TargetType.ForSegment:
                    return new AllowBonusPaymentParams(bonusType,
                        allowBonusPaymentDto.AmountFrom,
                        allowBonusPaymentDto.AmountTo,
                        GetProductSegment(allowBonusPaymentDto.ProductSegmentId)
                    );
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds the bonus charge from three parts: when the bonuses activate, when they expire,
        /// and whether the charge is constant or a percent.
        /// </summary>
        private DB.Benefits.ChargeBonusBenefit.ChargeBonus CreateChargeBonus(Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.ChargeBonusDto chargeBonusDto)
        {
            // Activation stays null only when the DTO has an activation whose type matches none of
            // Date, Period or Now, since the switch below has no default.
            BonusActivation activation = null;
            if (chargeBonusDto.Activation != null)
            {
                // The validity type is cast by its number to ActivateType before the switch.
                var activateType = (ActivateType)chargeBonusDto.Activation.ValidityType;
                switch (activateType)
                {
                    case ActivateType.Date:
                        activation =
                            BonusActivation.FromDate(chargeBonusDto.Activation.Date);
                        break;
                    case ActivateType.Period:
                        activation = BonusActivation.ThroughPeriod(
                            new Period((PeriodType)chargeBonusDto.Activation.PeriodType, chargeBonusDto.Activation.Period),
                            (DateType)chargeBonusDto.Activation.DateType
                        );
                        break;
                    case ActivateType.Now:
                        activation = BonusActivation.Now((DateType)chargeBonusDto.Activation.DateType);
                        break;
                }
            }
            else
            {
                // With no activation in the DTO, bonuses activate at once, counted from the
                // purchase date.
                activation = BonusActivation.Now(DateType.Purchase);
            }

            BonusExpiration expiration;
            // When an expiration is given, its type, date and period are all passed on together;
            // without one, the bonuses never expire.
            if (chargeBonusDto.Expiration != null)
                expiration = new BonusExpiration((ExpireType)chargeBonusDto.Expiration.ValidityType,
                    chargeBonusDto.Expiration.Date,
                    new Period((PeriodType)chargeBonusDto.Expiration.PeriodType, chargeBonusDto.Expiration.Period)
                );
            else
                expiration = BonusExpiration.NoExpire();
            // The bonus type is looked up by the DTO's Type field. The amount type then chooses
            // constant or percent charging with the same Amount, and any other amount type throws.
            var bonusType = _storage.BonusType.Find(chargeBonusDto.Type);
            switch (chargeBonusDto.AmountType)
            {
                case Loyalty.IntegrationEvents.Promo.AmountType.Const:
                    return new DB.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreateConstCharge(chargeBonusDto.ConstCharge), activation, expiration);
                case Loyalty.IntegrationEvents.Promo.AmountType.Percent:
                    return new DB.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreatePercentCharge(chargeBonusDto.PercentCharge), activation, expiration);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only the set-using type is carried over, cast by its number.
        /// </summary>
        private ConstCharge CreateConstCharge(
            Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.ConstChargeDto constCharge)
        {
            return new ConstCharge((DB.Benefits.SetUsingType)constCharge.Type);
        }

        /// <summary>
        /// ForPurchase gives a percent charge with no product segment, ForSegment binds it to the
        /// looked-up product segment, and any other target type throws.
        /// </summary>
        private PercentCharge CreatePercentCharge(
            Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit.PercentChargeDto percentCharge)
        {
            switch (percentCharge.Type)
            {
                case Loyalty.IntegrationEvents.Promo.TargetType.ForPurchase:
                    return new PercentCharge();
                case Loyalty.IntegrationEvents.Promo.TargetType.ForSegment:
                    return new PercentCharge(GetProductSegment(percentCharge.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Both target types pass the same amount, amount type, product quantity, gift distribution
        /// flag and set-using type. ForSegment adds the looked-up product segment, and any other
        /// type throws.
        /// </summary>
        private Discount CreateDiscount(Loyalty.IntegrationEvents.Promo.DiscountBenefit.DiscountDto discountDto)
        {
            switch (discountDto.Type)
            {
                case Loyalty.IntegrationEvents.Promo.TargetType.ForPurchase:
                    return new Discount(discountDto.Amount, (DB.Benefits.AmountType)discountDto.AmountType,
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount,
                        (DB.Benefits.SetUsingType)discountDto.SetUsingType
                    );
                case Loyalty.IntegrationEvents.Promo.TargetType.ForSegment:
                    return new Discount(discountDto.Amount, (DB.Benefits.AmountType)discountDto.AmountType,
                        GetProductSegment(discountDto.ProductSegmentId),
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount,
                        (DB.Benefits.SetUsingType)discountDto.SetUsingType
                    );
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Both price kinds are tied to a product segment. Const uses the DTO's own Amount,
        /// FromPriceList uses a stored price list in its place, and any other kind throws.
        /// </summary>
        private FixedPrice CreateFixedPrice(Loyalty.IntegrationEvents.Promo.FixedPriceBenefit.FixedPriceDto fixedPriceDto)
        {
            switch (fixedPriceDto.Type)
            {
                case Loyalty.IntegrationEvents.Promo.FixedPriceBenefit.FixedPriceType.Const:
                    return new FixedPrice(fixedPriceDto.Amount, GetProductSegment(fixedPriceDto.ProductSegmentId));
                case Loyalty.IntegrationEvents.Promo.FixedPriceBenefit.FixedPriceType.FromPriceList:
                    return new FixedPrice(GetPriceList(fixedPriceDto.PriceListId),
                        GetProductSegment(fixedPriceDto.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Makes one storage lookup per call, so a launch makes one lookup for each segment-bound
        /// benefit or condition; the result is handed on as returned.
        /// </summary>
        private DB.Model.ProductSegment GetProductSegment(Guid productSegmentId)
        {
            return _storage.ProductSegment.Find(productSegmentId);
        }

        /// <summary>
        /// Looks up a single price list by ID; it is used only for price-list fixed prices.
        /// </summary>
        private DB.Model.PriceList GetPriceList(Guid priceListId)
        {
            return _storage.PriceList.Find(priceListId);
        }

        /// <summary>
        /// Changes only the priority and promo group of a promotion found by RecordId; no other
        /// event field is read here. A missing promotion returns early without saving.
        /// </summary>
        public void Handle(PromoUpdatedEvent @event)
        {
            var promotion = _storage.Promotion.Find(@event.RecordId);
            if (promotion == null)
                return;
            promotion.UpdatePriority(@event.Priority, @event.PromoGroupId);
            _storage.SaveChanges();
        }
    }
}
