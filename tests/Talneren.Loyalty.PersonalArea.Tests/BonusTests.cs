/*
 * Tests the PersonalArea contact info and bonus list endpoints, feeding data in as bus events the
 * way other services would. Each test uses a new phone and contact, so the tests can share one
 * PersonalAreaFixture. Charge and Expense publish bonus events of the default bonus type with
 * dates relative to now. Db calls with a predicate act as gates before the HTTP reads. Results are
 * checked on both the GET by phone and POST by loyaltyId forms.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.ExpenseBonus;
using Talneren.Loyalty.IntegrationEvents.Promo;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Loyalty.PersonalArea.Application;
using Xunit;

namespace Talneren.Loyalty.PersonalArea.Tests
{
    /// <summary>
    /// Shares the "PersonalArea" collection fixture with the other test classes in that collection.
    /// </summary>
    [Collection("PersonalArea")]
    public class BonusTests
    {
        private readonly PersonalAreaFixture _pa;

        public BonusTests(PersonalAreaFixture pa)
        {
            _pa = pa;
        }

        /// <summary>
        /// startDays moves the start relative to now (negative means already started). The finish
        /// is always 30 days ahead, so a charge started two days ago spans the moment the balance
        /// is read.
        /// </summary>
        private void Charge(Guid id, Guid contactId, double amount, int startDays)
            => _pa.Publish("BonusCharged", new BonusChargedEvent { RecordId = id, ContactId = contactId, TypeId = Constants.DefaultBonusType.Id,
                Amount = amount, StartDate = DateTime.UtcNow.AddDays(startDays), FinishDate = DateTime.UtcNow.AddDays(30) });

        /// <summary>
        /// days is the offset of the expense date from now, so a negative value dates it in the
        /// past.
        /// </summary>
        private void Expense(Guid id, Guid contactId, double amount, int days)
            => _pa.Publish("BonusExpensed", new BonusExpensedEvent { RecordId = id, ContactId = contactId, TypeId = Constants.DefaultBonusType.Id,
                Amount = amount, Date = DateTime.UtcNow.AddDays(days) });

        [Fact]
        public void Info_returns_the_contact_balance_first_card_and_promo_codes()
        {
            var phone = PersonalAreaFixture.NewPhone();
            var contactId = _pa.CreateContact(new { phone, firstName = "Olga" });
            var card = _pa.Post("card/generate", new { }).Body.GetProperty("data").GetProperty("number").GetString();
            _pa.Post("card/assign", new { cardNumber = card, contact = new { loyaltyId = contactId } });
            // The ids are kept so the later delete events can target the same charge and expense.
            var (poolId, chargeId, expenseId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            _pa.Publish("PromoCodePoolCreated", new PromoCodePoolCreatedEvent { RecordId = poolId, Name = "Spring" });
            // The promo names the pool and the promo code references it, so the pool is gated on
            // being stored before those events are published.
            _pa.Db(s => s.PromoCodePool.Any(p => p.Id == poolId), found => found);
            var promoId = Guid.NewGuid();
            _pa.Publish("PromoLaunched", new PromoLaunchedEvent { RecordId = promoId, Name = "Spring sale", PromoCodePools = new[] { poolId } });
            _pa.Db(s => s.Promotion.Any(p => p.Id == promoId), found => found);
            _pa.Publish("PromoCodeCreated", new PromoCodeCreatedEvent { RecordId = Guid.NewGuid(), Code = "SPRING-" + phone, PoolId = poolId, ContactId = contactId });
            Charge(chargeId, contactId, 100, -2);
            Expense(expenseId, contactId, 30, -1);
            // One promo code, one charge and one expense give a total of 3. Only then is
            // everything the info response reports in the database.
            _pa.Db(s => s.PromoCode.Count(p => p.Contact.Id == contactId) + s.BonusCharge.Count(c => c.ContactId == contactId)
                + s.BonusExpense.Count(e => e.Contact.Id == contactId), n => n == 3);

            // Runs the same assertions on the GET by phone and the POST by loyaltyId forms of
            // contact/info.
            foreach (var (status, body) in new[] { _pa.Get("contact/info?phone=" + phone), _pa.Post("contact/info", new { loyaltyId = contactId }) })
            {
                Assert.Equal(HttpStatusCode.OK, status);
                var info = body.GetProperty("data");
                // 70 is the 100 charge minus the 30 expense.
                Assert.Equal(("Olga", 70.0), (info.GetProperty("contact").GetProperty("firstName").GetString(), info.GetProperty("bonusBalance").GetDouble()));
                // The card generated and assigned above must come back as the first card.
                Assert.Equal(card, info.GetProperty("cards")[0].GetProperty("number").GetString());
                var promoCode = info.GetProperty("promoCodes").EnumerateArray().Single();
                Assert.Equal(("SPRING-" + phone, "Spring sale"), (promoCode.GetProperty("code").GetString(),
                    promoCode.GetProperty("promotions")[0].GetProperty("name").GetString()));
            }

            // Deletions are processed asynchronously, so Until retries the balance read. Removing
            // the expense restores 100, and then removing the charge leaves 0.
            _pa.Publish("BonusExpenseDeleted", new BonusExpenseDeletedEvent { RecordId = expenseId });
            PersonalAreaFixture.Until(() => Balance(phone) == 100, "the expense was not deleted");
            _pa.Publish("BonusChargeDeleted", new BonusChargeDeletedEvent { RecordId = chargeId });
            PersonalAreaFixture.Until(() => Balance(phone) == 0, "the charge was not deleted");
            // A phone no contact was created for answers contact_not_found.
            Assert.Equal("contact_not_found", _pa.Get("contact/info?phone=" + PersonalAreaFixture.NewPhone()).Body.GetProperty("error").GetString());
        }

        /// <summary>
        /// Reads bonusBalance through the GET-by-phone form of contact/info.
        /// </summary>
        private double Balance(string phone) => _pa.Get("contact/info?phone=" + phone).Body.GetProperty("data").GetProperty("bonusBalance").GetDouble();

        [Fact]
        public void List_returns_charges_and_expenses_by_date()
        {
            var phone = PersonalAreaFixture.NewPhone();
            var contactId = _pa.CreateContact(new { phone });
            // Published out of date order: the expense is dated -1 day, and the charges -2 and -3
            // days.
            Expense(Guid.NewGuid(), contactId, 30, -1);
            Charge(Guid.NewGuid(), contactId, 100, -2);
            Charge(Guid.NewGuid(), contactId, 50, -3);

            JsonElement list = default;
            // Assigns inside the lambda so the last polled response is the one asserted below.
            PersonalAreaFixture.Until(() => (list = _pa.Get("bonus/list?phone=" + phone).Body.GetProperty("data")).GetArrayLength() == 3, "bonuses missing");

            // Expected in date order: the 50 charge (-3 days), the 100 charge (-2), then the 30
            // expense (-1). Operation 0 marks a charge and 1 an expense.
            Assert.Equal(new[] { (0, 50.0), (0, 100.0), (1, 30.0) },
                list.EnumerateArray().Select(b => (b.GetProperty("operation").GetInt32(), b.GetProperty("amount").GetDouble())));
            // An unknown phone answers contact_not_found on bonus/list as well.
            Assert.Equal("contact_not_found", _pa.Get("bonus/list?phone=" + PersonalAreaFixture.NewPhone()).Body.GetProperty("error").GetString());
        }
    }
}
