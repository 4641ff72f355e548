/*
 * Checks the domain calculations directly, with no storage or messaging: how discounts are spread
 * under group rules and caps, bonus charges and their dates, allowed bonus payment, and benefit
 * conditions. Each assertion builds a fresh purchase from Catalog and wraps benefits into
 * promotions and a group through Catalog's static helpers. It then runs one service and compares
 * the per-line results. Expected arrays follow purchase line order. Their values fit three lines
 * worth 100, 100 and 20, with five items in all, and the second line alone in the segment with two
 * items.
 */
using System;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.FixedPriceBenefit;
using Talneren.Loyalty.Processing.Domain.Services;
using Xunit;
using static Talneren.Loyalty.Processing.Tests.Catalog;

namespace Talneren.Loyalty.Processing.Tests
{
    public class DomainRulesTests
    {
        /// <summary>
        /// One Catalog per test instance. It is passed to every service built below, sometimes in
        /// two constructor slots, so all of them read the same test data.
        /// </summary>
        private readonly Catalog _c = new Catalog();

        /// <summary>
        /// A plain percent discount with no conditions. OnSegment limits the same kind of discount
        /// to the Catalog segment.
        /// </summary>
        private PurchaseBenefit Percent(double amount) => new PurchaseBenefit(new Discount(amount), Conditions());
        private PurchaseBenefit OnSegment(double amount) => new PurchaseBenefit(new Discount(amount, AmountType.Percent, _c.Segment), Conditions());

        /// <summary>
        /// Runs the discount calculation for a group on a purchase, a new default one unless given,
        /// and returns each line's TotalDiscount in line order. A new service is built on each
        /// call, so no calculation reuses another's service objects.
        /// </summary>
        private double[] Discounts(PromoGroup root, Purchase purchase = null)
        {
            purchase ??= _c.NewPurchase();
            new CalculateDiscountService(_c, _c, new ProductMinPriceService(), new CalculateReCheckerStore()).CalculateDiscounts(purchase, root);
            return purchase.Products.Select(p => p.TotalDiscount).ToArray();
        }

