/*
 * Creates workspace databases directly with DbStorage on PostgreSQL, naming each one after a
 * prefix and the workspace id, and migrates them. The tests check three things: that purchases,
 * bonus charges and the event log survive a round trip; which promotions PromotionStorage keeps in
 * the root group for a purchase; and that workspaces stay isolated. Each test writes with one
 * DbStorage and reads with a fresh one, so its assertions see what the database holds rather than
 * entities tracked by the writing context. NewWorkspace records every id, and Dispose deletes each
 * of those databases after the test. xUnit makes a new instance for each test, so _cache and
 * _workspaces are never shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Domain;
using Talneren.Loyalty.Processing.Domain.Benefits;
using Talneren.Loyalty.Processing.Domain.Benefits.Conditions;
using Talneren.Loyalty.Processing.Domain.Benefits.DiscountBenefit;
using Talneren.Loyalty.Processing.Domain.Services;
using Talneren.Loyalty.Processing.Storage;
using Xunit;
using PaymentForm = Talneren.Loyalty.Processing.Domain.PaymentForm;
using DeliveryMethod = Talneren.Loyalty.Processing.Domain.DeliveryMethod;
using PaymentType = Talneren.Loyalty.Processing.Domain.PaymentType;
using PurchaseStatus = Talneren.Loyalty.Processing.Domain.PurchaseStatus;

namespace Talneren.Loyalty.Processing.Tests
{
    /// <summary>Workspace databases on the real PostgreSQL, made as DataStorageFactory makes them.</summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// A fixed Wednesday at noon; every promotion's validity window is set relative to it, and
        /// the weekday filter checks depend on it being a Wednesday.
        /// </summary>
        private static readonly DateTime Wednesday = new DateTime(2024, 1, 10, 12, 0, 0);
        private readonly List<Guid> _workspaces = new List<Guid>();
        /// <summary>
        /// Shared by every storage object that Promotions builds within one test.
        /// </summary>
        private readonly IMemoryCache _cache = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        /// Turns on Npgsql's legacy timestamp mapping, under which DateTime values of unspecified
        /// kind, as Wednesday is, can be written; it must be set before any Npgsql use, hence the
        /// static constructor.
        /// </summary>
        static StorageTests() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

        /// <summary>
        /// The database name is the DB_PREFIX_NAME value, or "processing_tests" when that is unset,
        /// then an underscore and the workspace id.
        /// </summary>
        private static DbStorage Storage(Guid workspaceId) =>
            new DbStorage(new DbContextOptionsBuilder<DbStorage>()
                .UseNpgsql(ProcessingFixture.ConnectionString($"{Env("DB_PREFIX_NAME", "processing_tests")}_{workspaceId}")).Options)
            {
                WorkspaceId = workspaceId
            };

        private DbStorage NewWorkspace()
        {
            var storage = Storage(Guid.NewGuid());
            // Recorded before migrating, so Dispose also removes a database whose migration failed
            // partway.
            _workspaces.Add(storage.WorkspaceId);
            storage.ApplyMigrations();
            return storage;
        }

        [Fact]
        public void Workspace_database_keeps_purchases_and_events()
        {
            Guid purchaseId;
            using (var storage = NewWorkspace())
            {
                // The default bonus type and brand are looked up right after migration and used as
                // existing rows.
                var main = storage.BonusType.Find(Constants.DefaultBonusType.Id);
                var contact = new Contact(Guid.NewGuid(), "Petrov Ivan", "79990000000", storage.Brand.Find(Constants.DefaultBrand.Id));
                // Two units at 100 make 200, paid as 150 in cash and 50 in default bonuses; the 50
                // is also recorded on the product line as paid with bonuses.
                var purchase = new Purchase("ext-1", "N1", Wednesday, contact, new Shop(Guid.NewGuid(), "S1", "Shop"), null, null,
                    new List<Payment> { new Payment(PaymentType.Cash, 150, null), new Payment(main, 50) },
                    new List<PurchaseProduct> { new PurchaseProduct(0, new Product(Guid.NewGuid(), "P1"), 100, 2, 200, 50) },
                    new List<PromoCodeInPurchase>(), new Dictionary<string, object> { ["channel"] = "web" },
                    PaymentForm.Credit, DeliveryMethod.Courier);
                purchaseId = purchase.Id;
                storage.Purchase.Add(purchase);
                // A bonus charge of 20 that expires one month after Wednesday, tied to this
                // purchase.
                storage.BonusCharge.Add(new BonusCharge(Guid.NewGuid(), contact, Money.FromDouble(20), Wednesday,
                    Wednesday.AddMonths(1), main, purchase, null));
                storage.SaveEvent("PurchaseCreated", new PurchaseCreatedEvent { PurchaseId = purchase.Id });
                storage.SaveChanges();
            }

            // A fresh context, so everything below is read back from the database.
            using (var storage = Storage(_workspaces[0]))
            {
                var purchase = storage.Purchase.Include(p => p.Contact).Include(p => p.Shop)
                    .Include(p => p.Products).ThenInclude(p => p.Product).Single(p => p.ExternalId == "ext-1");
                // No status is passed to the constructor, yet the saved purchase reads back as
                // Completed.
                Assert.Equal((purchaseId, "N1", PurchaseStatus.Completed, 200d, PaymentForm.Credit, DeliveryMethod.Courier),
                    (purchase.Id, purchase.Number, purchase.Status, purchase.Amount, purchase.PaymentForm, purchase.DeliveryMethod));
                Assert.Equal(("Petrov Ivan", "S1", "web"), (purchase.Contact.GetNameString(), purchase.Shop.Code, purchase.CustomFields["channel"].ToString()));
                var line = Assert.Single(purchase.Products);
                Assert.Equal(("P1", 100d, 2d, 200d, 50d), (line.Product.Code, line.Price, line.Quantity, line.Amount, line.PaidBonusesAmount));
                // Payments are sorted by type for a fixed order; the expected array assumes Cash
                // sorts before Bonus.
                Assert.Equal(new[] { (PaymentType.Cash, 150d, (Guid?)null), (PaymentType.Bonus, 50d, Constants.DefaultBonusType.Id) },
                    purchase.Payments.OrderBy(p => p.Type).Select(p => (p.Type, p.Amount, p.BonusTypeId)));
                var charge = Assert.Single(storage.BonusCharge.Where(c => c.Purchase.Id == purchaseId));
                Assert.Equal((20d, Constants.DefaultBonusType.Id), (charge.Amount, charge.TypeId));

                // The one logged event is still there after the reopen; DeleteEvent removes it by
                // id, leaving the log empty.
                var logged = Assert.Single(storage.GetEvents());
                Assert.Equal("PurchaseCreated", logged.Type);
                Assert.Contains(purchaseId.ToString(), logged.Body);
                storage.DeleteEvent(logged.Id);
                Assert.Empty(storage.GetEvents());
            }
        }

        [Fact]
        public void Root_promo_group_keeps_only_promotions_the_purchase_meets()
        {
            Contact contact, vip;
            Shop shopA, shopB;
            PromoCode code;
            using (var storage = NewWorkspace())
            {
                var brand = storage.Brand.Find(Constants.DefaultBrand.Id);
                contact = new Contact(Guid.NewGuid(), "Petrov Ivan", "79990000001", brand);
                vip = new Contact(Guid.NewGuid(), "Sidorov Oleg", "79990000002", brand);
                shopA = new Shop(Guid.NewGuid(), "A", "Shop A");
                shopB = new Shop(Guid.NewGuid(), "B", "Shop B");
                var shopC = new Shop(Guid.NewGuid(), "C", "Shop C");
                // No ContactInSegment row links anyone to everyone, yet promotions that use it
                // apply to every contact checked below; vips applies only through the row added
                // for vip.
                var everyone = new ContactSegment(Guid.NewGuid(), "everyone", true);
                var vips = new ContactSegment(Guid.NewGuid(), "vip", false);
                var shopsB = new ShopSegment(Guid.NewGuid(), "B shops", false, new[] { shopB.Id });
                var pool = new PromoCodePool(Guid.NewGuid(), false, false);
                code = new PromoCode(Guid.NewGuid(), "CODE1", pool, contact, null, null);
                // A nested group under the root; its name appears in every result below, because
                // Names lists a group's own name even when the group keeps no promotion.
                var child = new PromoGroup(Guid.NewGuid(), "child", PromoGroup.Root.Id, 1, BonusRule.Sum, DiscountRule.Sum, ExcludeRuleType.ByProduct, false, 0);
                storage.AddRange(contact, vip, shopA, shopB, shopC, everyone, vips, shopsB, code, child);
                storage.ContactInSegment.Add(new ContactInSegment(vip.Id, vips.Id));

                // The default promotion is valid from five days before to five days after
                // Wednesday, on all weekdays, for everyone, in shop A, with full payment and
                // pickup, and without a code pool; each named argument changes one condition so
                // that each promotion fails on that condition alone.
                Promotion Promo(string name, Guid? group = null, DateTime? finish = null, DayOfWeek[] days = null, Shop shop = null,
                    ShopSegment shopSegment = null, ContactSegment contacts = null, PromoCodePool codes = null,
                    PaymentForm form = PaymentForm.FullPayment, DeliveryMethod delivery = DeliveryMethod.Pickup) =>
                    new Promotion(Guid.NewGuid(), group ?? PromoGroup.Root.Id, name, "",
                        new PromoValidityPeriod(Wednesday.AddDays(-5), finish ?? Wednesday.AddDays(5), days ?? Enum.GetValues<DayOfWeek>(), null, null),
                        new List<ContactSegmentInPromotion> { new ContactSegmentInPromotion(contacts ?? everyone) },
                        shopSegment == null ? new List<ShopInPromotion> { new ShopInPromotion(shop ?? shopA) } : new List<ShopInPromotion>(),
                        shopSegment == null ? new List<ShopSegmentInPromotion>() : new List<ShopSegmentInPromotion> { new ShopSegmentInPromotion(shopSegment) },
                        0, new List<PurchaseBenefit> { new PurchaseBenefit(new Discount(10), new List<BenefitCondition>()) },
                        codes == null ? new List<PromoCodePoolInPromotion>() : new List<PromoCodePoolInPromotion> { new PromoCodePoolInPromotion(codes) },
                        new List<PaymentForm> { form }, new List<DeliveryMethod> { delivery });

                var stopped = Promo("stopped");
                stopped.Stop();
                storage.Promotion.AddRange(Promo("base"), Promo("in child", child.Id), stopped, Promo("expired", finish: Wednesday.AddDays(-1)),
                    Promo("weekend", days: new[] { DayOfWeek.Saturday, DayOfWeek.Sunday }), Promo("shop C", shop: shopC),
                    Promo("B segment", shopSegment: shopsB), Promo("vip", contacts: vips), Promo("with code", codes: pool),
                    Promo("credit", form: PaymentForm.Credit), Promo("courier", delivery: DeliveryMethod.Courier));
                storage.SaveChanges();
            }

            // Builds a purchase that varies one field from the default (the first contact, shop A,
            // Wednesday, full payment, pickup, no code) and answers the sorted names in the root
            // group; it also asserts that "with code" is the only promotion applied through a
            // code, and then only when a code is given.
            string Active(Contact who = null, Shop shop = null, DateTime? date = null, PaymentForm form = PaymentForm.FullPayment,
                DeliveryMethod delivery = DeliveryMethod.Pickup, PromoCode promoCode = null)
            {
                using var storage = Storage(_workspaces[0]);
                var promoCodes = promoCode == null ? new List<PromoCodeInPurchase>() : new List<PromoCodeInPurchase> { new PromoCodeInPurchase(promoCode) };
                // Each call opens a fresh storage on the first workspace created in this test.
                var result = Promotions(storage).GetRootPromoGroup(new Purchase("1", "1", date ?? Wednesday, who ?? contact, shop ?? shopA, null, null,
                    new List<Payment>(), new List<PurchaseProduct>(), promoCodes, null, form, delivery));
                Assert.Equal(promoCode == null ? "" : "with code", string.Join(",", result.AppliedPromoCodes.Select(a => a.Promotion.Name)));
                return string.Join(",", Names(result.Root).OrderBy(n => n));
            }

            // Filtered out: stopped, expired, weekend only, other shop, other shop segment, vip only, promo code, credit, courier.
            Assert.Equal("base,child,in child", Active());
            // Two days before Wednesday is still before expired's finish (one day before
            // Wednesday), so expired is kept.
            Assert.Equal("base,child,expired,in child", Active(date: Wednesday.AddDays(-2)));
            // Six days after Wednesday is past every promotion's finish (at most five days after),
            // so only the group name is left.
            Assert.Equal("child", Active(date: Wednesday.AddDays(6)));
            // Three days after Wednesday is a Saturday, still inside the five-day window, so
            // weekend is kept.
            Assert.Equal("base,child,in child,weekend", Active(date: new DateTime(2024, 1, 13, 12, 0, 0)));
            // Shop B drops every promotion tied to shop A and keeps the one whose shop segment
            // holds B.
            Assert.Equal("B segment,child", Active(shop: shopB));
            Assert.Equal("base,child,in child,vip", Active(who: vip));
            Assert.Equal("base,child,in child,with code", Active(promoCode: code));
            // A credit purchase drops every promotion that allows only full payment, which leaves
            // credit alone.
            Assert.Equal("child,credit", Active(form: PaymentForm.Credit));
            Assert.Equal("child,courier", Active(delivery: DeliveryMethod.Courier));
        }

        [Fact]
        public void Workspaces_do_not_see_each_others_promotions()
        {
            var names = new List<string>();
            foreach (var name in new[] { "first", "second" })
            {
                using var storage = NewWorkspace();
                var shop = new Shop(Guid.NewGuid(), "S", "Shop");
                var everyone = new ContactSegment(Guid.NewGuid(), "everyone", true);
                storage.Promotion.Add(new Promotion(Guid.NewGuid(), PromoGroup.Root.Id, name, "",
                    new PromoValidityPeriod(Wednesday.AddDays(-1), Wednesday.AddDays(1), Enum.GetValues<DayOfWeek>(), null, null),
                    new List<ContactSegmentInPromotion> { new ContactSegmentInPromotion(everyone) },
                    new List<ShopInPromotion> { new ShopInPromotion(shop) }, new List<ShopSegmentInPromotion>(), 0,
                    new List<PurchaseBenefit>(), new List<PromoCodePoolInPromotion>(),
                    new List<PaymentForm> { PaymentForm.FullPayment }, new List<DeliveryMethod> { DeliveryMethod.Pickup }));
                storage.SaveChanges();

                // The contact is never saved and has no brand; the one promotion applies to
                // everyone anyway.
                var purchase = new Purchase("1", "1", Wednesday, new Contact(Guid.NewGuid(), "Petrov Ivan", "7999", null), shop, null, null,
                    new List<Payment>(), new List<PurchaseProduct>(), new List<PromoCodeInPurchase>(), null, PaymentForm.FullPayment, DeliveryMethod.Pickup);
                // Each workspace's root group must list only the promotion saved in that same
                // workspace.
                names.Add(string.Join(",", Names(Promotions(storage).GetRootPromoGroup(purchase).Root)));
            }

            Assert.Equal(new[] { "first", "second" }, names);
        }

        /// <summary>
        /// Builds PromotionStorage by hand over one DbStorage; _cache is the same for both
        /// workspaces in the isolation test, so a cache entry shared across workspaces would show
        /// there.
        /// </summary>
        private PromotionStorage Promotions(DbStorage storage) =>
            new PromotionStorage(storage, _cache, new ContactSegmentStorage(storage, _cache), new ContactInSegmentStorage(storage),
                new ProductInSegmentStorage(storage), new ProductSegmentStorage(storage, _cache), new PriceListStorage(storage, _cache),
                new ProductPriceStorage(storage), new ShopSegmentStorage(storage, _cache), new BonusTypeStorage(storage, _cache),
                new CalculateReCheckerStore());

        /// <summary>
        /// Flattens the tree depth-first, listing each group's name before its contents; a root
        /// holding base and child, with child holding in child, gives base, child, in child.
        /// </summary>
        private static IEnumerable<string> Names(PromoGroup group) =>
            group.Nodes.SelectMany(n => n is PromoGroup child ? Names(child).Prepend(child.Name) : new[] { ((Promotion)n).Name });

        /// <summary>
        /// Reopens each recorded workspace and deletes its database, including any whose test
        /// failed midway.
        /// </summary>
        public void Dispose()
        {
            foreach (var workspace in _workspaces)
            {
                using var storage = Storage(workspace);
                storage.DeleteWorkspace();
            }
        }
    }
}
