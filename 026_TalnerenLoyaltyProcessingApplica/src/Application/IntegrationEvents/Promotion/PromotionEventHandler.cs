using System;
using Pushka.IntegrationEvents.Promo;
using Talneren.Common.Events;
using System.Linq;
using System.Collections.Generic;
using Pushka.IntegrationEvents.Promo.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Pushka.IntegrationEvents.Promo.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Pushka.IntegrationEvents.Promo.FixedPriceBenefit;
using Pushka.IntegrationEvents.Promo.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Pushka.IntegrationEvents.Promo.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain;
using Pushka.IntegrationEvents.Purchase;

namespace Talneren.Loyalty.Processing.Application.IntegrationEvents.Promotion
{
    public class PromotionEventHandler :
        IIntegrationEventHandler<PromoLaunchedEvent>,
        IIntegrationEventHandler<PromoStoppedEvent>
    {
        private readonly IStorage _storage;

        public PromotionEventHandler(IStorage storage)
        {
            _storage = storage;
        }

        public void Handle(PromoLaunchedEvent @event)
        {
            var promotionId = @event.Id;
            var arbitration = new Arbitration(
                @event.Arbitration.Priority,
                @event.Arbitration.ExcludeAll,
                @event.Arbitration.ExcludedPromos
                );
            var validityPeriod = new PromoValidityPeriod(@event.ValidityPeriod.StartDate,
                @event.ValidityPeriod.FinishDate,
                @event.ValidityPeriod.StartTime,
                @event.ValidityPeriod.FinishTime,
                @event.ValidityPeriod.Monday,
                @event.ValidityPeriod.Tuesday,
                @event.ValidityPeriod.Wednesday,
                @event.ValidityPeriod.Thursday,
                @event.ValidityPeriod.Friday,
                @event.ValidityPeriod.Saturday,
                @event.ValidityPeriod.Sunday
                );
            var shopSegments = CreateShopSegments(@event.ShopSegments);
            var shops = CreateShops(@event.Shops);
            var contactSegments = CreateContactSegments(@event.ContactSegments);
            var purchaseBenefits = CreatePurchaseBenefits(@event.Benefits);
            var promoCodes = CreatePromoCodes(@event.PromoCodePools);
            var paymentForms = CreatePaymentForms(@event.PaymentForms);
            var deliveryMethods = CreateDeliveryMethods(@event.DeliveryMethods);

            var promotion = _storage.Promotion.Find(promotionId);
            if (promotion != null)
            {
                promotion.Launch(
                    @event.Name,
                    @event.Description,
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegments,
                    arbitration,
                    purchaseBenefits,
                    promoCodes,
                    paymentForms,
                    deliveryMethods
                );
            }
            else
            {
                promotion = new Domain.Promotion(promotionId,
                    @event.Name, 
                    @event.Description, 
                    validityPeriod,
                    contactSegments,
                    shops,
                    shopSegments, 
                    arbitration, 
                    purchaseBenefits, 
                    promoCodes, 
                    paymentForms, 
                    deliveryMethods
                    );
                _storage.Promotion.Add(promotion);
            }
            _storage.SaveChanges();
        }

        private IList<ShopInPromotion> CreateShops(string[] shopCodes)
        {
            return _storage.Shop
                .Where(s => shopCodes.Contains(s.Code))
                .ToList()
                .Select(s => new ShopInPromotion(s))
                .ToList();
        }

        private static IList<Domain.PaymentForm> CreatePaymentForms(IList<Pushka.IntegrationEvents.Purchase.PaymentForm> paymentForms)
        {
            return paymentForms.Select(p => (Domain.PaymentForm)p).ToList();
        }
        private static IList<Domain.DeliveryMethod> CreateDeliveryMethods(IList<Pushka.IntegrationEvents.Purchase.DeliveryMethod> deliveryMethods)
        {
            return deliveryMethods?.Select(p => (Domain.DeliveryMethod)p).ToList();
        }

        private IList<PromoCodePoolInPromotion> CreatePromoCodes(Guid[] promoCodePoolCodes)
        {
            if (promoCodePoolCodes == null || promoCodePoolCodes.Length == 0)
            {
                return new List<PromoCodePoolInPromotion>();
            }
            return _storage.PromoCodePool
                .Where(s => promoCodePoolCodes.Contains(s.Code))
                .ToList()
                .Select(s => new PromoCodePoolInPromotion(s))
                .ToList();
        }

        private IList<ShopSegmentInPromotion> CreateShopSegments(int[] segmentIds)
        {
            return _storage.ShopSegment
                .Where(s => segmentIds.Contains(s.Id))
                .ToList()
                .Select(s => new ShopSegmentInPromotion(s))
                .ToList();
        }

        private IList<ContactSegmentInPromotion> CreateContactSegments(int[] segmentIds)
        {
            return _storage.ContactSegment
                .Where(s => segmentIds.Contains(s.Id))
                .ToList()
                .Select(s => new ContactSegmentInPromotion(s))
                .ToList();
        }

        public void Handle(PromoStoppedEvent @event)
        {
            var promotion = _storage.Promotion.Find(@event.Id);
            if (promotion != null)
            {
                promotion.Stop();
                _storage.SaveChanges();
            }
        }

        private IList<PurchaseBenefit> CreatePurchaseBenefits(PurchaseBenefitDto[] purchaseBenefits)
        {
            var result = new List<PurchaseBenefit>(purchaseBenefits.Length);
            foreach (var benefit in purchaseBenefits)
            {
                var conditions = CreateConditions(benefit.BenefitConditions);
                PurchaseBenefit purchaseBenefit;
                switch (benefit.Type)
                {
                    case BenefitType.Discount:
                        purchaseBenefit = new PurchaseBenefit(CreateDiscount(benefit.Discount), conditions);
                        break;
                    case BenefitType.ChargeBonus:
                        purchaseBenefit = new PurchaseBenefit(CreateChargeBonus(benefit.ChargeBonus), conditions);
                        break;
                    case BenefitType.AllowBonusPayment:
                        purchaseBenefit = new PurchaseBenefit(
                            CreateAllowBonusPayment(benefit.AllowBonusPayment), conditions);
                        break;
                    case BenefitType.FixedPrice:
                        purchaseBenefit = new PurchaseBenefit(
                            CreateFixedPrice(benefit.FixedPrice), conditions);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                result.Add(purchaseBenefit);
            }

            return result;
        }

        private IList<BenefitCondition> CreateConditions(BenefitConditionDto[] benefitConditions)
        {
            if (benefitConditions == null)
            {
                return new List<BenefitCondition>();
            }
            return benefitConditions.Select(c =>
            {
                return c.TargetType == TargetType.Selected
                    ? new BenefitCondition(c.Type, GetProductSegment(c.SegmentId), c.AmountFrom, c.AmountTo)
                    : new BenefitCondition(c.Type, c.AmountFrom, c.AmountTo);
            }).ToList();
        }

        private Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams CreateAllowBonusPayment(
            AllowBonusPaymentDto allowBonusPaymentDto)
        {
            var bonusType = _storage.BonusType.FirstOrDefault(t => t.Code == allowBonusPaymentDto.BonusTypeCode);
            switch (allowBonusPaymentDto.TargetType)
            {
                case TargetType.All:
                    return new Domain.Benefits.AllowBonusPaymentBenefit.AllowBonusPaymentParams(bonusType,
                        allowBonusPaymentDto.AmountFrom,
                        allowBonusPaymentDto.AmountTo);
                case TargetType.Selected:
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
            BonusActivation activation = null;
            if (chargeBonusDto.Activation != null)
            {
                switch (chargeBonusDto.Activation.ValidityType)
                {
                    case ActivateType.FromDate:
                        activation = BonusActivation.FromDate(chargeBonusDto.Activation.Date);
                        break;
                    case ActivateType.ThroughPeriod:
                        activation = BonusActivation.ThroughPeriod(
                            new Period(chargeBonusDto.Activation.PeriodType, chargeBonusDto.Activation.Period),
                            chargeBonusDto.Activation.DateType);
                        break;
                    case ActivateType.Now:
                        activation = BonusActivation.Now(chargeBonusDto.Activation.DateType);
                        break;
                }
            }
            else
            {
                activation = BonusActivation.Now(DateType.PurchaseDate);
            }

            BonusExpiration expiration;
            if (chargeBonusDto.Expiration != null)
            {
                expiration = new BonusExpiration(chargeBonusDto.Expiration.ValidityType,
                    chargeBonusDto.Expiration.Date,
                    new Period(chargeBonusDto.Expiration.PeriodType, chargeBonusDto.Expiration.Period));
            }
            else
            {
                expiration = BonusExpiration.NoExpire();
            }

            var bonusType = _storage.BonusType.FirstOrDefault(t => t.Code == chargeBonusDto.BonusTypeCode);
            switch (chargeBonusDto.AmountType)
            {
                case AmountType.Percent:
                    return new Domain.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreatePercentCharge(chargeBonusDto.PercentCharge), activation, expiration);
                case AmountType.Constant:
                    return new Domain.Benefits.ChargeBonusBenefit.ChargeBonus(chargeBonusDto.Amount, bonusType,
                        CreateConstCharge(chargeBonusDto.ConstCharge), activation, expiration);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static Domain.Benefits.ChargeBonusBenefit.ConstCharge CreateConstCharge(ConstChargeDto constCharge)
        {
            return new Domain.Benefits.ChargeBonusBenefit.ConstCharge(constCharge.Type);
        }

        private Domain.Benefits.ChargeBonusBenefit.PercentCharge CreatePercentCharge(PercentChargeDto percentCharge)
        {
            switch (percentCharge.Type)
            {
                case TargetType.All:
                    return new Domain.Benefits.ChargeBonusBenefit.PercentCharge();
                case TargetType.Selected:
                    return new Domain.Benefits.ChargeBonusBenefit.PercentCharge(GetProductSegment(percentCharge.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain.Benefits.DiscountBenefit.Discount CreateDiscount(DiscountDto discountDto)
        {
            switch (discountDto.Type)
            {
                case TargetType.All:
                    return new Domain.Benefits.DiscountBenefit.Discount(discountDto.Amount, discountDto.AmountType,
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount, discountDto.SetUsingType);
                case TargetType.Selected:
                    return new Domain.Benefits.DiscountBenefit.Discount(discountDto.Amount, discountDto.AmountType,
                        GetProductSegment(discountDto.ProductSegmentId),
                        discountDto.ProductQuantity, discountDto.DistributeGiftAmount, discountDto.SetUsingType);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Domain.Benefits.FixedPriceBenefit.FixedPrice CreateFixedPrice(FixedPriceDto fixedPriceDto)
        {
            switch (fixedPriceDto.Type)
            {
                case FixedPriceType.Plain:
                    return new Domain.Benefits.FixedPriceBenefit.FixedPrice(fixedPriceDto.Amount,
                        GetProductSegment(fixedPriceDto.ProductSegmentId));
                case FixedPriceType.FromPriceList:
                    return new Domain.Benefits.FixedPriceBenefit.FixedPrice(GetPriceList(fixedPriceDto.PriceListCode),
                        GetProductSegment(fixedPriceDto.ProductSegmentId));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ProductSegment GetProductSegment(int productSegmentId)
        {
            return _storage.ProductSegment.Find(productSegmentId);
        }

        private PriceList GetPriceList(string priceListCode)
        {
            return _storage.PriceList.FirstOrDefault(l => l.Code == priceListCode);
        }
    }
}
