/*
 * Turns a purchase and a tree of promo groups into bonus charges. GetChargesForPurchase stores the
 * multiplier k in a field, then walks the tree recursively: each group combines its child nodes by
 * its BonusRule, and each promotion turns its charge-bonus benefits into amounts. The amounts are
 * either constant per counted set or a percentage of the purchase or of its matching products.
 * Each amount above 0.01 becomes a BonusCharge scaled by k, with start and finish dates worked out
 * from the benefit's activation and expiration settings. Null means "nothing charged" inside the
 * tree and becomes an empty list only at the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Interfaces;
using ChargeBonusBenefit = Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;

namespace Talneren.Loyalty.Processing.Domain.Services
{
    public class BonusChargeService : IBonusChargeService
    {
        private readonly IProductInSegmentStorage _productInSegmentStorage;

        /// <summary>
        /// Set on every GetChargesForPurchase call and read by CalculatePromotion, so each
        /// calculation uses the k of the call that started it.
        /// </summary>
        private double _k = 1;

        public BonusChargeService(IProductInSegmentStorage productInSegmentStorage)
        {
            _productInSegmentStorage = productInSegmentStorage;
        }

        public IList<BonusCharge> GetChargesForPurchase(Purchase purchase, PromoGroup promoGroup, double k = 1)
        {
            _k = k;
            // Purchases of 0.01 or less get no charges at all, before any rule is evaluated.
            if (purchase.Amount <= 0.01)
                return new List<BonusCharge>();
            // The group returns null when it is empty or when no node produced charges.
            return CalculatePromoGroup(purchase, promoGroup) ?? new List<BonusCharge>();
        }

        private List<BonusCharge> CalculatePromoGroup(Purchase purchase, PromoGroup promoGroup)
        {
            // An empty group yields null, which the parent combiners skip like a node with no
            // charges.
            if (promoGroup.Nodes.Count == 0) return null;
            var result = promoGroup.BonusRule switch
            {
                BonusRule.Sum => CalculateSum(purchase, promoGroup),
                BonusRule.MaximumProfit => CalculateMaximumProfit(purchase, promoGroup),
                BonusRule.Exclude => CalculateExclude(purchase, promoGroup),
                _ => throw new ArgumentOutOfRangeException()
            };

            return result;
        }

        /// <summary>
        /// Concatenates the charges of every child. The first non-null child list becomes the
        /// result itself and later lists are appended to it. Stays null if every child returned
        /// null.
        /// </summary>
        private List<BonusCharge> CalculateSum(Purchase purchase, PromoGroup promoGroup)
        {
            List<BonusCharge> result = null;

            foreach (var promoNode in promoGroup.Nodes)
            {
                var incomeParams = CalculateNode(purchase, promoNode);
                if (incomeParams == null) continue;
                if (result == null)
                    result = incomeParams;
                else
                    result.AddRange(incomeParams);
            }

            return result;
        }

        /// <summary>
        /// Picks the child whose charges sum highest, keeping the earlier child on ties, then
        /// returns only its largest single charge by BonusCharge ordering. Example: child A gives
        /// 30 and 20 (sum 50) and child B gives 40, so A wins and the result is [30].
        /// </summary>
        private List<BonusCharge> CalculateMaximumProfit(Purchase purchase, PromoGroup promoGroup)
        {
            List<BonusCharge> result = null;

            foreach (var promoNode in promoGroup.Nodes)
            {
                var incomeParams = CalculateNode(purchase, promoNode);
                if (incomeParams == null) continue;
                if (result == null)
                    result = incomeParams;
                else if (result.Sum(r => r.Amount) < incomeParams.Sum(d => d.Amount))
                    result = incomeParams;
            }

            // An empty winning list is returned as is, since Max on an empty list would throw.
            return result != null && result.Count > 0
                ? new List<BonusCharge> {result.Max()}
                : result;
        }

        private List<BonusCharge> CalculateExclude(Purchase purchase, PromoGroup promoGroup)
        {
            List<BonusCharge> result = null;

            var onlyNode = promoGroup.Nodes.First();
            var incomeParams = CalculateNode(purchase, onlyNode);
            if (incomeParams != null)
                result = incomeParams;

            return result;
        }

        /// <summary>
        /// Recurses into nested groups, so groups can nest to any depth.
        /// </summary>
        private List<BonusCharge> CalculateNode(Purchase purchase, IPromoNode node)
        {
            return node switch
            {
                PromoGroup pg => CalculatePromoGroup(purchase, pg),
                Promotion p => CalculatePromotion(purchase, p),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private List<BonusCharge> CalculatePromotion(Purchase purchase, Promotion promotion)
        {
            var result = new List<BonusCharge>(4);
            foreach (var purchaseBenefit in promotion.Benefits.Where(b => b.Type == BenefitType.ChargeBonus))
            {
                var amount = 0.0;

                // A constant benefit is charged per counted set. Otherwise it is a percentage, and
                // Amount is the percent rate.
                if (purchaseBenefit.ChargeBonus.AmountType == AmountType.Const)
                {
                    amount = GetConstAmount(purchase, purchaseBenefit);
                }
                else
                {
                    if (purchaseBenefit.ChargeBonus.PercentCharge.Type == TargetType.ForPurchase)
                    {
                        // Example: rate 5 on a purchase of 200 gives 5 * 2 = 10.
                        amount = purchaseBenefit.ChargeBonus.Amount * (purchase.Amount / 100);
                    }
                    else
                    {
                        // Only products in the benefit's segment contribute, each at its own
                        // amount times the rate.
                        foreach (var product in purchase.Products)
                        {
                            if (!purchaseBenefit.ChargeBonus.PercentCharge.ProductSegment.ContainsProduct(product.Product,
                                _productInSegmentStorage)) continue;
                            amount += purchaseBenefit.ChargeBonus.Amount * (product.Amount / 100);
                        }
                    }
                }

                // The 0.01 threshold applies before scaling by k. For example, 10 with k = 0.5
                // passes and is charged as 5.
                if (amount > 0.01)
                {
                    var bonusStartDate = GetBonusStartDate(purchase, purchaseBenefit.ChargeBonus.Activation);
                    var bonusFinishDate = GetBonusFinishDate(bonusStartDate, purchaseBenefit.ChargeBonus.Expiration);
                    result.Add(new BonusCharge(
                        Guid.NewGuid(),
                        purchase.Contact,
                        Money.FromDouble(amount * _k),
                        bonusStartDate,
                        bonusFinishDate,
                        purchaseBenefit.ChargeBonus.BonusType,
                        purchase, purchaseBenefit.Promotion));
                }
            }

            return result;
        }

        private double GetConstAmount(Purchase purchase, PurchaseBenefit benefit)
        {
            // Number of qualifying sets times the fixed amount, e.g. 3 sets * 50 = 150.
            return SetCounterService.CountSets(purchase, benefit.Conditions, benefit.ChargeBonus.ConstCharge.Type,
                _productInSegmentStorage) * benefit.ChargeBonus.Amount;
        }

        private DateTime GetBonusStartDate(
            Purchase purchase,
            ChargeBonusBenefit.BonusActivation activation)
        {
            // The activation chooses whether offsets count from the payment date or from the
            // shipment date.
            var baseDate = activation.DateType == ChargeBonusBenefit.DateType.PaymentDate
                ? purchase.Date
                : purchase.ShipmentDate;
            return activation.ActivateType switch
            {
                ChargeBonusBenefit.ActivateType.Now => baseDate,
                ChargeBonusBenefit.ActivateType.Date => activation.Date,
                ChargeBonusBenefit.ActivateType.Period => activation.Period.Type switch
                {
                    ChargeBonusBenefit.PeriodType.Month => baseDate.AddMonths(activation.Period.Duration),
                    ChargeBonusBenefit.PeriodType.Days => baseDate.AddDays(activation.Period.Duration),
                    _ => baseDate
                },
                _ => baseDate
            };
        }

        private DateTime GetBonusFinishDate(DateTime startDate, ChargeBonusBenefit.BonusExpiration expiration)
        {
            switch (expiration.Type)
            {
                case ChargeBonusBenefit.ExpireType.NoExpire:
                    // "No expiry" is represented as 64 years after the start date.
                    return startDate.AddYears(64);
                case ChargeBonusBenefit.ExpireType.Date:
                    // A fixed expiry date is used as is, without comparing it to the start date.
                    return expiration.Date;
                case ChargeBonusBenefit.ExpireType.Period:
                    switch (expiration.Period.Type)
                    {
                        case ChargeBonusBenefit.PeriodType.Month:
                            return startDate.AddMonths(expiration.Period.Duration);
                        case ChargeBonusBenefit.PeriodType.Days:
                            return startDate.AddDays(expiration.Period.Duration);
                        default:
                            // Unlike the start date, unknown expiration types throw here.
                            throw new ArgumentOutOfRangeException();
                    }

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
