/*
 * Drives the core worker end to end: each test publishes integration events by name through the
 * shared CoreWorkerFixture, then waits until a predicate over IStorage holds. In this way it
 * checks how the handlers create, update, move and delete records. Step pairs one Publish with one
 * WaitFor, so the next event goes out only after the previous state is visible. Bare Publish calls
 * let several events be processed before one later WaitFor or Query. Random ids from New and codes
 * from Code keep tests that share the fixture from reusing each other's records, and CreateContact
 * and CreatePool supply the contacts and pools many tests need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Talneren.Common.Events;
using Talneren.Loyalty.Core.Application.Constants;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.DB.Model;
using Talneren.Loyalty.IntegrationEvents.BlackList;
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
using Talneren.Loyalty.IntegrationEvents.Promo.AllowBonusPaymentBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.ChargeBonusBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.Conditions;
using Talneren.Loyalty.IntegrationEvents.Promo.DiscountBenefit;
using Talneren.Loyalty.IntegrationEvents.Promo.FixedPriceBenefit;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Loyalty.IntegrationEvents.PromoCodePool;
using Talneren.Loyalty.IntegrationEvents.PromoGroup;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.ReferralProgram;
using Talneren.Loyalty.IntegrationEvents.Segments.ContactSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ProductSegment;
using Talneren.Loyalty.IntegrationEvents.Segments.ShopSegment;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Loyalty.IntegrationEvents.SubscriptionType;
using Talneren.Loyalty.IntegrationEvents.UnsubscribeReason;
using Xunit;
using Db = Talneren.Loyalty.Core.DB;

namespace Talneren.Loyalty.Core.Tests
{
    /// <summary>
    /// Tests in the xUnit collection "core" run one at a time and share the CoreWorkerFixture
    /// passed to the constructor, so all of them work against the same worker.
    /// </summary>
    [Collection("core")]
    public class CoreEventTests
    {
        /// <summary>
        /// Fixed unsubscribe reason id, sent with the SMS unsubscription in the contacts test and
        /// expected back as the subscription's ReasonId.
        /// </summary>
        private static readonly Guid SpamReason = new Guid("D086C650-F6F7-4680-8DDD-014BF9EBBBDE");
        /// <summary>
        /// Gateway to the running worker: Publish sends an event, WaitFor waits for a storage
        /// predicate to hold, and Query reads storage once.
        /// </summary>
        private readonly CoreWorkerFixture _core;

        public CoreEventTests(CoreWorkerFixture core)
        {
            _core = core;
        }

        /// <summary>
        /// Blacklist values are sorted by kind and normalised. The email is lowercased, and the
        /// phone 8 (912) 345-67-89 is expected as 79123456789: digits only, with the leading 8
        /// turned into 7. The email entry is published without waiting and checked only after the
        /// phone step.
        /// </summary>
        [Fact]
        public void BlackList_SplitsEmailsAndPhones_MovesOnUpdate_Deletes()
        {
            Guid email = New(), phone = New();
            _core.Publish("BlackListItemCreated", new BlackListItemCreatedEvent { RecordId = email, Value = "Spam@Example.COM" });
            Step("BlackListItemCreated", new BlackListItemCreatedEvent { Id = phone, Value = "8 (912) 345-67-89" },
                s => s.PhoneBlackList.Any(i => i.Id == phone && i.Phone == "79123456789"));
            _core.WaitFor(s => s.EmailBlackList.Any(i => i.Id == email && i.Email == "spam@example.com"));

            // Giving a phone entry an email value must move the record, under the same id, from
            // the phone list to the email list.
            Step("BlackListItemUpdated", new BlackListItemUpdatedEvent { Id = phone, Value = "Moved@Example.com" },
                s => s.EmailBlackList.Any(i => i.Id == phone && i.Email == "moved@example.com") && !s.PhoneBlackList.Any(i => i.Id == phone));
            Step("BlackListItemDeleted", new BlackListItemDeletedEvent { Id = email }, s => !s.EmailBlackList.Any(i => i.Id == email));
        }

        [Fact]
        public void BonusTypes_AreCreatedUpdatedDeleted()
        {
            var id = New();
            // Create carries the id as BonusTypeId, while update and delete carry it as RecordId;
            // all three must reach the same row.
            Step("BonusTypeCreated", new BonusTypeCreatedEvent { BonusTypeId = id, Code = Code(), AllowRefunds = true },
                s => s.BonusType.Any(t => t.Id == id && t.AllowRefunds));
            var code = Code();
            Step("BonusTypeUpdated", new BonusTypeUpdatedEvent { RecordId = id, Code = code, AllowRefunds = false },
                s => s.BonusType.Any(t => t.Id == id && t.Code == code && !t.AllowRefunds));
            Step("BonusTypeDeleted", new BonusTypeDeletedEvent { RecordId = id }, s => !s.BonusType.Any(t => t.Id == id));
        }

        [Fact]
        public void Brands_AreCreatedUpdatedDeleted()
        {
            var id = New();
            Step("BrandCreated", new BrandCreatedEvent { BrandId = id, Code = Code(), CashBoxSmsSenderName = "Shop", NeedSendSmsFromCashBox = true },
                s => s.Brand.Any(b => b.Id == id && b.CashBoxSmsSenderName == "Shop" && b.NeedSendSmsFromCashBox));
            // The update leaves NeedSendSmsFromCashBox unset, and the row is expected to read
            // false afterwards. So a brand update writes the event's values over the stored ones
            // instead of keeping them.
            Step("BrandUpdated", new BrandUpdatedEvent { RecordId = id, Code = Code(), CashBoxSmsSenderName = "Other", CashBoxSmsTemplate = "[#Code#]" },
                s => s.Brand.Any(b => b.Id == id && b.CashBoxSmsSenderName == "Other" && b.CashBoxSmsTemplate == "[#Code#]" && !b.NeedSendSmsFromCashBox));
            Step("BrandDeleted", new BrandDeletedEvent { RecordId = id }, s => !s.Brand.Any(b => b.Id == id));
        }

        [Fact]
        public void Cards_AreCreatedForContact_UpdatedWithState_Deleted()
        {
            Guid contact = CreateContact(), card = New();
            var number = Code();
            // The creation event carries no state; the card is expected to start as New and be
            // linked to the contact made just before.
            Step("CardCreated", new CardCreatedEvent { CardId = card, Number = number, ContactId = contact },
                s => s.Card.Any(c => c.Id == card && c.Number == number && c.Contact.Id == contact && c.State == Db.Enums.CardState.New));
            // The event's CardState is mapped onto the storage enum Db.Enums.CardState.
            Step("CardUpdated", new CardUpdatedEvent { RecordId = card, Number = number, ContactId = contact, State = CardState.Blocked },
                s => s.Card.Any(c => c.Id == card && c.State == Db.Enums.CardState.Blocked));
            Step("CardDeleted", new CardDeletedEvent { RecordId = card }, s => !s.Card.Any(c => c.Id == card));
        }

        [Fact]
        public void Cashdesks_AreCreatedUpdated()
        {
            var id = New();
            // Cashdesks are only created and updated here; no delete event is exercised.
            Step("CashdeskCreated", new CashdeskCreatedEvent { CashdeskId = id, Code = Code() }, s => s.Cashdesk.Any(c => c.Id == id));
            var code = Code();
            Step("CashdeskUpdated", new CashdeskUpdatedEvent { RecordId = id, Code = code }, s => s.Cashdesk.Any(c => c.Id == id && c.Code == code));
        }

        [Fact]
        public void Bonuses_AreChargedExpensedDeleted_UnknownContactSkipped()
        {
            Guid contact = CreateContact(), stray = New(), charge = New(), expense = New();
            // This charge names a contact that was never created, and the later check expects no
            // row for it, so charges for unknown contacts are dropped.
            _core.Publish("BonusCharged", new BonusChargedEvent { Id = stray, ContactId = New(), TypeId = DefaultBonusType.Id, Amount = 5 });
            _core.Publish("BonusCharged", new BonusChargedEvent
            {
                Id = charge, ContactId = contact, TypeId = DefaultBonusType.Id, Amount = 150.5,
                StartDate = DateTime.Today, FinishDate = DateTime.Today.AddMonths(1)
            });
            // The charge was published without waiting. Waiting for the expense first and then for
            // the charge covers both, whichever order they land in.
            Step("BonusExpensed", new BonusExpensedEvent { Id = expense, ContactId = contact, TypeId = DefaultBonusType.Id, Amount = 40, Date = DateTime.Today },
                s => s.BonusExpense.Any(e => e.Id == expense && e.Contact.Id == contact));
            _core.WaitFor(s => s.BonusCharge.Any(c => c.Id == charge && c.Contact.Id == contact && c.Type.Id == DefaultBonusType.Id));
            // Amount is cast to double for the comparison, so 150.5 must come back from storage
            // without loss.
            Assert.Equal(150.5, _core.Query(s => (double)s.BonusCharge.Single(c => c.Id == charge).Amount));
            Assert.False(_core.Query(s => s.BonusCharge.Any(c => c.Id == stray)));

            Step("BonusChargeDeleted", new BonusChargeDeletedEvent { RecordId = charge }, s => !s.BonusCharge.Any(c => c.Id == charge));
            Step("BonusExpenseDeleted", new BonusExpenseDeletedEvent { RecordId = expense }, s => !s.BonusExpense.Any(e => e.Id == expense));
        }

        [Fact]
        public void Contacts_AreCreatedUpdatedResubscribedMergedDeleted()
        {
            var golden = CreateContact();
            var contact = _core.Query(s => s.Contact.Single(c => c.Id == golden));
            Assert.Equal(("Ann", "ann@example.com", "79120000001"), (contact.Name.FirstName, contact.Email, contact.Phone));
            Assert.Equal(DefaultBrand.Id, _core.Query(s => s.Contact.Where(c => c.Id == golden).Select(c => c.Brand.Id).Single()));
            // The external id and the custom field come from CreateContact, which stores the
            // contact's own id as the value of its site external id.
            Assert.Equal(("site", golden.ToString()), (contact.ExternalIds.Single().Name, contact.ExternalIds.Single().Value));
            Assert.Equal("gold", contact.CustomFields["level"]?.ToString());
            var subscription = contact.Subscriptions.Single();
            Assert.Equal((Db.Enums.Channel.Sms, Db.Enums.SubscriptionStatus.Subscribed), (subscription.Channel, subscription.Status));

            // The phone 89120000002 is expected back as 79120000002, the same leading 8 to 7
            // rewrite seen in the blacklist, and City lands in Address.City.
            Step("ContactUpdated", new ContactUpdatedEvent
            {
                ContactId = golden, FirstName = "Anna", Phone = "89120000002", Email = "anna@example.com", BrandId = DefaultBrand.Id, City = "Kazan",
                CustomFields = new Dictionary<string, object> { ["vip"] = true }
            }, s => s.Contact.Any(c => c.Id == golden && c.Name.FirstName == "Anna" && c.Phone == "79120000002" && c.Address.City == "Kazan"));
            // The update sent only vip, yet both keys remain, so custom fields are merged into the
            // stored ones rather than replaced.
            Assert.Equal(new[] { "level", "vip" }, _core.Query(s => s.Contact.Single(c => c.Id == golden)).CustomFields.Keys.OrderBy(k => k));

            Step("ContactSubscriptionsUpdated", new ContactSubscriptionsUpdatedEvent
            {
                ContactId = golden,
                Subscriptions = new List<SubscriptionDto> { new SubscriptionDto
                {
                    // The id read back from the created contact's subscription is reused, so the
                    // update targets the row that CreateContact made.
                    Id = subscription.Id, Channel = Channel.Sms, Status = SubscriptionStatus.Unsubscribed, TypeId = DefaultSubscriptionType.Id, UnsubscribeReasonId = SpamReason
                } }
            }, s => s.Contact.Single(c => c.Id == golden).Subscriptions.Any(x => x.Status == Db.Enums.SubscriptionStatus.Unsubscribed && x.ReasonId == SpamReason));

            // The duplicate carries the same name, email and phone as golden, because
            // CreateContact always sends the same data. Its card shows what the merge carries
            // over.
            Guid duplicate = CreateContact(), card = New();
            Step("CardCreated", new CardCreatedEvent { CardId = card, Number = Code(), ContactId = duplicate }, s => s.Card.Any(c => c.Id == card));
            // Merging removes the merged contact, and, as the next check shows, re-links the
            // duplicate's card to the golden record.
            Step("ContactMerged", new ContactMergedEvent { GoldenRecordId = golden, MergeRecordIds = new List<Guid> { duplicate } },
                s => !s.Contact.Any(c => c.Id == duplicate));
            Assert.True(_core.Query(s => s.Card.Any(c => c.Id == card && c.Contact.Id == golden)));

            Step("ContactDeleted", new ContactDeletedEvent { RecordId = golden }, s => !s.Contact.Any(c => c.Id == golden));
        }

        [Fact]
        public void ContactEventTypes_AreCreatedUpdated()
        {
            var id = New();
            // IsActive is set on create and cleared on update, and the new code must be stored
            // along with it.
            Step("ContactEventTypeCreated", new ContactEventTypeCreatedEvent { RecordId = id, Code = Code(), IsActive = true },
                s => s.ContactEventType.Any(t => t.Id == id && t.IsActive));
            var code = Code();
            Step("ContactEventTypeUpdated", new ContactEventTypeUpdatedEvent { RecordId = id, Code = code, IsActive = false },
                s => s.ContactEventType.Any(t => t.Id == id && t.Code == code && !t.IsActive));
        }

        [Fact]
        public void Segments_AddAndRemoveMembers()
        {
            // a, b and c are bare ids used as members of all three segments. No contact, product
            // or shop records are created for them, so membership is stored by id alone.
            Guid contactSegment = New(), productSegment = New(), shopSegment = New(), a = New(), b = New(), c = New();
            Step("ContactSegmentCreated", new ContactSegmentCreatedEvent { SegmentId = contactSegment, Name = "vip" }, s => s.ContactSegment.Any(x => x.Id == contactSegment));
            Step("ProductSegmentCreated", new ProductSegmentCreatedEvent { SegmentId = productSegment, Name = "milk" }, s => s.ProductSegment.Any(x => x.Id == productSegment));
            // A shop segment can take members at creation through AddedIds, while contact and
            // product segments get theirs in later updates.
            Step("ShopSegmentCreated", new ShopSegmentCreatedEvent { SegmentId = shopSegment, Name = "north", AddedIds = new[] { a, b } },
                s => s.ShopSegment.Any(x => x.Id == shopSegment));

            // Updates apply AddedIds and RemovedIds as a diff on the existing members and also
            // carry the segment name, renamed here to vip2.
            Step("ContactSegmentUpdated", new ContactSegmentUpdatedEvent { RecordId = contactSegment, Name = "vip2", AddedIds = new[] { a, b }, RemovedIds = new Guid[0] },
                s => s.ContactInSegment.Count(x => x.SegmentId == contactSegment) == 2 && s.ContactSegment.Any(x => x.Id == contactSegment && x.Name == "vip2"));
            // Starting from a and b, adding c and removing a leaves b and c. Both sides are
            // sorted, so the comparison ignores row order.
            Step("ContactSegmentUpdated", new ContactSegmentUpdatedEvent { RecordId = contactSegment, Name = "vip2", AddedIds = new[] { c }, RemovedIds = new[] { a } },
                s => s.ContactInSegment.Where(x => x.SegmentId == contactSegment).OrderBy(x => x.ContactId).Select(x => x.ContactId).ToList()
                    .SequenceEqual(new[] { b, c }.OrderBy(x => x)));
            Step("ProductSegmentUpdated", new ProductSegmentUpdatedEvent { RecordId = productSegment, Name = "milk", AddedIds = new[] { a, b }, RemovedIds = new Guid[0] },
                s => s.ProductInSegment.Count(x => x.SegmentId == productSegment) == 2);
            Step("ProductSegmentUpdated", new ProductSegmentUpdatedEvent { RecordId = productSegment, Name = "milk", AddedIds = new Guid[0], RemovedIds = new[] { b } },
                s => s.ProductInSegment.Where(x => x.SegmentId == productSegment).Select(x => x.ProductId).ToList().SequenceEqual(new[] { a }));
            // Shop segment members live in the segment's own ShopIds list. The stored list is
            // compared unsorted against b and c in sorted order, so it is expected to be kept
            // sorted.
            Step("ShopSegmentUpdated", new ShopSegmentUpdatedEvent { RecordId = shopSegment, Name = "north", AddedIds = new[] { c }, RemovedIds = new[] { a } },
                s => s.ShopSegment.Single(x => x.Id == shopSegment).ShopIds.SequenceEqual(new[] { b, c }.OrderBy(x => x)));
        }

        [Fact]
        public void PriceLists_UpsertPrices_DeleteProductPrice()
        {
            Guid list = New(), milk = New(), bread = New();
            // No creation event is sent: the first PriceListUpdated makes the list and its two
            // prices.
            Step("PriceListUpdated", new PriceListUpdatedEvent
            {
                RecordId = list, Name = "base",
                ChangedPrices = new[] { new ProductPriceDto { ProductId = milk, Price = 10 }, new ProductPriceDto { ProductId = bread, Price = 20 } }
            }, s => s.ProductPrice.Count(p => p.PriceListId == list) == 2);
            // A second update with only milk changes milk's price from 10 to 15 and renames the
            // list to summer.
            Step("PriceListUpdated", new PriceListUpdatedEvent { RecordId = list, Name = "summer", ChangedPrices = new[] { new ProductPriceDto { ProductId = milk, Price = 15 } } },
                s => s.ProductPrice.Any(p => p.PriceListId == list && p.ProductId == milk && p.Price == 15) && s.PriceList.Any(p => p.Id == list && p.Name == "summer"));
            // Deleting a price is keyed by the pair of product and price list, not by a price id.
            Step("ProductPriceDeleted", new ProductPriceDeletedEvent { ProductId = bread, PriceListId = list },
                s => !s.ProductPrice.Any(p => p.PriceListId == list && p.ProductId == bread));
        }

        [Fact]
        public void Products_AreCreatedUpdated()
        {
            var id = New();
            Step("ProductCreated", new ProductCreatedEvent { ProductId = id, Code = Code(), Name = "Milk" }, s => s.Product.Any(p => p.Id == id && p.Name == "Milk"));
            var code = Code();
            Step("ProductUpdated", new ProductUpdatedEvent { RecordId = id, Code = code, Name = "Skimmed milk" }, s => s.Product.Any(p => p.Id == id && p.Code == code && p.Name == "Skimmed milk"));
        }

        [Fact]
        public void PromoCodes_NeedTheirPool()
        {
            Guid pool = CreatePool(), contact = CreateContact(), code = New(), orphan = New();
            // CreatePool made the pool with CanUseManyTimes and IsReferral set to true. This
            // update omits IsReferral, yet the predicate still expects it true, so a pool update
            // leaves that flag as stored.
            Step("PromoCodePoolUpdated", new PromoCodePoolUpdatedEvent { RecordId = pool, CanUseManyTimes = false, IsLimitValidity = true },
                s => s.PromoCodePool.Any(p => p.Id == pool && !p.CanUseManyTimes && p.IsLimitValidity && p.IsReferral));
            // This code's pool id was never created, and the code is expected to be absent later,
            // so promo codes without a known pool are dropped.
            _core.Publish("PromoCodeCreated", new PromoCodeCreatedEvent { PromoCodeId = orphan, Code = Code(), PoolId = New() });
            Step("PromoCodeCreated", new PromoCodeCreatedEvent { PromoCodeId = code, Code = "SPRING", PoolId = pool, ContactId = contact, FinishDate = DateTime.Today.AddDays(7) },
                s => s.PromoCode.Any(p => p.Id == code && p.Pool.Id == pool && p.Contact.Id == contact && p.FinishDate == DateTime.Today.AddDays(7)));
            var other = CreateContact();
            // Reassigning to another contact changes the owner and the code text in one update.
            Step("PromoCodeUpdated", new PromoCodeUpdatedEvent { RecordId = code, Code = "SUMMER", PoolId = pool, ContactId = other },
                s => s.PromoCode.Any(p => p.Id == code && p.Code == "SUMMER" && p.Contact.Id == other));
            Assert.False(_core.Query(s => s.PromoCode.Any(p => p.Id == orphan)));
            // An update without ContactId clears the owner, leaving Contact null.
            Step("PromoCodeUpdated", new PromoCodeUpdatedEvent { RecordId = code, Code = "SUMMER", PoolId = pool },
                s => s.PromoCode.Any(p => p.Id == code && p.Contact == null));
        }

        [Fact]
        public void PromoGroups_KeepTheirRules()
        {
            var id = New();
            // The create event carries every rule setting, and each enum is mapped from the event
            // namespace onto the Db.Enums type of the same name.
            Step("PromoGroupCreated", new PromoGroupCreatedEvent
            {
                RecordId = id, Name = "summer", Priority = 5, BonusRule = BonusRule.MaximumProfit, DiscountRule = DiscountRule.Exclude,
                DiscountRuleExcludedType = ExcludeRuleType.OnPurchase, UseMaxDiscount = true, MaxDiscountAmount = 30
            }, s => s.PromoGroup.Any(g => g.Id == id && g.BonusRule == Db.Enums.BonusRule.MaximumProfit && g.DiscountRule == Db.Enums.DiscountRule.Exclude
                && g.DiscountRuleExcludedType == Db.Enums.ExcludeRuleType.OnPurchase && g.MaxDiscountAmount == 30));
            // The update sends only name, priority and discount rule, and only those are checked.
            Step("PromoGroupUpdated", new PromoGroupUpdatedEvent { RecordId = id, Name = "autumn", Priority = 7, DiscountRule = DiscountRule.OneByOne },
                s => s.PromoGroup.Any(g => g.Id == id && g.Name == "autumn" && g.Priority == 7 && g.DiscountRule == Db.Enums.DiscountRule.OneByOne));
            Step("PromoGroupDeleted", new PromoGroupDeletedEvent { RecordId = id }, s => !s.PromoGroup.Any(g => g.Id == id));
        }

        [Fact]
        public void Promotions_AreLaunchedWithEveryBenefit_StoppedUpdatedDeleted()
        {
            Guid promo = New(), group = New(), shop = New(), shopSegment = New(), contactSegment = New(), products = New(), prices = New(), pool = CreatePool();
            // The records the promotion points to are published without waiting, then awaited
            // together by the single WaitFor that follows, so the launch finds all of them.
            _core.Publish("PromoGroupCreated", new PromoGroupCreatedEvent { RecordId = group, Name = "g" });
            _core.Publish("ShopCreated", new ShopCreatedEvent { ShopId = shop, Code = Code(), Name = "Main" });
            _core.Publish("ShopSegmentCreated", new ShopSegmentCreatedEvent { SegmentId = shopSegment, Name = "s", AddedIds = new Guid[0] });
            _core.Publish("ContactSegmentCreated", new ContactSegmentCreatedEvent { SegmentId = contactSegment, Name = "c" });
            _core.Publish("ProductSegmentCreated", new ProductSegmentCreatedEvent { SegmentId = products, Name = "p" });
            _core.Publish("PriceListUpdated", new PriceListUpdatedEvent { RecordId = prices, Name = "l", ChangedPrices = new ProductPriceDto[0] });
            _core.WaitFor(s => s.PromoGroup.Any(x => x.Id == group) && s.Shop.Any(x => x.Id == shop) && s.ShopSegment.Any(x => x.Id == shopSegment)
                && s.ContactSegment.Any(x => x.Id == contactSegment) && s.ProductSegment.Any(x => x.Id == products) && s.PriceList.Any(x => x.Id == prices));

            // Condition on the product segment for a quantity of 2 or more, attached to the
            // fixed-amount charge benefit; its SegmentId is read back later.
            var onSegment = new[] { new BenefitConditionDto { Type = ConditionType.Quantity, TargetType = TargetType.ForSegment, SegmentId = products, AmountFrom = 2 } };
            // The launch carries five benefits: a discount, two charge-bonus variants, a
            // bonus-payment allowance and a fixed price. This exercises every benefit mapping in
            // one event.
            Step("PromoLaunched", new PromoLaunchedEvent
            {
                PromoId = promo, PromoGroupId = group, Name = "Summer", Priority = 3,
                ValidityPeriod = new PromoValidityPeriodDto { StartDate = DateTime.Today, FinishDate = DateTime.Today.AddDays(30), DayOfWeeks = new[] { DayOfWeek.Monday } },
                Shops = new[] { shop }, ShopSegments = new[] { shopSegment }, ContactSegments = new[] { contactSegment }, PromoCodePools = new[] { pool },
                PaymentForms = new List<PaymentForm> { PaymentForm.Credit }, DeliveryMethods = new List<DeliveryMethod> { DeliveryMethod.Courier },
                Benefits = new[]
                {
                    new PurchaseBenefitDto { Type = BenefitType.Discount, Discount = new DiscountDto { Type = TargetType.ForSegment, ProductSegmentId = products, Amount = 10, AmountType = AmountType.Percent },
                        BenefitConditions = new[] { new BenefitConditionDto { Type = ConditionType.Amount, TargetType = TargetType.ForPurchase, AmountFrom = 100, AmountTo = 500 } } },
                    new PurchaseBenefitDto { Type = BenefitType.ChargeBonus, BenefitConditions = onSegment, ChargeBonus = new ChargeBonusDto
                    {
                        Amount = 50, Type = DefaultBonusType.Id, AmountType = AmountType.Const, ConstCharge = new ConstChargeDto { Type = SetUsingType.ForEverySet },
                        Activation = new ChargeBonusValidityDto { ValidityType = IntegrationEvents.Promo.ChargeBonusBenefit.ValidityType.Period, Period = 3, PeriodType = PeriodType.Days, DateType = DateType.Shipment },
                        Expiration = new ChargeBonusValidityDto { ValidityType = IntegrationEvents.Promo.ChargeBonusBenefit.ValidityType.Period, Period = 2, PeriodType = PeriodType.Months }
                    } },
                    new PurchaseBenefitDto { Type = BenefitType.ChargeBonus, ChargeBonus = new ChargeBonusDto
                    {
                        Amount = 5, Type = DefaultBonusType.Id, AmountType = AmountType.Percent, PercentCharge = new PercentChargeDto { Type = TargetType.ForSegment, ProductSegmentId = products }
                    } },
                    new PurchaseBenefitDto { Type = BenefitType.AllowBonusPayment, AllowBonusPayment = new AllowBonusPaymentDto { BonusType = DefaultBonusType.Id, AmountFrom = 0, AmountTo = 30 } },
                    new PurchaseBenefitDto { Type = BenefitType.FixedPrice, FixedPrice = new FixedPriceDto { Type = FixedPriceType.FromPriceList, PriceListId = prices, ProductSegmentId = products } }
                }
            }, s => s.Promotion.Any(p => p.Id == promo));

            // Include and ThenInclude load the related collections, and each benefit's conditions,
            // into the returned entity, so the assertions below can read them after Query returns.
            var stored = _core.Query(s => s.Promotion.Include(p => p.Shops).Include(p => p.ShopSegments).Include(p => p.ContactSegments)
                .Include(p => p.PromoCodePools).Include(p => p.Benefits).ThenInclude(b => b.Conditions).Single(p => p.Id == promo));
            // A launched promotion is stored as active; PromoStopped later clears this flag.
            Assert.True(stored.IsActive);
            Assert.Equal((group, 3, 1, 1, 1, 1), (stored.GroupId, stored.Priority, stored.Shops.Count, stored.ShopSegments.Count, stored.ContactSegments.Count, stored.PromoCodePools.Count));
            Assert.Equal((Db.Enums.PaymentForm.Credit, Db.Enums.DeliveryMethod.Courier), (stored.PaymentForms.Single(), stored.DeliveryMethods.Single()));
            var benefits = stored.Benefits;
            // Five benefits sent means five stored. The two charge-bonus benefits are told apart
            // below by their amounts, 50 and 5.
            Assert.Equal(5, benefits.Count);
            var discount = benefits.Single(b => b.Type == Db.Benefits.BenefitType.Discount);
            Assert.Equal((Db.Benefits.TargetType.ForSegment, products, Db.Benefits.AmountType.Percent), (discount.Discount.TargetType, discount.Discount.SegmentId.Value, discount.Discount.AmountType));
            // The AmountTo of 500 on the purchase-amount condition must come back as a filled
            // nullable.
            Assert.Equal((Db.Benefits.Conditions.ConditionType.Amount, 500d), (discount.Conditions.Single().Type, discount.Conditions.Single().AmountTo.Value));
            var constCharge = benefits.Single(b => b.Type == Db.Benefits.BenefitType.ChargeBonus && b.ChargeBonus.Amount == 50).ChargeBonus;
            Assert.Equal((Db.Benefits.AmountType.Const, Db.Benefits.SetUsingType.ForEverySet), (constCharge.AmountType, constCharge.ConstCharge.Type));
            // The activation period of 3 days counted from shipment maps to ActivateType.Period
            // with Duration 3 and DateType.Shipment. The expiration maps to ExpireType.Period in
            // months.
            Assert.Equal((Db.Benefits.ChargeBonusBenefit.ActivateType.Period, 3, Db.Benefits.ChargeBonusBenefit.DateType.Shipment),
                (constCharge.Activation.ActivateType, constCharge.Activation.Period.Duration, constCharge.Activation.DateType));
            Assert.Equal((Db.Benefits.ChargeBonusBenefit.ExpireType.Period, Db.Benefits.ChargeBonusBenefit.PeriodType.Months),
                (constCharge.Expiration.Type, constCharge.Expiration.Period.Type));
            Assert.Equal(products, benefits.Single(b => b.ChargeBonus.Amount == 50).Conditions.Single().SegmentId);
            var percentCharge = benefits.Single(b => b.Type == Db.Benefits.BenefitType.ChargeBonus && b.ChargeBonus.Amount == 5).ChargeBonus;
            Assert.Equal((Db.Benefits.AmountType.Percent, Db.Benefits.TargetType.ForSegment, products),
                (percentCharge.AmountType, percentCharge.PercentCharge.Type, percentCharge.PercentCharge.ProductSegmentId.Value));
            // The percent charge was sent with no Activation, and its stored activation type is
            // expected to be Now.
            Assert.Equal(Db.Benefits.ChargeBonusBenefit.ActivateType.Now, percentCharge.Activation.ActivateType);
            // The 30 sent as AmountTo of the bonus-payment allowance is read back as PercentTo.
            Assert.Equal(30, benefits.Single(b => b.Type == Db.Benefits.BenefitType.AllowBonusPayment).AllowBonusPaymentParams.PercentTo);
            Assert.Equal(Db.Benefits.FixedPriceBenefit.FixedPriceType.FromPriceList, benefits.Single(b => b.Type == Db.Benefits.BenefitType.FixedPrice).FixedPrice.Type);

            Step("PromoStopped", new PromoStoppedEvent { PromoId = promo }, s => s.Promotion.Any(p => p.Id == promo && !p.IsActive));
            // PromoUpdated moves the promotion to PromoGroup.Root and changes its priority from 3
            // to 9.
            Step("PromoUpdated", new PromoUpdatedEvent { RecordId = promo, Priority = 9, PromoGroupId = PromoGroup.Root.Id },
                s => s.Promotion.Any(p => p.Id == promo && p.Priority == 9 && p.GroupId == PromoGroup.Root.Id));
            Step("PromoDeleted", new PromoDeletedEvent { RecordId = promo }, s => !s.Promotion.Any(p => p.Id == promo));
        }

        [Fact]
        public void Purchases_AreCreatedCompletedRefundedDeleted()
        {
            Guid contact = CreateContact(), shop = New(), milk = New(), bread = New(), purchase = New(), charge = New(), expense = New(), refundCharge = New();
            // Shop and milk are published without waiting; the Step for bread then waits until all
            // three records exist.
            _core.Publish("ShopCreated", new ShopCreatedEvent { ShopId = shop, Code = Code(), Name = "Main" });
            _core.Publish("ProductCreated", new ProductCreatedEvent { ProductId = milk, Code = Code(), Name = "Milk" });
            Step("ProductCreated", new ProductCreatedEvent { ProductId = bread, Code = Code(), Name = "Bread" },
                s => s.Shop.Any(x => x.Id == shop) && s.Product.Count(p => p.Id == milk || p.Id == bread) == 2);
            // The purchase total of 225 is milk at 2 × 100 = 200 plus bread at 1 × 25 = 25, with
            // 20 paid in bonuses. Its charge and expense travel in the same event.
            Step("PurchaseCreated", new PurchaseCreatedEvent
            {
                PurchaseId = purchase, ExternalId = "R-501", Number = "501", Date = DateTime.Today, ContactId = contact, ShopId = shop, Amount = 225,
                Products = new[] { new PurchaseProductDto { ProductId = milk, Price = 100, Quantity = 2, Amount = 200 }, new PurchaseProductDto { ProductId = bread, Price = 25, Quantity = 1, Amount = 25 } },
                Payments = new[] { new PaymentDto { Id = New(), Type = PaymentType.Bonus, Amount = 20, BonusTypeId = DefaultBonusType.Id } },
                Charges = new[] { new BonusChargeDto { Id = charge, BonusTypeId = DefaultBonusType.Id, Amount = 11.25, StartDate = DateTime.Today, FinishDate = DateTime.Today.AddYears(1) } },
                Expenses = new[] { new BonusExpenseDto { Id = expense, BonusTypeId = DefaultBonusType.Id, Amount = 20, Date = DateTime.Today } }
            }, s => s.Purchase.Any(p => p.Id == purchase));
            var stored = _core.Query(s => s.Purchase.Include(p => p.Contact).Single(p => p.Id == purchase));
            Assert.Equal(("R-501", 225d, contact, Db.Enums.PurchaseStatus.PartiallyPaid), (stored.ExternalId, stored.Amount, stored.Contact.Id, stored.Status));
            // Products are stored with an Index, and ordering by it must return them in the order
            // sent: milk, then bread.
            Assert.Equal(new[] { (milk, 2d), (bread, 1d) }, stored.Products.OrderBy(p => p.Index).Select(p => (p.ProductId, p.Quantity)));
            // The charge and expense given inside the purchase event become separate rows linked
            // back to the purchase.
            Assert.True(_core.Query(s => s.BonusCharge.Any(c => c.Id == charge && c.Purchase.Id == purchase && c.Amount == 11.25)
                && s.BonusExpense.Any(e => e.Id == expense && e.Purchase.Id == purchase && e.Amount == 20)));

            // The update sends a product list holding only milk, and the stored purchase is
            // expected to hold one product afterwards.
            Step("PurchaseUpdated", new PurchaseUpdatedEvent
            {
                PurchaseId = purchase, Number = "502", Amount = 200, DeliveryMethod = DeliveryMethod.Courier,
                Products = new[] { new PurchaseProductDto { ProductId = milk, Price = 100, Quantity = 2, Amount = 200 } }
            }, s => s.Purchase.Any(p => p.Id == purchase && p.Number == "502" && p.Amount == 200 && p.Products.Count == 1 && p.DeliveryMethod == Db.Enums.DeliveryMethod.Courier));
            // Completion sets the status to Completed and copies the event's Date into
            // ShipmentDate.
            Step("PurchaseCompleted", new PurchaseCompletedEvent { PurchaseId = purchase, Date = DateTime.Today, Charges = new BonusChargeDto[0] },
                s => s.Purchase.Any(p => p.Id == purchase && p.Status == Db.Enums.PurchaseStatus.Completed && p.ShipmentDate == DateTime.Today));
            // The refund lists only the expense for removal. Even so, the purchase's original
            // charge is expected gone and the refund charge present.
            Step("RefundCreated", new IntegrationEvents.Refund.RefundCreatedEvent
            {
                RefundId = New(), PurchaseId = purchase, Number = "RF-501", Date = DateTime.Today, ShopId = shop,
                Charges = new[] { new BonusChargeDto { Id = refundCharge, BonusTypeId = DefaultBonusType.Id, Amount = 10, StartDate = DateTime.Today, FinishDate = DateTime.Today.AddYears(1) } },
                NewExpenses = new BonusExpenseDto[0], RemovedExpenseIds = new[] { expense }
            }, s => s.BonusCharge.Any(c => c.Id == refundCharge) && !s.BonusCharge.Any(c => c.Id == charge) && !s.BonusExpense.Any(e => e.Id == expense));
            Step("PurchaseDeleted", new PurchaseDeletedEvent { RecordId = purchase }, s => !s.Purchase.Any(p => p.Id == purchase));
        }

        [Fact]
        public void ReferralPrograms_AreCreatedUpdatedStartedCompletedDeleted()
        {
            Guid program = New(), pool = CreatePool();
            // The referral promotions are linked back to the program through Promo.Id, and the
            // program to its pool through ReferralPoolPromo.
            Step("ReferralProgramCreated", new ReferralProgramCreatedEvent
            {
                Id = program, Name = "Friends", BeginDate = DateTime.Today, EndDate = DateTime.Today.AddMonths(1), ReferralPoolPromoId = pool,
                PromotionFrom = new[] { new ReferralProgramPromotionDto { Id = New(), Data = "from" } },
                PromotionTo = new[] { new ReferralProgramPromotionDto { Id = New(), Data = "to" } }
            }, s => s.ReferralProgram.Any(r => r.Id == program && r.ReferralPoolPromo.Id == pool)
                && s.PromotionFrom.Any(p => p.Promo.Id == program && p.Data == "from") && s.PromotionTo.Any(p => p.Promo.Id == program && p.Data == "to"));
            // Completed and Started turn IsActive off and back on.
            Step("ReferralProgramCompleted", new ReferralProgramCompletedEvent { Id = program }, s => s.ReferralProgram.Any(r => r.Id == program && !r.IsActive));
            Step("ReferralProgramStarted", new ReferralProgramStartedEvent { Id = program }, s => s.ReferralProgram.Any(r => r.Id == program && r.IsActive));
            // The update brings a fresh random StatusId, and the program is expected to be
            // inactive afterwards. Its PromotionFrom list ends up holding only from2, so the
            // earlier from entry is replaced.
            Step("ReferralProgramUpdated", new ReferralProgramUpdatedEvent
            {
                Id = program, Name = "Family", ReferralPoolPromoId = pool, StatusId = New(),
                PromotionFrom = new[] { new ReferralProgramPromotionDto { Id = New(), Data = "from2" } }
            }, s => s.ReferralProgram.Any(r => r.Id == program && !r.IsActive && r.Name == "Family")
                && s.PromotionFrom.Where(p => p.Promo.Id == program).Select(p => p.Data).ToList().SequenceEqual(new[] { "from2" }));
            Step("ReferralProgramDeleted", new ReferralProgramDeletedEvent { Id = program },
                s => !s.ReferralProgram.Any(r => r.Id == program));
        }

        [Fact]
        public void Shops_AreCreatedUpdatedDeleted()
        {
            var id = New();
            Step("ShopCreated", new ShopCreatedEvent { ShopId = id, Code = Code(), Name = "Main" }, s => s.Shop.Any(x => x.Id == id && x.Name == "Main"));
            // The update sends a new Code as well, but the check looks only at Name.
            Step("ShopUpdated", new ShopUpdatedEvent { RecordId = id, Code = Code(), Name = "Central" }, s => s.Shop.Any(x => x.Id == id && x.Name == "Central"));
            Step("ShopDeleted", new ShopDeletedEvent { RecordId = id }, s => !s.Shop.Any(x => x.Id == id));
        }

        [Fact]
        public void SubscriptionTypes_AreCreatedUpdated()
        {
            var id = New();
            // Subscription types and unsubscribe reasons are only created and updated here.
            Step("SubscriptionTypeCreated", new SubscriptionTypeCreatedEvent { RecordId = id, Code = Code() }, s => s.SubscriptionType.Any(x => x.Id == id));
            var code = Code();
            Step("SubscriptionTypeUpdated", new SubscriptionTypeUpdatedEvent { RecordId = id, Code = code }, s => s.SubscriptionType.Any(x => x.Id == id && x.Code == code));
        }

        [Fact]
        public void UnsubscribeReasons_AreCreatedUpdated()
        {
            var id = New();
            Step("UnsubscribeReasonCreated", new UnsubscribeReasonCreatedEvent { UnsubscribeReasonId = id, Code = Code() }, s => s.UnsubscribeReason.Any(x => x.Id == id));
            var code = Code();
            Step("UnsubscribeReasonUpdated", new UnsubscribeReasonUpdatedEvent { RecordId = id, Code = code }, s => s.UnsubscribeReason.Any(x => x.Id == id && x.Code == code));
        }

        /// <summary>
        /// Creates a contact with the same fixed data every time: name, email, phone, default
        /// brand, a gold level custom field and one subscribed SMS subscription. It stores the
        /// contact's own id as the site external id and returns once the contact is visible.
        /// Because the data repeat, several contacts in one test share an email and a phone.
        /// </summary>
        private Guid CreateContact()
        {
            var id = New();
            Step("ContactCreated", new ContactCreatedEvent
            {
                ContactId = id, FirstName = "Ann", Surname = "Lee", Email = "Ann@Example.com", Phone = "+7 912 000-00-01", BrandId = DefaultBrand.Id,
                ExternalIds = new List<IntegrationEvents.Contact.ExternalId> { new IntegrationEvents.Contact.ExternalId { Name = "site", Value = id.ToString() } },
                CustomFields = new Dictionary<string, object> { ["level"] = "gold" },
                Subscriptions = new List<SubscriptionDto> { new SubscriptionDto { Id = New(), Channel = Channel.Sms, Status = SubscriptionStatus.Subscribed, TypeId = DefaultSubscriptionType.Id } }
            }, s => s.Contact.Any(c => c.Id == id));
            return id;
        }

        /// <summary>
        /// Creates a promo-code pool that can be used many times and is marked referral, and
        /// returns its id once stored. The promo-code test relies on these two starting values.
        /// </summary>
        private Guid CreatePool()
        {
            var id = New();
            Step("PromoCodePoolCreated", new PromoCodePoolCreatedEvent { PoolId = id, CanUseManyTimes = true, IsReferral = true }, s => s.PromoCodePool.Any(p => p.Id == id));
            return id;
        }

        /// <summary>
        /// Publishes an event under the given name and waits until done holds, so callers can treat
        /// the state it describes as already applied.
        /// </summary>
        private void Step<T>(string name, T @event, Func<IStorage, bool> done) where T : IntegrationEvent
        {
            _core.Publish(name, @event);
            _core.WaitFor(done);
        }

        /// <summary>
        /// A fresh random id for each record keeps tests sharing the fixture from touching each
        /// other's data.
        /// </summary>
        private static Guid New() => Guid.NewGuid();

        /// <summary>
        /// Takes the first 12 of the 32 hex digits that the N format produces, such as
        /// 3f2a9c0b1d4e, as a short random code.
        /// </summary>
        private static string Code() => Guid.NewGuid().ToString("N").Substring(0, 12);
    }
}