        [Fact]
        public void Discounts_follow_benefit_kinds_group_rules_and_caps()
        {
            // 10 % of 100, 100 and 20 gives 10, 10 and 2. A segment discount touches only the
            // second line.
            Assert.Equal(new[] { 10d, 10, 2 }, Discounts(Group(DiscountRule.Sum, Promo(Percent(10)))));
            Assert.Equal(new[] { 0d, 20, 0 }, Discounts(Group(DiscountRule.Sum, Promo(OnSegment(20)))));

            // 2 items give 1 gift (the cheapest C); the gift's 10 is spread over the set's lines: 2 sets of C + B.
            var mForN = new PurchaseBenefit(new Discount(100, AmountType.Percent, 1, true),
                Conditions(new BenefitCondition(ConditionType.Quantity, 2)));
            // Two gifts of 10 make 20, split by line total over the second and third lines: 20 ×
            // 100 / 120 = 16.67 and 20 × 20 / 120 = 3.33.
            Assert.Equal(new[] { 0d, 16.67, 3.33 }, Discounts(Group(DiscountRule.Sum, Promo(mForN))));

            // A fixed price of 30 on the two-item segment line gives 100 − 2 × 30 = 40. With a
            // price list as the fixed price, that line loses 10 instead.
            Assert.Equal(new[] { 0d, 40, 0 }, Discounts(Group(DiscountRule.Sum, Promo(new PurchaseBenefit(new FixedPrice(30, _c.Segment), Conditions())))));
            Assert.Equal(new[] { 0d, 10, 0 }, Discounts(Group(DiscountRule.Sum, Promo(new PurchaseBenefit(new FixedPrice(_c.PriceList, _c.Segment), Conditions())))));

            // OneByOne applies the second 10 % to what the first left: 100 → 90 → 81 is 19, and 20
            // → 18 → 16.2 is 3.8. Sum adds the percents up to 20 %. MaximumProfit keeps only the
            // larger promotion.
            Assert.Equal(new[] { 19d, 19, 3.8 }, Discounts(Group(DiscountRule.OneByOne, Promo(Percent(10)), Promo(Percent(10)))));
            Assert.Equal(new[] { 20d, 20, 4 }, Discounts(Group(DiscountRule.Sum, Promo(Percent(10)), Promo(Percent(10)))));
            Assert.Equal(new[] { 20d, 20, 4 }, Discounts(Group(DiscountRule.MaximumProfit, Promo(Percent(10)), Promo(Percent(20)))));
            // Exclude ByProduct lets the segment promotion push the other out of its own line
            // only, so the other lines still get 10 %. OnPurchase pushes it out of the whole
            // purchase.
            Assert.Equal(new[] { 10d, 20, 2 }, Discounts(Group(DiscountRule.Exclude, ExcludeRuleType.ByProduct, 0, Promo(OnSegment(20)), Promo(Percent(10)))));
            Assert.Equal(new[] { 0d, 20, 0 }, Discounts(Group(DiscountRule.Exclude, ExcludeRuleType.OnPurchase, 0, Promo(OnSegment(20)), Promo(Percent(10)))));

            // UseMaxDiscount: at most 5 % of 220; MinPrice: A keeps at least 95.
            Assert.Equal(new[] { 5d, 5, 1 }, Discounts(Group(DiscountRule.Sum, ExcludeRuleType.ByProduct, 5, Promo(Percent(10)))));
            // A minimum price of 95 on the first line cuts its 10 down to 5. The other lines keep
            // their full discount.
            Assert.Equal(new[] { 5d, 10, 2 }, Discounts(Group(DiscountRule.Sum, Promo(Percent(10))), _c.NewPurchase(95)));

            // 60 bonuses over lines allowed 100 % / 0 % / 100 %: shares of the allowed amounts, whole bonuses.
            var purchase = _c.NewPurchase();
            new CalculateDiscountService(_c, _c, new ProductMinPriceService(), new CalculateReCheckerStore())
                .DistributeBonus(purchase.Products, 60, new[] { 100d, 0, 100 });
            // Allowed amounts 100, 0 and 20 total 120: 60 × 100 / 120 = 50 and 60 × 20 / 120 = 10.
            Assert.Equal(new[] { 50d, 0, 10 }, purchase.Products.Select(p => p.TotalDiscount));
            Assert.All(purchase.Products.SelectMany(p => p.Discounts), d => Assert.Equal(DiscountType.SpentBonus, d.Type));
            // 70 over 55.5 / 0 / 20 allowed: what the floored shares leave over does not go to the line allowed nothing
            purchase = _c.NewPurchase();
            new CalculateDiscountService(_c, _c, new ProductMinPriceService(), new CalculateReCheckerStore())
                .DistributeBonus(purchase.Products, 70, new[] { 55.5d, 0, 100 });
            // The allowed amounts total 55.5 + 0 + 20 = 75.5. 70 × 55.5 / 75.5 = 51.46 floors to
            // 51, and 70 × 20 / 75.5 = 18.54 floors to 18, so the lines hold 69 in all.
            Assert.Equal(new[] { 51d, 0, 18 }, purchase.Products.Select(p => p.TotalDiscount));
        }

