/*
 * Gives the Processing tests a fixed product catalog and stands in for the segment and price
 * storages, so benefit rules can be tested without a database. NewPurchase builds a purchase from
 * these products at a fixed date, and Promo and Group build promotions and promo groups around
 * given benefits and nodes. The storage answers are hard-coded: only B is in Segment and only B
 * has a price, always 45.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Interfaces;

namespace Talneren.Loyalty.Processing.Tests
{
    // Products A (100), B (50, in Segment, 45 in PriceList) and C (10), and the purchases and promo trees the storage would hand over.
    public class Catalog : IProductInSegmentStorage, IProductPriceStorage
    {
        public readonly Product A = new Product(Guid.NewGuid(), "A");
        public readonly Product B = new Product(Guid.NewGuid(), "B");
        public readonly Product C = new Product(Guid.NewGuid(), "C");
        public readonly ProductSegment Segment = new ProductSegment(Guid.NewGuid(), "B only", false);
        public readonly ProductSegment All = new ProductSegment(Guid.NewGuid(), "all", true);
        public readonly PriceList PriceList = new PriceList(Guid.NewGuid(), "sale");
        public readonly BonusType Main = new BonusType(Guid.NewGuid(), "main");
        /// <summary>
        /// A fixed date makes date-dependent results repeatable.
        /// </summary>
        public static readonly DateTime Date = new DateTime(2024, 1, 10, 12, 0, 0);

        /// <summary>
        /// Only B in Segment counts as a member. Every other pair returns false, including any
        /// product checked against All.
        /// </summary>
        public bool ProductExistInSegment(Product product, ProductSegment segment) => segment == Segment && product == B;
        /// <summary>
        /// Returns B alone for any segment and any offset.
        /// </summary>
        public IList<Product> GetSegmentProducts(ProductSegment segment, int offset) => new List<Product> { B };
        public bool ExistPriceForProduct(Product product, PriceList priceList) => product == B;

        public bool TryGetProductPrice(Product product, PriceList priceList, out double price)
        {
            // The price is set to 45 even when false is returned, so callers must check the
            // result.
            price = 45;
            return product == B;
        }

        // A 1 x 100, B 2 x 50, C 2 x 10 unless other lines are given.
        public Purchase NewPurchase(double? minPriceOfA = null, params (Product Product, double Price, double Quantity)[] lines)
        {
            // With no lines given, the purchase is A 1 x 100, B 2 x 50 and C 2 x 10, which totals
            // 220.
            if (lines.Length == 0) lines = new[] { (A, 100d, 1d), (B, 50d, 2d), (C, 10d, 2d) };
            // The line index becomes the product's position, and the amount is price times
            // quantity, for example B 50 x 2 = 100. The minimum price applies to A lines only.
            var products = lines.Select((l, i) => new PurchaseProduct(i, l.Product, l.Price, l.Quantity, l.Price * l.Quantity,
                minPrice: l.Product == A ? minPriceOfA : null)).ToList();
            var contact = new Contact(Guid.NewGuid(), "Petrov Ivan", "79990000000", null);
            return new Purchase("1", "1", Date, contact, null, null, null, new List<Payment>(), products,
                new List<PromoCodeInPurchase>(), null, null, null);
        }

        public static List<BenefitCondition> Conditions(params BenefitCondition[] conditions) => conditions.ToList();

        public static Promotion Promo(params PurchaseBenefit[] benefits)
        {
            // The promotion lists the benefits, and reflection then sets each benefit's Promotion
            // property back to it.
            var promotion = new Promotion(Guid.NewGuid(), Guid.Empty, "promo", "", null, null, null, null, 0, benefits.ToList(), null, null, null);
            foreach (var benefit in benefits)
                typeof(PurchaseBenefit).GetProperty(nameof(PurchaseBenefit.Promotion))!.SetValue(benefit, promotion);
            return promotion;
        }

        /// <summary>
        /// The short form excludes by product and sets no discount cap.
        /// </summary>
        public static PromoGroup Group(DiscountRule rule, params IPromoNode[] nodes) => Group(rule, ExcludeRuleType.ByProduct, 0, nodes);

        public static PromoGroup Group(DiscountRule rule, ExcludeRuleType exclude, int maxDiscount, params IPromoNode[] nodes) =>
            new PromoGroup(Guid.NewGuid(), "group", null, 0, BonusRule.Sum, rule, exclude, maxDiscount > 0, maxDiscount) { Nodes = nodes.ToList() };
    }
}
