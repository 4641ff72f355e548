/*
 * Drives the processing host end to end. Each test publishes integration events under a handler
 * name, with its own workspace id stamped on them. It then polls that workspace's database, or the
 * purchase calculation endpoint, until the expected state appears. Every test instance gets a new
 * workspace from the shared ProcessingFixture, so fixed codes such as S1 or CARD-1 stay within one
 * test. Most tests end by checking that the fixture's bystander workspace holds none of the data,
 * which shows events land only in the workspace they name. Later events that refer to earlier
 * records are sent only after a wait confirms those records are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.Cashdesk;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.IntegrationEvents.PriceList;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Loyalty.Processing.Application;
using Talneren.Loyalty.Processing.Storage;
using Xunit;
using Domain = Talneren.Loyalty.Processing.Domain;

namespace Talneren.Loyalty.Processing.Tests
{
    /// <summary>
    /// Master data sent on the exchange as the CRM sends it reaches its handler in the workspace the event names;
    /// the bystander workspace keeps nothing of it.
    /// </summary>
    [Collection("Processing host")]
    public class EventHandlerTests
    {
        /// <summary>
        /// Id of the default bonus type, used as the type of every charge, expense and allowed
        /// payment in these tests.
        /// </summary>
        private static readonly Guid Main = Constants.DefaultBonusType.Id;
        private readonly ProcessingFixture _host;
        private readonly Guid _workspace;

        public EventHandlerTests(ProcessingFixture host)
        {
            _host = host;
            // xUnit builds a new instance for each test, so each test gets a fresh workspace from
            // the shared host.
            _workspace = host.AddWorkspace();
        }

        private void Send(string name, IntegrationEvent @event)
        {
            // The workspace id is set here, so callers leave it out of their events; it decides
            // which workspace receives the event.
            @event.WorkspaceId = _workspace;
            _host.Publish(name, @event);
        }

        /// <summary>
        /// Waits on the test's own workspace; the message names what never became true.
        /// </summary>
        private void Until(Func<DbStorage, bool> holds, string failure) => _host.Until(_workspace, holds, failure);

        /// <summary>
        /// Runs one query on the bystander workspace. Any match there means the data reached a
        /// workspace the event did not name.
        /// </summary>
        private void Untouched(Func<DbStorage, bool> holdsAny) => Assert.False(_host.Db(_host.Bystander, holdsAny), "the bystander workspace changed");

        /// <summary>
        /// Builds "c" plus the first 10 hex digits of a new Guid, so codes from different tests and
        /// runs do not meet, including in the bystander checks.
        /// </summary>
        private static string NewCode() => "c" + Guid.NewGuid().ToString("N")[..10];

        /// <summary>
        /// Creates a contact of the default brand with a random seven-digit phone suffix. It
        /// returns only after the contact is stored, so cards, charges and codes sent next can
        /// refer to it.
        /// </summary>
        private Guid Contact(string name = "Ivan")
        {
            var id = Guid.NewGuid();
            Send("ContactCreated", new ContactCreatedEvent { RecordId = id, ContactId = id, Name = name, Phone = "+7 999 " + Random.Shared.Next(1000000, 9999999), BrandId = Constants.DefaultBrand.Id });
            Until(s => s.Contact.Any(c => c.Id == id), "contact not created");
            return id;
        }

        [Fact]
        public void Cards_are_created_updated_and_deleted()
        {
            var (contact, id, number) = (Contact(), Guid.NewGuid(), NewCode());

            Send("CardCreated", new CardCreatedEvent { RecordId = id, CardId = id, Number = number, ContactId = contact });
            // Each step waits for the one before it, so the update and the delete find an existing
            // card.
            Until(s => s.Card.Any(c => c.Id == id && c.Contact.Id == contact), "card not created");
            Send("CardUpdated", new CardUpdatedEvent { RecordId = id, CardId = id, Number = number, ContactId = contact, State = CardState.Blocked });
            Until(s => s.Card.Any(c => c.Id == id && c.State == Domain.CardState.Blocked), "card not blocked");
            Send("CardDeleted", new CardDeletedEvent { RecordId = id });
            Until(s => !s.Card.Any(c => c.Id == id), "card not deleted");
            // Neither the card number nor its contact may appear in the bystander workspace.
            Untouched(s => s.Card.Any(c => c.Number == number) || s.Contact.Any(c => c.Id == contact));
        }

        [Fact]
        public void Contacts_are_created_updated_merged_and_deleted()
        {
            // Two contacts: golden keeps its id through the merge, and merged is folded into it.
            var (golden, merged, card, charge) = (Contact("Anna"), Contact("Anna K"), Guid.NewGuid(), Guid.NewGuid());
            Send("ContactUpdated", new ContactUpdatedEvent { RecordId = golden, ContactId = golden, FirstName = "Anne", Surname = "Petrova", Phone = "8 (912) 555-11-22", BrandId = Constants.DefaultBrand.Id });
            // The phone is stored as digits only, with the leading 8 turned into 7: "8 (912)
            // 555-11-22" becomes 79125551122.
            Until(s => s.Contact.Any(c => c.Id == golden && c.Name.FirstName == "Anne" && c.Phone == "79125551122"), "contact not updated");

            Send("CardCreated", new CardCreatedEvent { RecordId = card, CardId = card, Number = NewCode(), ContactId = merged });
            Send("BonusCharged", new BonusChargedEvent { Id = charge, ContactId = merged, TypeId = Main, Amount = 5, StartDate = DateTime.Now, FinishDate = DateTime.Now.AddDays(1) });
            // Both records must exist under the merged contact before the merge event is sent, so
            // the merge has a card and a charge to move.
            Until(s => s.Card.Any(c => c.Id == card) && s.BonusCharge.Any(c => c.Id == charge), "card or charge not stored");
            Send("ContactMerged", new ContactMergedEvent { GoldenRecordId = golden, MergeRecordIds = new List<Guid> { merged } });
            // After the merge, the merged contact is gone and its card and charge point at the
            // golden record.
            Until(s => !s.Contact.Any(c => c.Id == merged) && s.Card.Any(c => c.Id == card && c.Contact.Id == golden)
                && s.BonusCharge.Any(c => c.Id == charge && c.Contact.Id == golden), "contact not merged");

            var gone = Contact("Oleg"); // the store keeps a contact that has cards or bonuses (Restrict)
            Send("ContactDeleted", new ContactDeletedEvent { RecordId = gone });
            Until(s => !s.Contact.Any(c => c.Id == gone), "contact not deleted");
            Untouched(s => s.Contact.Any(c => c.Id == golden || c.Id == merged || c.Id == gone));
        }

        [Fact]
        public void Products_and_shops_are_stored()
        {
            var (product, other, shop, code) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), NewCode());

            Send("ProductCreated", new ProductCreatedEvent { RecordId = product, ProductId = product, Code = code, Name = "Tea" });
            // An update for a product the workspace has never seen still stores it, since the wait
            // below counts both products.
            Send("ProductUpdated", new ProductUpdatedEvent { RecordId = other, ProductId = other, Code = code + "u", Name = "Coffee" });
            Send("ShopCreated", new ShopCreatedEvent { RecordId = shop, ShopId = shop, Code = code, Name = "Shop" });
            Until(s => s.Product.Count(p => p.Id == product || p.Id == other) == 2 && s.Shop.Any(p => p.Id == shop), "product or shop not stored");
            // Changing the code of an existing product updates it in place under the same id.
            Send("ProductUpdated", new ProductUpdatedEvent { RecordId = product, ProductId = product, Code = code + "n", Name = "Green tea" });
            Until(s => s.Product.Any(p => p.Id == product && p.Code == code + "n"), "product code not updated");

            Send("ShopUpdated", new ShopUpdatedEvent { RecordId = shop, ShopId = shop, Code = code, Name = "Corner shop" });
            Until(s => s.Shop.Any(p => p.Id == shop && p.Name == "Corner shop"), "shop not renamed");
            Send("ShopDeleted", new ShopDeletedEvent { RecordId = shop });
            Until(s => !s.Shop.Any(p => p.Id == shop), "shop not deleted");
            // The products are what remains in the test workspace, so the bystander must lack
            // them.
            Untouched(s => s.Product.Any(p => p.Id == product || p.Id == other));
        }

        [Fact]
        public void Segments_add_and_remove_ids_once_each()
        {
            var (contacts, products, shops) = (new[] { Contact(), Contact() }, new[] { Guid.NewGuid(), Guid.NewGuid() }, new[] { Guid.NewGuid(), Guid.NewGuid() });
            for (var i = 0; i < 2; i++)
            {
                Send("ProductCreated", new ProductCreatedEvent { ProductId = products[i], Code = NewCode() });
                Send("ShopCreated", new ShopCreatedEvent { ShopId = shops[i], Code = NewCode(), Name = "Shop" });
            }
            // Segments are created only after all four records are stored, so the added ids refer
            // to existing rows.
            Until(s => s.Product.Count(p => products.Contains(p.Id)) + s.Shop.Count(p => shops.Contains(p.Id)) == 4, "products or shops not stored");

            var segment = Guid.NewGuid();
            // Sends the same membership change, given as indexes into the arrays above, to the
            // contact, product and shop segments that share one id. The event name picks the
            // handler. The payload is an Updated event even when the name says Created.
            void Segments(string change, int[] added, int[] removed)
            {
                Send("ContactSegment" + change, new ContactSegmentUpdatedEvent { SegmentId = segment, Name = "vip", AddedIds = added.Select(i => contacts[i]).ToArray(), RemovedIds = removed.Select(i => contacts[i]).ToArray() });
                Send("ProductSegment" + change, new ProductSegmentUpdatedEvent { SegmentId = segment, Name = "tea", AddedIds = added.Select(i => products[i]).ToArray(), RemovedIds = removed.Select(i => products[i]).ToArray() });
                Send("ShopSegment" + change, new ShopSegmentUpdatedEvent { SegmentId = segment, Name = "north", AddedIds = added.Select(i => shops[i]).ToArray(), RemovedIds = removed.Select(i => shops[i]).ToArray() });
            }
            // True when each of the three segments holds exactly the given members once. Ids are
            // sorted in memory after AsEnumerable and compared in sequence, so a duplicate or
            // missing id fails. Contact and product members are rows in link tables. Shop members
            // are an id array on the segment, read with AsNoTracking so it comes from the
            // database, with a missing array treated as empty.
            bool Members(DbStorage s, params int[] members) =>
                s.ContactInSegment.Where(c => c.SegmentId == segment).Select(c => c.ContactId).AsEnumerable().OrderBy(g => g).SequenceEqual(members.Select(i => contacts[i]).OrderBy(g => g))
                && s.ProductInSegment.Where(c => c.SegmentId == segment).Select(c => c.ProductId).AsEnumerable().OrderBy(g => g).SequenceEqual(members.Select(i => products[i]).OrderBy(g => g))
                && (s.ShopSegment.AsNoTracking().Where(c => c.Id == segment).Select(c => c.ShopIds).FirstOrDefault() ?? Array.Empty<Guid>()).OrderBy(g => g).SequenceEqual(members.Select(i => shops[i]).OrderBy(g => g));

            // The segments start with no members, so the updates below start from empty.
            Segments("Created", new int[0], new int[0]);
            Until(s => s.ContactSegment.Any(c => c.Id == segment) && s.ProductSegment.Any(c => c.Id == segment) && s.ShopSegment.Any(c => c.Id == segment), "segments not created");
            Segments("Updated", new[] { 0, 1 }, new int[0]);
            Until(s => Members(s, 0, 1), "ids not added");
            // Adding 0 again while removing 1 must leave 0 listed once.
            Segments("Updated", new[] { 0 }, new[] { 1 });
            Until(s => Members(s, 0), "ids not removed, or added twice");
            // The segment id must not exist in the bystander as any of the three kinds.
            Untouched(s => s.ContactSegment.Any(c => c.Id == segment) || s.ProductSegment.Any(c => c.Id == segment) || s.ShopSegment.Any(c => c.Id == segment));
        }

        [Fact]
        public void Promo_codes_and_pools_are_stored_and_updated()
        {
            var (pool, code, contact, text) = (Guid.NewGuid(), Guid.NewGuid(), Contact(), NewCode());
            Send("PromoCodePoolCreated", new PromoCodePoolCreatedEvent { RecordId = pool, PoolId = pool, CanUseManyTimes = false });
            Until(s => s.PromoCodePool.Any(p => p.Id == pool), "pool not created");
            // The code refers to the pool, which was waited for first, and to the contact created
            // above.
            Send("PromoCodeCreated", new PromoCodeCreatedEvent { RecordId = code, PromoCodeId = code, Code = text, PoolId = pool, ContactId = contact });
            Until(s => s.PromoCode.Any(p => p.Id == code && p.Pool.Id == pool && p.Contact.Id == contact), "promo code not created");

            Send("PromoCodePoolUpdated", new PromoCodePoolUpdatedEvent { RecordId = pool, PoolId = pool, CanUseManyTimes = true, IsLimitValidity = true });
            // The update leaves out ContactId, and the waits below expect the stored contact link
            // to be cleared along with the new finish date.
            Send("PromoCodeUpdated", new PromoCodeUpdatedEvent { RecordId = code, PromoCodeId = code, Code = text, PoolId = pool, FinishDate = new DateTime(2030, 1, 1) });
            Until(s => s.PromoCodePool.Any(p => p.Id == pool && p.CanUseManyTimes && p.IsLimitValidity), "pool not updated");
            Until(s => s.PromoCode.Any(p => p.Id == code && p.FinishDate == new DateTime(2030, 1, 1)), "code not updated");
            Until(s => s.PromoCode.Any(p => p.Id == code && p.Contact == null), "code still has its contact");
            Untouched(s => s.PromoCode.Any(p => p.Id == code) || s.PromoCodePool.Any(p => p.Id == pool));
        }

        [Fact]
        public void Cashdesks_brands_and_bonus_types_are_stored_updated_and_deleted()
        {
            var (id, code) = (Guid.NewGuid(), NewCode());
            Send("CashdeskCreated", new CashdeskCreatedEvent { RecordId = id, CashdeskId = id, Code = code });
            Send("CashdeskUpdated", new CashdeskUpdatedEvent { RecordId = id, CashdeskId = id, Code = code });
            Send("BrandCreated", new BrandCreatedEvent { RecordId = id, BrandId = id, Code = code, CashBoxSmsSenderName = "ACME" });
            Send("BonusTypeCreated", new BonusTypeCreatedEvent { RecordId = id, BonusTypeId = id, Code = code });
            // Count == 1 also shows that the update sent after the create did not add a second
            // cashdesk row.
            Until(s => s.Cashdesk.Count(c => c.Id == id) == 1 && s.Brand.Any(b => b.Id == id) && s.BonusType.Any(b => b.Id == id), "not created");

            Send("BrandUpdated", new BrandUpdatedEvent { RecordId = id, BrandId = id, Code = code, CashBoxSmsSenderName = "NEW", NeedSendSmsFromCashBox = true });
            Send("BonusTypeUpdated", new BonusTypeUpdatedEvent { RecordId = id, BonusTypeId = id, Code = code, AllowRefunds = true });
            // The brand and bonus type flags go from their create-time values to true, while Code
            // is sent again unchanged.
            Until(s => s.Brand.Any(b => b.Id == id && b.CashBoxSmsSenderName == "NEW" && b.NeedSendSmsFromCashBox) && s.BonusType.Any(b => b.Id == id && b.AllowRefunds), "not updated");

            Send("BrandDeleted", new BrandDeletedEvent { RecordId = id });
            Send("BonusTypeDeleted", new BonusTypeDeletedEvent { RecordId = id });
            Until(s => !s.Brand.Any(b => b.Id == id) && !s.BonusType.Any(b => b.Id == id), "not deleted");
            // Only the cashdesk remains in the test workspace, and the bystander must not have it.
            Untouched(s => s.Cashdesk.Any(c => c.Id == id));
        }

        [Fact]
        public void Price_lists_keep_product_prices_until_one_is_deleted()
        {
            var (product, list) = (Guid.NewGuid(), Guid.NewGuid());
            Send("ProductCreated", new ProductCreatedEvent { ProductId = product, Code = NewCode() });
            Until(s => s.Product.Any(p => p.Id == product), "product not created");
            // Returns null when the list has no price for the product, so a deleted price is told
            // apart from a price of 0.
            double? Price(DbStorage s) => s.ProductPrice.Where(p => p.PriceListId == list && p.ProductId == product).Select(p => (double?)p.Price).FirstOrDefault();

            // PriceListUpdated for an unknown list creates it with the changed prices. The second
            // update renames it and replaces 45 with 40.
            Send("PriceListUpdated", new PriceListUpdatedEvent { RecordId = list, Name = "sale", ChangedPrices = new[] { new ProductPriceDto { ProductId = product, Price = 45 } } });
            Until(s => s.PriceList.Any(l => l.Id == list && l.Name == "sale") && Price(s) == 45, "price list not created");
            Send("PriceListUpdated", new PriceListUpdatedEvent { RecordId = list, Name = "autumn", ChangedPrices = new[] { new ProductPriceDto { ProductId = product, Price = 40 } } });
            Until(s => s.PriceList.Any(l => l.Id == list && l.Name == "autumn") && Price(s) == 40, "price list not updated");
            // The delete names one list and product pair, and the wait expects that price row to
            // be gone.
            Send("ProductPriceDeleted", new ProductPriceDeletedEvent { ProductId = product, PriceListId = list });
            Until(s => Price(s) == null, "price not deleted");
            Untouched(s => s.PriceList.Any(l => l.Id == list));
        }

        [Fact]
        public void Promo_groups_keep_their_rules()
        {
            var id = Guid.NewGuid();
            // Created under the root group with every rule field set away from its default, so the
            // wait can tell each one was stored.
            Send("PromoGroupCreated", new PromoGroupCreatedEvent
            {
                RecordId = id, Name = "weekend", ParentGroupId = Domain.PromoGroup.Root.Id, Priority = 3, BonusRule = BonusRule.MaximumProfit,
                DiscountRule = DiscountRule.Exclude, DiscountRuleExcludedType = ExcludeRuleType.OnPurchase, UseMaxDiscount = true, MaxDiscountAmount = 30
            });
            Until(s => s.PromoGroup.Any(g => g.Id == id && g.BonusRule == Domain.BonusRule.MaximumProfit && g.DiscountRule == Domain.DiscountRule.Exclude
                && g.DiscountRuleExcludedType == Domain.ExcludeRuleType.OnPurchase && g.UseMaxDiscount && g.MaxDiscountAmount == 30 && g.Priority == 3), "group not created");
            // The update sends no UseMaxDiscount, and the wait expects it false, so fields left
            // out of an update do not carry over from the earlier event.
            Send("PromoGroupUpdated", new PromoGroupUpdatedEvent { RecordId = id, Name = "weekend", ParentGroupId = Domain.PromoGroup.Root.Id, DiscountRule = DiscountRule.OneByOne });
            Until(s => s.PromoGroup.Any(g => g.Id == id && g.DiscountRule == Domain.DiscountRule.OneByOne && !g.UseMaxDiscount), "group not updated");
            Send("PromoGroupDeleted", new PromoGroupDeletedEvent { RecordId = id });
            Until(s => !s.PromoGroup.Any(g => g.Id == id), "group not deleted");
            Untouched(s => s.PromoGroup.Any(g => g.Id == id));
        }

        /// <summary>Shop S1, a contact with card CARD-1, product P1 and an all-contacts segment; calculate for 1 x P1 at 100.</summary>
        private (Guid Shop, Guid Contact, Guid Everyone) CashDesk()
        {
            var (shop, contact, card, everyone) = (Guid.NewGuid(), Contact(), Guid.NewGuid(), Guid.NewGuid());
            Send("ShopCreated", new ShopCreatedEvent { ShopId = shop, Code = "S1", Name = "Shop" });
            Send("CardCreated", new CardCreatedEvent { CardId = card, Number = "CARD-1", ContactId = contact });
            Send("ProductCreated", new ProductCreatedEvent { ProductId = Guid.NewGuid(), Code = "P1" });
            // All = true makes this the every-contact segment that the launched promotion below
            // targets.
            Send("ContactSegmentCreated", new ContactSegmentCreatedEvent { SegmentId = everyone, Name = "everyone", All = true });
            // Returns only when all four records are stored, so the calculate calls that follow
            // can find them.
            Until(s => s.Shop.Any(x => x.Id == shop) && s.Card.Any(x => x.Id == card) && s.Product.Any(x => x.Code == "P1") && s.ContactSegment.Any(x => x.Id == everyone),
                "cash desk data not stored");
            return (shop, contact, everyone);
        }

        /// <summary>
        /// Asks the test workspace's calculation endpoint to price one P1 at 100, bought now with
        /// CARD-1 in shop S1, and returns the JSON answer.
        /// </summary>
        private System.Text.Json.JsonElement Calculate() => _host.Ok(_workspace, "purchase/calculate", new
        {
            client = new { cardNumber = "CARD-1" }, date = DateTime.Now, shopCode = "S1",
            products = new[] { new { index = 0, code = "P1", price = 100, quantity = 1 } }
        });

        [Fact]
        public void A_launched_promotion_applies_until_it_is_stopped()
        {
            var (shop, _, everyone) = CashDesk();
            var promo = Guid.NewGuid();
            // The promotion is valid from yesterday to tomorrow on every weekday, in the new shop
            // and for every contact. It gives a 20 % purchase discount and allows up to 30 % bonus
            // payment.
            Send("PromoLaunched", new PromoLaunchedEvent
            {
                RecordId = promo, PromoId = promo, PromoGroupId = Domain.PromoGroup.Root.Id, Name = "Twenty", Description = "",
                ValidityPeriod = new PromoValidityPeriodDto { StartDate = DateTime.Now.AddDays(-1), FinishDate = DateTime.Now.AddDays(1), DayOfWeeks = Enum.GetValues<DayOfWeek>() },
                Shops = new[] { shop }, ShopSegments = Array.Empty<Guid>(), ContactSegments = new[] { everyone }, PromoCodePools = Array.Empty<Guid>(),
                PaymentForms = new List<PaymentForm> { PaymentForm.FullPayment }, DeliveryMethods = new List<DeliveryMethod> { DeliveryMethod.Pickup },
                Benefits = new[]
                {
                    new PurchaseBenefitDto { Type = BenefitType.Discount, Discount = new Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit.DiscountDto { Type = TargetType.ForPurchase, Amount = 20, AmountType = AmountType.Percent } },
                    new PurchaseBenefitDto { Type = BenefitType.AllowBonusPayment, AllowBonusPayment = new Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit.AllowBonusPaymentDto { BonusType = Main, AmountTo = 30, TargetType = TargetType.ForPurchase } }
                }
            });
            // Polls the calculation until 20 % of the single 100 line shows as a discount of 20.
            ProcessingFixture.Wait(() => Calculate().GetProperty("productDiscounts")[0].GetProperty("discount").GetDouble() == 20, "the launched promotion does not apply");
            Assert.Equal("Twenty", Calculate().GetProperty("activatedPromotions")[0].GetProperty("name").GetString());

            Send("PromoStopped", new PromoStoppedEvent { RecordId = promo, PromoId = promo });
            // After PromoStopped, the same calculation must drop back to no discount.
            ProcessingFixture.Wait(() => Calculate().GetProperty("productDiscounts")[0].GetProperty("discount").GetDouble() == 0, "the stopped promotion still applies");
            Untouched(s => s.Promotion.Any(p => p.Id == promo));
        }

        [Fact]
        public void Bonus_charges_and_expenses_and_their_deletions_show_in_the_balance()
        {
            var (_, contact, _) = CashDesk();
            var (charge, expense) = (Guid.NewGuid(), Guid.NewGuid());
            // Polls the calculation until the card owner's bonus balance equals the expected
            // value.
            void Balance(double expected) =>
                ProcessingFixture.Wait(() => Calculate().GetProperty("bonusBalance").GetDouble() == expected, "balance is not " + expected);

            // The charge started a day ago and runs 30 more days, so it counts in today's balance
            // of 100.
            Send("BonusCharged", new BonusChargedEvent { Id = charge, ContactId = contact, TypeId = Main, Amount = 100, StartDate = DateTime.Now.AddDays(-1), FinishDate = DateTime.Now.AddDays(30) });
            Balance(100);
            // An expense of 30 dated an hour ago lowers the balance to 70. Deleting the expense
            // restores 100, and deleting the charge leaves 0.
            Send("BonusExpensed", new BonusExpensedEvent { Id = expense, ContactId = contact, TypeId = Main, Amount = 30, Date = DateTime.Now.AddHours(-1) });
            Balance(70);
            Send("BonusExpenseDeleted", new BonusExpenseDeletedEvent { RecordId = expense });
            Balance(100);
            Send("BonusChargeDeleted", new BonusChargeDeletedEvent { RecordId = charge });
            Balance(0);
            Untouched(s => s.BonusCharge.Any(c => c.Id == charge));
        }

        [Fact]
        public void A_deleted_purchase_is_removed()
        {
            CashDesk();
            // Registers purchase R-9 through the API, paid 100 in cash, so there is a stored
            // purchase to delete.
            _host.Ok(_workspace, "purchase/create", new
            {
                code = "R-9", client = new { cardNumber = "CARD-1" }, date = DateTime.Now, shopCode = "S1",
                products = new[] { new { index = 0, code = "P1", price = 100, quantity = 1 } }, payments = new[] { new { type = Domain.PaymentType.Cash, amount = 100 } }
            });
            // Reads the stored id by its external code, since the delete event refers to that id,
            // not to R-9.
            var purchase = _host.Db(_workspace, s => s.Purchase.Single(p => p.ExternalId == "R-9").Id);

            Send("PurchaseDeleted", new PurchaseDeletedEvent { RecordId = purchase });
            Until(s => !s.Purchase.Any(p => p.Id == purchase), "purchase not deleted");
        }

        [Fact]
        public void A_deleted_workspace_leaves_the_registry_and_its_database_is_dropped()
        {
            // The event carries nothing but the workspace id that Send sets.
            Send("WorkspaceDeleted", new WorkspaceDeletedEvent());
            ProcessingFixture.Wait(() => !_host.Registered(_workspace), "workspace still registered");
            // Drops pooled Npgsql connections, which may still be open to the workspace database;
            // PostgreSQL will not drop a database that has open connections.
            NpgsqlConnection.ClearAllPools();
            // Lists all databases through the bystander's connection and waits until none of their
            // names ends with the workspace id.
            ProcessingFixture.Wait(() => !_host.Db(_host.Bystander, s => s.Database
                .SqlQueryRaw<string>("SELECT datname AS \"Value\" FROM pg_database").AsEnumerable().Any(d => d.EndsWith(_workspace.ToString()))), "database not dropped");
            // The bystander stays registered after another workspace is deleted.
            Assert.True(_host.Registered(_host.Bystander));
        }
    }
}