        [Fact]
        public void Bonus_charges_follow_amount_kind_target_and_validity()
        {
            // Runs the charge service for one benefit under a Sum group on a fresh purchase and
            // expects exactly one charge back.
            BonusCharge Charge(ChargeBonus charge, params BenefitCondition[] conditions) =>
                new BonusChargeService(_c).GetChargesForPurchase(_c.NewPurchase(), Group(DiscountRule.Sum, Promo(new PurchaseBenefit(charge, Conditions(conditions))))).Single();

            var now = Charge(new ChargeBonus(50, _c.Main, new ConstCharge(SetUsingType.OnceForPurchase), BonusActivation.Now(DateType.Purchase), BonusExpiration.NoExpire()));
            // A charge that never expires ends 64 years after the purchase date. Date comes from
            // Catalog.
            Assert.Equal((50d, Date, Date.AddYears(64)), (now.Amount, now.StartDate, now.FinishDate));

            // for every set of 100 in a purchase of 220
            var everySet = Charge(new ChargeBonus(50, _c.Main, new ConstCharge(SetUsingType.ForEverySet), BonusActivation.Now(DateType.Purchase), BonusExpiration.NoExpire()),
                new BenefitCondition(ConditionType.Amount, 100));
            // 220 holds two whole sets of 100, so 50 is charged twice.
            Assert.Equal(100d, everySet.Amount);

            var onDate = Charge(new ChargeBonus(10, _c.Main, new PercentCharge(), BonusActivation.FromDate(Date.AddDays(3)),
                new BonusExpiration(ExpireType.Date, Date.AddDays(30), Period.FromDays(0))));
            // 10 % of the 220 purchase total is 22. Activation and expiry take the given dates.
            Assert.Equal((22d, Date.AddDays(3), Date.AddDays(30)), (onDate.Amount, onDate.StartDate, onDate.FinishDate));

            var afterPeriod = Charge(new ChargeBonus(10, _c.Main, new PercentCharge(_c.Segment), BonusActivation.ThroughPeriod(Period.FromDays(14), DateType.Purchase),
                new BonusExpiration(ExpireType.Period, default, Period.FromMonths(6))));
            // A segment percent charge takes 10 % of the second line's 100. The six-month period
            // counts from activation, which falls 14 days after the purchase, not from the
            // purchase itself.
            Assert.Equal((10d, Date.AddDays(14), Date.AddDays(14).AddMonths(6)), (afterPeriod.Amount, afterPeriod.StartDate, afterPeriod.FinishDate));
            Assert.Same(_c.Main, afterPeriod.Type);
        }

