/*
 * Drives the loyalty processing host's purchase, refund and catalogue routes over HTTP and checks
 * the JSON answers along with what is stored and published. xUnit builds a new instance for each
 * test, so the constructor seeds a fresh workspace every time. Helpers build request bodies as
 * anonymous objects, post them through the shared fixture, and read back purchases, bonus charges
 * and expenses through separate storage contexts. The shared receipt totals 200 (P1 100×1, P2
 * 50×2). The 10 % discount takes 20 off, leaving 180 to pay, and the 5 % bonus back comes to 10.
 * Every class in the collection shares one host, so each test stays inside its own workspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.AllowBonusPaymentBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.ChargeBonusBenefit;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Xunit;

namespace Talneren.Loyalty.Processing.Tests
{
    /// <summary>
    /// The purchase and catalogue routes of the real host, in a workspace added by WorkspaceAdded, with master data:
    /// shop S1 with cashdesk C1, a contact with card CARD-1 and 300 main bonuses, products P1 and P2, and a promo group
    /// with "Ten percent" (10 % off, up to 50 % payable by bonuses) and "Bonus back" (5 % charged in main bonuses).
    /// </summary>
    [Collection("Processing host")]
    public class PurchaseRouteTests
    {
        /// <summary>
        /// Captured once for the class, so every request date, promotion window and bonus charge
        /// across the tests lines up. The charge runs from Now-1 day to Now+30 days, and promotions
        /// run from Now-1 to Now+1 day.
        /// </summary>
        private static readonly DateTime Now = DateTime.Now;
        private readonly ProcessingFixture _host;
        private readonly Guid _workspace;
        /// <summary>
        /// Fixed before the constructor runs, so the seeded contact's id can be compared with the
        /// client id the routes answer.
        /// </summary>
        private readonly Guid _contact = Guid.NewGuid();

        public PurchaseRouteTests(ProcessingFixture host)
        {
            _host = host;
            // A new workspace per test instance keeps one test's purchases, refunds and charges
            // out of another test's sums and Single lookups.
            _workspace = host.AddWorkspace();
            using var storage = host.Storage(_workspace);
            var main = storage.BonusType.Find(Constants.DefaultBonusType.Id);
            var shop = new Shop(Guid.NewGuid(), "S1", "Shop 1");
            var contact = new Contact(_contact, "Petrov Ivan", "79991112233", storage.Brand.Find(Constants.DefaultBrand.Id));
            var everyone = new ContactSegment(Guid.NewGuid(), "everyone", true);
            // Bonus and discount rules are Sum here, which the largest-discount test relies on
            // when a second discount in the same group adds up to 15 %.
            var group = new PromoGroup(Guid.NewGuid(), "sale", PromoGroup.Root.Id, 1, BonusRule.Sum, DiscountRule.Sum, ExcludeRuleType.ByProduct, false, 0);
            storage.AddRange(shop, new Cashdesk(Guid.NewGuid(), "C1"), contact, new Card(Guid.NewGuid(), "CARD-1", contact), everyone, group,
                new Product(Guid.NewGuid(), "P1"), new Product(Guid.NewGuid(), "P2"),
                new BonusCharge(Guid.NewGuid(), contact, Money.FromDouble(300), Now.AddDays(-1), Now.AddDays(30), main));

            // Both promotions sit in the same group. Calculate answers only "Ten percent" as
            // activated, while the charge on confirm names "Bonus back".
            storage.Promotion.AddRange(
                Promo(group.Id, everyone, shop, "Ten percent", new PurchaseBenefit(new Discount(10), new List<BenefitCondition>()),
                    new PurchaseBenefit(new AllowBonusPaymentParams(main, 0, 50), new List<BenefitCondition>())),
                Promo(group.Id, everyone, shop, "Bonus back", new PurchaseBenefit(new ChargeBonus(5, main, new PercentCharge(), BonusActivation.Now(DateType.Purchase),
                    BonusExpiration.NoExpire()), new List<BenefitCondition>())));
            // Nothing is stored until here, and the tests read master data through new contexts,
            // so it must be saved before the constructor returns.
            storage.SaveChanges();
        }

        /// <summary>
        /// Each promotion built here runs from a day before to a day after Now on all weekdays, for
        /// the one segment and shop, with no promo codes. The largest-discount test also uses this
        /// helper for its extra promotion.
        /// </summary>
        private static Promotion Promo(Guid group, ContactSegment everyone, Shop shop, string name, params PurchaseBenefit[] benefits) =>
            new Promotion(Guid.NewGuid(), group, name, "",
                new PromoValidityPeriod(Now.AddDays(-1), Now.AddDays(1), Enum.GetValues<DayOfWeek>(), null, null),
                new List<ContactSegmentInPromotion> { new ContactSegmentInPromotion(everyone) }, new List<ShopInPromotion> { new ShopInPromotion(shop) },
                new List<ShopSegmentInPromotion>(), 0, benefits.ToList(), new List<PromoCodePoolInPromotion>(),
                new List<PaymentForm> { PaymentForm.FullPayment }, new List<DeliveryMethod> { DeliveryMethod.Pickup });

        /// <summary>
        /// Turns (code, price, quantity) tuples into anonymous line objects numbered from 0 by
        /// position, which the host receives as JSON product lines. ToArray&lt;object&gt; lets them
        /// sit in the object[] fields of the bodies.
        /// </summary>
        private static object[] Lines(params (string Code, double Price, double Quantity)[] lines) =>
            lines.Select((l, i) => new { index = i, code = l.Code, price = l.Price, quantity = l.Quantity }).ToArray<object>();

        private static readonly object[] Receipt = Lines(("P1", 100, 1), ("P2", 50, 2));

        private JsonElement Ok(string path, object body) => _host.Ok(_workspace, path, body);

        [Fact]
        public void Calculate_answers_contact_balance_discounts_allowed_bonuses_and_promotions()
        {
            var data = Ok("purchase/calculate", new { client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S1", products = Receipt });

            Assert.Equal(_contact, data.GetProperty("client").GetProperty("id").GetGuid());
            Assert.Equal(300, data.GetProperty("bonusBalance").GetDouble());
            // Discount is per line: 10 % of P1's 100 and of P2's 2×50. DiscountedPrice is per
            // unit: 100-10=90 and 50-5=45.
            Assert.Equal(new[] { 10d, 10 }, data.GetProperty("productDiscounts").EnumerateArray().Select(d => d.GetProperty("discount").GetDouble()));
            Assert.Equal(new[] { 90d, 45 }, data.GetProperty("productDiscounts").EnumerateArray().Select(d => d.GetProperty("discountedPrice").GetDouble()));
            // The amounts are taken before discount: half of 100 plus half of 100 gives 100, not
            // half of 180.
            Assert.Equal(100, data.GetProperty("availableBonusAmount").GetDouble()); // up to 50 % of each line's amount
            Assert.Equal(new[] { "Ten percent" }, data.GetProperty("activatedPromotions").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
            // the same contact at a later date, while the balance above is cached: the charge has expired by then
            var later = Ok("purchase/calculate", new { client = new { cardNumber = "CARD-1" }, date = Now.AddDays(40), shopCode = "S1", products = Receipt });
            // Now+40 lies past the charge's end at Now+30, so the balance must be worked out for
            // the later date and not served from the first answer.
            Assert.Equal(0, later.GetProperty("bonusBalance").GetDouble());
        }

        /// <summary>
        /// Builds a confirm or create body for the shared receipt. Without payments it pays 180 in
        /// cash, the receipt's 200 less the 10 % discount.
        /// </summary>
        private object Purchase(string code, params object[] payments) => new
        {
            code, number = "1", client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S1", cashdeskCode = "C1", products = Receipt,
            payments = payments.Length > 0 ? payments : new object[] { new { type = PaymentType.Cash, amount = 180 } }
        };

        private static object Bonuses(double amount) => new { type = PaymentType.Bonus, bonusType = "main", amount };

        /// <summary>
        /// Reads the stored purchase untracked, with payments, cashdesk and lines loaded. Single
        /// throws unless exactly one purchase has that external code.
        /// </summary>
        private Purchase Stored(string code) => _host.Db(_workspace, s => s.Purchase.Include(p => p.Payments).Include(p => p.Cashdesk)
            .Include(p => p.Products).AsNoTracking().Single(p => p.ExternalId == code));

        /// <summary>
        /// Sums the bonus charges and expenses tied to one purchase. Both sums are 0 when there are
        /// none, as right after create.
        /// </summary>
        private (double Charged, double Expensed) Bonus(Guid purchaseId) => _host.Db(_workspace, s =>
            (s.BonusCharge.Where(c => c.Purchase.Id == purchaseId).Sum(c => c.Amount), s.BonusExpense.Where(e => e.Purchase.Id == purchaseId).Sum(e => e.Amount)));

        [Fact]
        public void Confirm_stores_the_purchase_and_publishes_it_once()
        {
            // 50 bonuses plus 130 cash make the 180 to pay. The 5 % charge of 10 is taken from the
            // 200 before discount.
            var data = Ok("purchase/confirm", Purchase("R-1", Bonuses(50), new { type = PaymentType.Cash, amount = 130 }));

            Assert.Equal((10d, "Bonus back"), (data.GetProperty("chargedBonuses")[0].GetProperty("amount").GetDouble(),
                data.GetProperty("chargedBonuses")[0].GetProperty("promotion").GetProperty("name").GetString()));
            var purchase = Stored("R-1");
            Assert.Equal(("C1", 200d, 2), (purchase.Cashdesk.Code, purchase.Amount, purchase.Products.Count));
            Assert.Equal(new[] { (PaymentType.Cash, 130d), (PaymentType.Bonus, 50d) }, purchase.Payments.OrderBy(p => p.Type).Select(p => (p.Type, p.Amount)));
            // The stored expense equals the 50 paid in bonuses.
            Assert.Equal((10d, 50d), Bonus(purchase.Id));
            var published = _host.Published("PurchaseCreated", e => e.GetProperty("PurchaseId").GetGuid() == purchase.Id);
            Assert.Equal(("R-1", _contact), (published.GetProperty("ExternalId").GetString(), published.GetProperty("ContactId").GetGuid()));

            // Confirming the same code again is refused. Paying 1000 against a 300 balance is
            // refused too, and that purchase is not stored.
            Assert.Equal("purchase_already_confirmed", Fail("purchase/confirm", Purchase("R-1")));
            Assert.Equal("not_enough_bonus", Fail("purchase/confirm", Purchase("R-2", Bonuses(1000))));
            Assert.False(_host.Db(_workspace, s => s.Purchase.Any(p => p.ExternalId == "R-2")));
        }

        /// <summary>
        /// Posts the body, requires a 400 answer and returns its error code for comparison with the
        /// API's error names.
        /// </summary>
        private string Fail(string path, object body)
        {
            var (status, result) = _host.Post(_workspace, path, body);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            return result.GetProperty("error").GetString();
        }

        [Fact]
        public void Create_update_and_complete_charge_bonuses_on_completion()
        {
            // a new customer by phone, and an unknown product P9 on update: both are published for the other services
            Ok("purchase/create", new { code = "R-3", client = new { mobilePhone = "+7 999 123-45-67" }, date = Now, shopCode = "S1", products = Receipt, payments = new object[0] });
            var purchase = Stored("R-3");
            // Create stores the purchase but charges and spends nothing; the charge shows up only
            // after complete.
            Assert.Equal((0d, 0d), Bonus(purchase.Id));
            // The phone is published as digits only, without the plus sign, spaces and dashes.
            _host.Published("ContactCreated", e => e.GetProperty("Phone").GetString() == "79991234567");

            // Update replaces the number and the lines. P9 is not in the master data, so it is
            // published as a new product. The total stays 200, so complete charges 10 again.
            Ok("purchase/update", new { code = "R-3", number = "2", products = Lines(("P1", 100, 1), ("P9", 100, 1)), payments = new[] { new { type = PaymentType.Cash, amount = 200 } } });
            Assert.Equal(("2", 2), (Stored("R-3").Number, Stored("R-3").Products.Count));
            _host.Published("ProductCreated", e => e.GetProperty("Code").GetString() == "P9");

            var charged = Ok("purchase/complete", new { code = "R-3", date = Now }).GetProperty("chargedBonuses");
            Assert.Equal(10, charged[0].GetProperty("amount").GetDouble());
            Assert.Equal((10d, 0d), Bonus(purchase.Id));
            _host.Published("PurchaseCompleted", e => e.GetProperty("PurchaseId").GetGuid() == purchase.Id && e.GetProperty("Charges").GetArrayLength() == 1);
            // A second complete gets the same error as a repeated confirm.
            Assert.Equal("purchase_already_confirmed", Fail("purchase/complete", new { code = "R-3", date = Now }));
        }

        [Fact]
        public void Refund_of_part_of_a_purchase_recounts_its_bonuses()
        {
            // 40 bonuses and 140 cash pay the 180.
            Ok("purchase/confirm", Purchase("R-4", Bonuses(40), new { type = PaymentType.Cash, amount = 140 }));
            var purchase = Stored("R-4");

            // Refunds one of the two P2 units by the purchase's code, leaving 150 of the 200.
            Ok("purchase/refund", new { code = "RF-1", orderCode = "R-4", date = Now, shopCode = "S1", refundProducts = Lines(("P2", 50, 1)) });
            var refund = _host.Db(_workspace, s => s.Refund.Include(r => r.Products).ThenInclude(p => p.Product).AsNoTracking().Single(r => r.Number == "RF-1"));
            var line = Assert.Single(refund.Products);
            Assert.Equal(("P2", 50d, 1d, 50d), (line.Product.Code, line.Price, line.Quantity, line.Amount));
            Assert.Equal((8d, 40d), Bonus(purchase.Id)); // 5 % of the 150 left, rounded; main bonuses are not given back (AllowRefunds off)
            _host.Published("RefundCreated", e => e.GetProperty("PurchaseId").GetGuid() == purchase.Id && e.GetProperty("Products")[0].GetProperty("Quantity").GetDouble() == 1);
        }

        [Fact]
        public void Refunds_straight_after_confirm_and_complete_answer_their_charge_while_promo_groups_are_cached()
        {
            // Each refund follows its purchase at once. The charge must be recounted to 8 (5 % of
            // 150, rounded) both on the confirm path and on the create-then-complete path.
            Ok("purchase/confirm", Purchase("R-5"));
            Ok("purchase/refund", new { code = "RF-5", orderCode = "R-5", date = Now, shopCode = "S1", refundProducts = Lines(("P2", 50, 1)) });
            Assert.Equal(8d, Bonus(Stored("R-5").Id).Charged);

            Ok("purchase/create", Purchase("R-6"));
            Ok("purchase/complete", new { code = "R-6", date = Now });
            Ok("purchase/refund", new { code = "RF-6", orderCode = "R-6", date = Now, shopCode = "S1", refundProducts = Lines(("P2", 50, 1)) });
            Assert.Equal(8d, Bonus(Stored("R-6").Id).Charged);
        }

        [Fact]
        public void Catalog_answers_each_products_discount_after_promotions_and_min_price()
        {
            // P1 would get 10 off, but its minimum price of 95 caps the discount at 5. P2 gets the
            // full 10 % of 50, which is also 5.
            var data = Ok("catalog/calculate", new
            {
                client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S1",
                products = new[] { new { code = "P1", price = 100, minPrice = 95 }, new { code = "P2", price = 50, minPrice = 0 } }
            });

            Assert.Equal(new[] { ("P1", 5d), ("P2", 5d) }, data.GetProperty("productDiscounts").EnumerateArray()
                .Select(d => (d.GetProperty("code").GetString(), d.GetProperty("discount").GetDouble())));
        }

        [Fact]
        public void Calculations_asked_for_the_largest_discount_apply_only_it()
        {
            // Adds a 5 % promotion to the same group and saves it in a context that is disposed
            // before any request is posted.
            using (var storage = _host.Storage(_workspace))
            {
                var ten = storage.Promotion.Single(p => p.Name == "Ten percent");
                storage.Promotion.Add(Promo(ten.GroupId, storage.ContactSegment.Single(), storage.Shop.Single(), "Five percent",
                    new PurchaseBenefit(new Discount(5), new List<BenefitCondition>())));
                storage.SaveChanges();
            }

            double[] Discounts(string path, bool useMaxDiscount) => Ok(path, new { client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S1", products = Receipt, useMaxDiscount })
                .GetProperty("productDiscounts").EnumerateArray().Select(d => d.GetProperty("discount").GetDouble()).ToArray();
            // Summed, 10 % and 5 % give 15 on each 100 line. With useMaxDiscount only the 10 %
            // promotion applies.
            Assert.Equal(new[] { 15d, 15 }, Discounts("purchase/calculate", false));
            Assert.Equal(new[] { 10d, 10 }, Discounts("purchase/calculate", true));
            // This gives 10 % of P1's 100 and of P2's single 50.
            Assert.Equal(new[] { 10d, 5 }, Discounts("catalog/calculate", true)); // one of each product at its price
        }

        [Fact]
        public void Requests_without_the_key_or_workspace_are_refused_bad_bodies_get_an_api_result_and_health_and_swagger_answer()
        {
            var body = new { client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S1", products = Receipt };
            // A wrong key and the empty workspace id both get 401 for an otherwise valid body.
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Post(_workspace, "purchase/calculate", body, "wrong").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Post(Guid.Empty, "purchase/calculate", body).Status);

            // Without shopCode the body fails model validation. An unknown shop code gets past it
            // and is answered shop_not_found.
            Assert.Equal("invalid_model", Fail("purchase/calculate", new { client = new { cardNumber = "CARD-1" }, date = Now, products = Receipt }));
            Assert.Equal("shop_not_found", Fail("catalog/calculate", new { client = new { cardNumber = "CARD-1" }, date = Now, shopCode = "S9", products = Receipt }));

            var (status, health) = _host.Get("/health");
            Assert.Equal((HttpStatusCode.OK, "Healthy"), (status, health.GetProperty("status").GetString()));
            Assert.Equal(HttpStatusCode.OK, _host.Get("/swagger/v1/swagger.json").Status);
        }
    }
}
