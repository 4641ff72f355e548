/*
 * Drives the PersonalArea service end to end through the shared fixture. Each test publishes CRM
 * or Processing events on the exchange with Publish, then polls the service's storage with Db
 * until the handlers have written the expected rows, and then asserts on what it read. Handling is
 * asynchronous, so every check after a publish goes through the polling overload of Db rather than
 * a single read. All tests share one host and database, so every record uses fresh Guids, phone
 * numbers and codes, which keeps tests from seeing each other's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.BlackList;
using Talneren.Loyalty.IntegrationEvents.BonusType;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Refund;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;
using Talneren.Loyalty.PersonalArea.Application;
using Xunit;

namespace Talneren.Loyalty.PersonalArea.Tests
{
    /// <summary>Events fed in on the exchange as the CRM and Processing publish them, checked in the database.</summary>
    [Collection("PersonalArea")]
    public class EventTests
    {
        /// <summary>
        /// Id of the default bonus type. Charges, expenses and bonus payments below use it, and the
        /// purchase test expects its code to read as main.
        /// </summary>
        private static readonly Guid MainBonusType = Constants.DefaultBonusType.Id;
        /// <summary>
        /// Fixed shop id that the purchase event points at.
        /// </summary>
        private static readonly Guid CardsMobileShop = new("35efc3f1-eeca-43f6-afd1-811d7ea5dea1");

        /// <summary>
        /// One fixture is shared by every test in the collection, so no test here may count on an
        /// empty database.
        /// </summary>
        private readonly PersonalAreaFixture _pa;

        public EventTests(PersonalAreaFixture pa)
        {
            _pa = pa;
        }

        [Fact]
        public void Black_list_items_go_to_the_phone_or_email_list()
        {
            var (phoneId, emailId) = (Guid.NewGuid(), Guid.NewGuid());
            var phone = PersonalAreaFixture.NewPhone();

            // The phone item arrives with a leading plus and is expected to be stored without it.
            // The email item arrives in mixed case and is expected in lower case. The Db call
            // waits until both rows exist.
            _pa.Publish("BlackListItemCreated", new BlackListItemCreatedEvent { Id = phoneId, Value = "+" + phone });
            _pa.Publish("BlackListItemCreated", new BlackListItemCreatedEvent { RecordId = emailId, Value = "Spam" + phone + "@Mail.Example" });
            _pa.Db(s => s.PhoneBlackList.Any(i => i.Id == phoneId && i.Phone == phone)
                && s.EmailBlackList.Any(i => i.Id == emailId && i.Email == "spam" + phone + "@mail.example"), found => found);

            // Updating the phone item with an email value is expected to move it from the phone
            // list to the email list. Deleting the email item removes it, so the email list ends
            // up holding only the moved address.
            _pa.Publish("BlackListItemUpdated", new BlackListItemUpdatedEvent { RecordId = phoneId, Value = "moved" + phone + "@mail.example" });
            _pa.Publish("BlackListItemDeleted", new BlackListItemDeletedEvent { RecordId = emailId });
            _pa.Db(s => (s.PhoneBlackList.Any(i => i.Id == phoneId), s.EmailBlackList.Where(i => i.Id == phoneId || i.Id == emailId).Select(i => i.Email).ToList()),
                r => !r.Item1 && r.Item2.SequenceEqual(new[] { "moved" + phone + "@mail.example" }));
        }

        [Fact]
        public void Bonus_types_brands_shops_products_and_reference_lists_are_upserted()
        {
            // The code is c followed by the first ten hex digits of a new Guid, so it is unique
            // per run. The same id is reused for every reference type because each lives in its
            // own table.
            var (id, code) = (Guid.NewGuid(), "c" + Guid.NewGuid().ToString("N")[..10]);

            _pa.Publish("BonusTypeCreated", new BonusTypeCreatedEvent { RecordId = id, Code = code });
            _pa.Publish("BrandCreated", new BrandCreatedEvent { RecordId = id, Code = code, PersonalAreaSmsSenderName = "ACME", PersonalAreaSmsTemplate = "[#Code#]" });
            _pa.Publish("ShopCreated", new ShopCreatedEvent { RecordId = id, Code = code, Name = "Shop" });
            _pa.Publish("ProductCreated", new ProductCreatedEvent { RecordId = id, Code = code, Name = "Tea" });
            _pa.Publish("SubscriptionTypeCreated", new SubscriptionTypeCreatedEvent { RecordId = id, Code = code });
            _pa.Publish("UnsubscribeReasonCreated", new UnsubscribeReasonCreatedEvent { RecordId = id, Code = code });
            _pa.Publish("ContactEventTypeCreated", new ContactEventTypeCreatedEvent { RecordId = id, Code = code, IsActive = true });
            // Codes yields seven values, one per table, and the wait ends only when all seven
            // equal the code.
            _pa.Db(s => Codes(s, id), codes => codes.All(c => c == code));

            _pa.Publish("BonusTypeUpdated", new BonusTypeUpdatedEvent { RecordId = id, Code = code + "u" });
            _pa.Publish("BrandUpdated", new BrandUpdatedEvent { RecordId = id, Code = code + "u", PersonalAreaSmsSenderName = "NEW" });
            _pa.Publish("ShopUpdated", new ShopUpdatedEvent { RecordId = id, Code = code + "u", Name = "Shop" });
            _pa.Publish("ProductUpdated", new ProductUpdatedEvent { RecordId = id, Code = code + "u", Name = "Tea" });
            _pa.Publish("SubscriptionTypeUpdated", new SubscriptionTypeUpdatedEvent { RecordId = id, Code = code + "u" });
            _pa.Publish("UnsubscribeReasonUpdated", new UnsubscribeReasonUpdatedEvent { RecordId = id, Code = code + "u" });
            _pa.Publish("ContactEventTypeUpdated", new ContactEventTypeUpdatedEvent { RecordId = id, Code = code + "u", IsActive = false });
            _pa.Db(s => Codes(s, id), codes => codes.All(c => c == code + "u"));
            Assert.Equal(("NEW", false), _pa.Db(s => (s.Brand.Find(id).SmsSenderName, s.ContactEventType.Find(id).IsActive)));

            _pa.Publish("BonusTypeDeleted", new BonusTypeDeletedEvent { RecordId = id });
            _pa.Publish("BrandDeleted", new BrandDeletedEvent { RecordId = id });
            _pa.Publish("ShopDeleted", new ShopDeletedEvent { RecordId = id });
            // Only bonus types, brands and shops are deleted, so only the first three entries of
            // Codes are expected to turn null, while the other four rows stay.
            _pa.Db(s => Codes(s, id), codes => codes.Take(3).All(c => c == null));
        }

        /// <summary>
        /// Looks the id up in seven tables in a fixed order and yields null for any table without
        /// that row, so creation, update and deletion can be checked by position.
        /// </summary>
        private static string[] Codes(IStorage s, Guid id) => new[]
        {
            s.BonusType.Find(id)?.Code, s.Brand.Find(id)?.Code, s.Shop.Find(id)?.Code, s.Product.Find(id)?.Code,
            s.SubscriptionType.Find(id)?.Code, s.UnsubscribeReason.Find(id)?.Code, s.ContactEventType.Find(id)?.Code
        };

        [Fact]
        public void Cards_are_created_updated_and_deleted()
        {
            // The contact is created through the HTTP API first, so the card event refers to a
            // contact the service already holds.
            var contactId = _pa.CreateContact(new { phone = PersonalAreaFixture.NewPhone() });
            var (id, number) = (Guid.NewGuid(), "99" + PersonalAreaFixture.NewPhone());

            _pa.Publish("CardCreated", new CardCreatedEvent { RecordId = id, Number = number, ContactId = contactId, IsMain = true });
            // Null-conditional access is needed because the card may not exist yet while the event
            // is still being handled.
            _pa.Db(s => s.Card.Include(c => c.Contact).FirstOrDefault(c => c.Id == id), c => c?.Contact?.Id == contactId && c.IsMain);

            _pa.Publish("CardUpdated", new CardUpdatedEvent { RecordId = id, Number = number, ContactId = contactId, State = CardState.Blocked });
            _pa.Db(s => s.Card.AsNoTracking().FirstOrDefault(c => c.Id == id)?.State, state => state == Domain.CardState.Blocked);

            _pa.Publish("CardDeleted", new CardDeletedEvent { RecordId = id });
            _pa.Db(s => s.Card.Any(c => c.Id == id), exists => !exists);
        }

        [Fact]
        public void Contacts_are_created_updated_merged_and_deleted()
        {
            // Two contacts are created, and merged is later folded into golden.
            var (golden, merged) = (Guid.NewGuid(), Guid.NewGuid());
            var subscription = new SubscriptionDto { Id = Guid.NewGuid(), Channel = Channel.Email, TypeId = Constants.DefaultSubscriptionType.Id };
            // The phone swaps the leading 7 of NewPhone for 8, so 79123456789 becomes 89123456789.
            // The email mixes case, and the checks below show how the service stores both.
            foreach (var id in new[] { golden, merged })
                _pa.Publish("ContactCreated", new ContactCreatedEvent
                {
                    RecordId = id, FirstName = "Anna", Phone = "8" + PersonalAreaFixture.NewPhone()[1..], Email = "A" + id + "@Example.com",
                    CustomFields = new Dictionary<string, object> { ["level"] = "gold" },
                    ExternalIds = new List<ExternalId> { new() { Name = "crm", Value = id.ToString() } },
                    Subscriptions = new List<SubscriptionDto> { new() { Id = Guid.NewGuid(), Channel = Channel.Sms, TypeId = Constants.DefaultSubscriptionType.Id } }
                });
            var contact = _pa.Db(s => s.Contact.Include(c => c.Subscriptions).FirstOrDefault(c => c.Id == golden), c => c != null);
            // The stored email is expected in lower case, with the custom field kept as sent.
            Assert.Equal(("Anna", "a" + golden + "@example.com", "gold"), (contact.Name.FirstName, contact.Email, contact.CustomFields["level"].ToString()));
            Assert.Equal(Domain.Channel.Sms, contact.Subscriptions.Single().Channel);

            // The update carries only an email subscription, and the stored contact is expected to
            // hold just that one, with the SMS subscription from creation gone.
            _pa.Publish("ContactUpdated", new ContactUpdatedEvent { RecordId = golden, FirstName = "Anne", Phone = contact.Phone, City = "Kazan", Subscriptions = new List<SubscriptionDto> { subscription } });
            _pa.Db(s => s.Contact.Include(c => c.Subscriptions).AsNoTracking().Single(c => c.Id == golden),
                c => c.Name.FirstName == "Anne" && c.Address.City == "Kazan" && c.Subscriptions.Single().Channel == Domain.Channel.Email);
            // The same subscription id is sent with a new status, so ContactSubscriptionsUpdated
            // is expected to change that subscription rather than add one.
            subscription.Status = SubscriptionStatus.Unsubscribed;
            _pa.Publish("ContactSubscriptionsUpdated", new ContactSubscriptionsUpdatedEvent { RecordId = golden, Subscriptions = new List<SubscriptionDto> { subscription } });
            _pa.Db(s => s.Contact.Include(c => c.Subscriptions).AsNoTracking().Single(c => c.Id == golden).Subscriptions.Single().Status,
                status => status == Domain.Subscriptions.SubscriptionStatus.Unsubscribed);

            var card = "98" + PersonalAreaFixture.NewPhone();
            // A card and a charge are attached to the merged contact so the merge has something to
            // move. The count check waits for one of each, which gives 2.
            _pa.Publish("CardCreated", new CardCreatedEvent { RecordId = Guid.NewGuid(), Number = card, ContactId = merged });
            _pa.Publish("BonusCharged", new BonusChargedEvent { Id = Guid.NewGuid(), ContactId = merged, TypeId = MainBonusType, Amount = 5, StartDate = DateTime.Now.AddDays(-1), FinishDate = DateTime.Now.AddDays(1) });
            _pa.Db(s => s.BonusCharge.Count(c => c.ContactId == merged) + s.Card.Count(c => c.Number == card), n => n == 2);
            // After the merge, the merged contact is expected to be gone and its card and charge
            // to belong to golden, giving (false, 1, 1).
            _pa.Publish("ContactMerged", new ContactMergedEvent { GoldenRecordId = golden, MergeRecordIds = new List<Guid> { merged } });
            _pa.Db(s => (s.Contact.Any(c => c.Id == merged), s.Card.Count(c => c.Number == card && c.Contact.Id == golden), s.BonusCharge.Count(c => c.ContactId == golden)),
                r => r == (false, 1, 1));

            // Deleting golden is expected to remove the card it received in the merge as well.
            _pa.Publish("ContactDeleted", new ContactDeletedEvent { RecordId = golden });
            _pa.Db(s => s.Contact.Any(c => c.Id == golden) || s.Card.Any(c => c.Number == card), exists => !exists);
        }

        [Fact]
        public void Purchases_and_refunds_keep_payments_products_charges_and_expenses()
        {
            var contactId = _pa.CreateContact(new { phone = PersonalAreaFixture.NewPhone() });
            var (purchaseId, productId, expenseId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            var (start, finish) = (DateTime.Now.AddDays(-1), DateTime.Now.AddDays(30));
            // Each call builds a charge with a new id, valid from yesterday to thirty days ahead.
            BonusChargeDto Charge(double amount) => new() { Id = Guid.NewGuid(), BonusTypeId = MainBonusType, Amount = amount, StartDate = start, FinishDate = finish };

            // The purchase names a product the service does not know. It pays 30 of the 100 in
            // bonuses and 70 in cash, spends 30 bonuses and charges 10.
            _pa.Publish("PurchaseCreated", new PurchaseCreatedEvent
            {
                RecordId = purchaseId, ExternalId = "ext-" + purchaseId, Number = "1", Date = DateTime.Now, ContactId = contactId, ShopId = CardsMobileShop,
                Products = new[] { new PurchaseProductDto { ProductId = productId, Code = "p" + productId, Quantity = 2, Amount = 100 } },
                Payments = new[] { new PaymentDto { Id = Guid.NewGuid(), Type = PaymentType.Bonus, Amount = 30, BonusTypeId = MainBonusType }, new PaymentDto { Id = Guid.NewGuid(), Type = PaymentType.Cash, Amount = 70 } },
                Expenses = new[] { new BonusExpenseDto { Id = expenseId, BonusTypeId = MainBonusType, Amount = 30 } },
                Charges = new[] { Charge(10) }
            });
            var purchase = _pa.Db(s => s.Purchase.Include(p => p.Products).ThenInclude(p => p.Product).Include(p => p.Payments).ThenInclude(p => p.BonusType)
                .FirstOrDefault(p => p.Id == purchaseId), p => p != null);
            // The unknown product is expected to be created with a name built from its code,
            // keeping quantity 2.
            Assert.Equal(("unknown product p" + productId, 2.0), (purchase.Products.Single().Product.Name, purchase.Products.Single().Quantity));
            Assert.Equal("main", purchase.Payments.Single(p => p.Type == Domain.PaymentType.Bonus).BonusType.Code);
            // For this purchase, expenses are expected to sum to 30 and charges to 10.
            Assert.Equal((30.0, 10.0), _pa.Db(s => Bonuses(s, purchaseId)));

            // The update sends one expense of 20, and the total is expected to be 20 rather than
            // 50, so the update replaces the expenses. Completing the purchase adds a charge of 5
            // to the 10, which gives 15.
            _pa.Publish("PurchaseUpdated", new PurchaseUpdatedEvent { RecordId = purchaseId, Number = "2", Expenses = new[] { new BonusExpenseDto { Id = Guid.NewGuid(), BonusTypeId = MainBonusType, Amount = 20 } } });
            _pa.Publish("PurchaseCompleted", new PurchaseCompletedEvent { RecordId = purchaseId, Charges = new[] { Charge(5) } });
            _pa.Db(s => Bonuses(s, purchaseId), b => b == (20.0, 15.0));
            Assert.Equal("2", _pa.Db(s => s.Purchase.Find(purchaseId).Number));

            // Single also confirms that only one expense is left after the update.
            var removed = _pa.Db(s => s.BonusExpense.Single(e => e.Purchase.Id == purchaseId).Id);
            // The refund removes that expense of 20, adds one of 4 and carries a charge of 7. The
            // contact's charge total is then expected to be 7, not 15 plus 7, so the refund's
            // charges are expected to take the place of the earlier ones.
            _pa.Publish("RefundCreated", new RefundCreatedEvent { RecordId = Guid.NewGuid(), PurchaseId = purchaseId, Charges = new[] { Charge(7) },
                RemovedExpenseIds = new[] { removed }, NewExpenses = new[] { new BonusExpenseDto { Id = Guid.NewGuid(), BonusTypeId = MainBonusType, Amount = 4, Date = DateTime.Now } } });
            _pa.Db(s => (s.BonusExpense.Where(e => e.Contact.Id == contactId).Sum(e => e.Amount), s.BonusCharge.Where(c => c.ContactId == contactId).Sum(c => c.Amount)),
                b => b == (4.0, 7.0));

            // Deleting the purchase is expected to remove its row.
            _pa.Publish("PurchaseDeleted", new PurchaseDeletedEvent { RecordId = purchaseId });
            _pa.Db(s => s.Purchase.Any(p => p.Id == purchaseId), exists => !exists);
        }

        /// <summary>
        /// Sums the expenses and the charges linked to one purchase, as the pair the assertions
        /// compare with.
        /// </summary>
        private static (double Expenses, double Charges) Bonuses(IStorage s, Guid purchaseId)
            => (s.BonusExpense.Where(e => e.Purchase.Id == purchaseId).Sum(e => e.Amount),
                s.BonusCharge.Where(c => c.Purchase.Id == purchaseId).Sum(c => c.Amount));
    }
}