        [Fact]
        public void Allowed_bonus_payment_is_merged_by_group_rule_and_capped()
        {
            var service = new AllowBonusPaymentService(new ProductMinPriceService(), _c);
            var onPurchase = new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 0, 30), Conditions());
            var onSegment = new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 10, 50, _c.Segment), Conditions());
            // Returns the per-line maximum percents of the "main" bonus type for a group, on a
            // default purchase unless one is given.
            double[] Max(PromoGroup root, Purchase purchase = null) =>
                service.GetAllowBonusPaymentPercents(root, purchase ?? _c.NewPurchase())["main"].Select(a => a.Max).ToArray();

            var purchase = _c.NewPurchase();
            var percents = service.GetAllowBonusPaymentPercents(Group(DiscountRule.Sum, Promo(onPurchase), Promo(onSegment)), purchase);
            // Sum adds the segment's 50 to the purchase-wide 30 on the second line.
            Assert.Equal(new[] { 30d, 80, 30 }, percents["main"].Select(a => a.Max));
            // 30 % of 100 + 80 % of 100 + 30 % of 20 = 116.
            Assert.Equal(116d, service.GetAllowBonusPaymentAmount(percents, purchase)["main"].Max);

            // MaximumProfit keeps the purchase-wide benefit, since 30 % of 220 is 66, above 50 %
            // of the segment's 100.
            Assert.Equal(new[] { 30d, 30, 30 }, Max(Group(DiscountRule.MaximumProfit, Promo(onPurchase), Promo(onSegment))));
            // The group cap of 20 lowers every line's 30 to 20.
            Assert.Equal(new[] { 20d, 20, 20 }, Max(Group(DiscountRule.Sum, ExcludeRuleType.ByProduct, 20, Promo(onPurchase))));
            // A minimum price of 95 leaves the first line only 5 of its 100 to pay with bonuses.
            Assert.Equal(new[] { 5d, 30, 30 }, Max(Group(DiscountRule.Sum, Promo(onPurchase)), _c.NewPurchase(95)));

            // two benefits of one bonus type in one promotion: the widest bounds, on the purchase and on a segment
            var (low, high) = (new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 0, 10), Conditions()), new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 20, 30), Conditions()));
            Assert.Equal(new[] { 30d, 30, 30 }, Max(Group(DiscountRule.Sum, Promo(low, high))));
            var (segmentLow, segmentHigh) = (new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 10, 20, _c.Segment), Conditions()),
                new PurchaseBenefit(new AllowBonusPaymentParams(_c.Main, 30, 50, _c.Segment), Conditions()));
            // Index 1 is the second line, the only segment line. The higher benefit is listed
            // first, yet the bounds still come out as the lowest Min and the highest Max.
            var onB = service.GetAllowBonusPaymentPercents(Group(DiscountRule.Sum, Promo(segmentHigh, segmentLow)), _c.NewPurchase())["main"][1];
            Assert.Equal((10d, 50d), (onB.Min, onB.Max));
        }

        [Fact]
        public void Conditions_and_possible_discounts()
        {
            var purchase = _c.NewPurchase();
            // Wraps one condition into a discount benefit and asks the default purchase whether it
            // meets it.
            bool Satisfies(BenefitCondition condition) => purchase.SatisfiesAllConditions(new PurchaseBenefit(new Discount(10), Conditions(condition)), _c);

            // A purchase total of 220 meets a minimum of 200 but not the range 100 to 200. Five
            // items meet 5 but not 6.
            Assert.True(Satisfies(new BenefitCondition(ConditionType.Amount, 200)));
            Assert.False(Satisfies(new BenefitCondition(ConditionType.Amount, 100, 200)));
            Assert.True(Satisfies(new BenefitCondition(ConditionType.Quantity, 5)));
            Assert.False(Satisfies(new BenefitCondition(ConditionType.Quantity, 6)));
            // Segment conditions count only the second line, which has 100 of amount and 2 items.
            Assert.True(Satisfies(new BenefitCondition(ConditionType.Amount, _c.Segment, 100)));
            Assert.False(Satisfies(new BenefitCondition(ConditionType.Amount, _c.Segment, 101)));
            Assert.True(Satisfies(new BenefitCondition(ConditionType.Quantity, _c.Segment, 2)));
            Assert.False(Satisfies(new BenefitCondition(ConditionType.Quantity, _c.Segment, 3)));

            var service = new PossibleDiscountService(_c);
            var segmentDiscount = OnSegment(20);
            // The returned promotion is not kept; only the benefit is passed to
            // GetPossibleDiscounts.
            Promo(segmentDiscount);
            // With 10 as the third argument, the segment discount is proposed for the second line
            // alone. With 30, nothing is proposed.
            var proposed = service.GetPossibleDiscounts(purchase, new[] { segmentDiscount }, 10).Single().Discounts.Single();
            Assert.Equal((20d, _c.B), (proposed.Discount.Amount, proposed.Products.Single()));
            Assert.Empty(service.GetPossibleDiscounts(purchase, new[] { segmentDiscount }, 30));

            // any 2 items give one B free: a basket of A and 2 C lacks the B
            var gift = new PurchaseBenefit(new Discount(100, AmountType.Percent, _c.Segment, 1, false, SetUsingType.OnceForPurchase),
                Conditions(new BenefitCondition(ConditionType.Quantity, _c.All, 2)));
            Promo(gift);
            var withoutB = _c.NewPurchase(null, (_c.A, 100, 1), (_c.C, 10, 2));
            // The proposal asks for one unit, the single free item the basket has no line for.
            Assert.Equal(1, service.GetPossibleDiscounts(withoutB, new[] { gift }, 100).Single().Discounts.Single().Quantity);
        }
    }
}
