/*
 * Exercises a CRM host package in both directions through one shared fixture. The outbound tests
 * open a listener on a set of event names, then create, change and delete rows through CrmHost,
 * and read the raised events one by one, matched by name and record id. The inbound tests publish
 * integration events and then query the CRM database for the rows the handlers wrote. The listener
 * has to be opened before the first save so that it catches every event the test later reads. Each
 * test creates its own records under fresh ids, so tests don't depend on each other's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CreatioHost;
using Talneren.Loyalty.IntegrationEvents.Card;
using Talneren.Loyalty.IntegrationEvents.ChargeBonus;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.PromoCode;
using Talneren.Loyalty.IntegrationEvents.Product;
using Talneren.Loyalty.IntegrationEvents.Purchase;
using Talneren.Loyalty.IntegrationEvents.Refund;
using Xunit;

namespace Talneren.Loyalty.BpmOnline.Tests
{
    /// <summary>
    /// The package in stubs/CreatioHost: a save or delete in the CRM gives its event on the exchange (out), and an event
    /// published by another service leaves the rows its handler writes (in).
    /// </summary>
    public partial class CreatioHostTests : IClassFixture<CreatioHostFixture>
    {
        /// <summary>
        /// xUnit builds one fixture instance for the whole class through IClassFixture, so every
        /// test shares the same CRM host and database, and rows made by other tests stay in place.
        /// </summary>
        private readonly CreatioHostFixture _crm;
        /// <summary>
        /// Save takes an entity name and "Column=value" strings and returns the row id. A string
        /// "Id=..." makes Save change that existing row, which is how every update step below is
        /// written.
        /// </summary>
        private readonly CrmHost _host;

        public CreatioHostTests(CreatioHostFixture crm)
        {
            _crm = crm;
            _host = crm.Host;
        }

        /// <summary>
        /// The "s" format gives the sortable form, for example yyyy-MM-ddT00:00:00. Day(-1) is
        /// yesterday at midnight because DateTime.Today has no time part. A negative argument moves
        /// the date back.
        /// </summary>
        private static string Day(int days) => DateTime.Today.AddDays(days).ToString("s");

        /// <summary>
        /// Each call makes a new Contact row with its own id, although the name and phone are
        /// always the same.
        /// </summary>
        private Guid NewContact() => _host.Save("Contact", "GivenName=Ann", "MobilePhone=+70000000001");

        /// <summary>
        /// The tests use Row for the first read after a publish or save and Scalar for the reads
        /// that follow. Keep that order when adding checks.
        /// </summary>
        private object Row(string sql) => _crm.Poll(sql);

        [Fact]
        public void Out_Contact_WithCustomFields()
        {
            // Only the three contact events are listened for. Events of other types raised by the
            // shop and column saves below are not read here.
            using var events = _crm.Listen("ContactCreated", "ContactUpdated", "ContactDeleted");
            var shop = _host.Save("SmrShop", "Name=Main", "Code=main-shop");
            // Registers SmrRegistrationPlace as a column that the contact event carries under
            // CustomFields.
            _host.Save("SmrContactColumn", "Name=SmrRegistrationPlace");
            // GenderId takes a CRM lookup Guid, while the event carries the Gender enum as an int.
            // The assertion below compares the two sides of that mapping.
            var id = _host.Save("Contact", "GivenName=Ann", "MobilePhone=+70000000001", $"GenderId={Constants.Gender.Female}", $"SmrRegistrationPlaceId={shop}");
            _host.Save("Contact", $"Id={id}", "Email=ann@example.com");
            _host.Delete("Contact", id);

            // Next returns the next event with this name for this record id, so the created,
            // updated and deleted reads follow the order of the saves.
            var created = events.Next("ContactCreated", id);
            // From carries the package's own queue name. The inbound card test uses the same value
            // to mark an event as the package's own.
            Assert.Equal(_crm.Settings.RabbitMqQueue, (string)created["From"]);
            Assert.Equal(("Ann", "+70000000001", (int)Gender.Female), ((string)created["FirstName"], (string)created["Phone"], (int)created["Gender"]));
            // The custom field carries the linked shop's Code, "main-shop", not the shop's Guid.
            Assert.Equal("main-shop", (string)created["CustomFields"]["SmrRegistrationPlace"]);
            Assert.Equal("ann@example.com", (string)events.Next("ContactUpdated", id)["Email"]);
            events.Next("ContactDeleted", id);
        }

        [Fact]
        public void Out_Card()
        {
            using var events = _crm.Listen("CardCreated", "CardUpdated", "CardDeleted");
            var contact = NewContact();
            var id = _host.Save("SmrCard", "Number=C-1", $"ContactId={contact}", "IsMain=true");
            // StateId is a CRM Guid. The CardUpdated event turns it into the CardState enum, read
            // as an int below.
            _host.Save("SmrCard", $"Id={id}", $"StateId={Constants.CardState.Blocked}");
            _host.Delete("SmrCard", id);

            var created = events.Next("CardCreated", id);
            Assert.Equal(("C-1", contact, true), ((string)created["Number"], (Guid)created["ContactId"], (bool)created["IsMain"]));
            Assert.Equal((int)CardState.Blocked, (int)events.Next("CardUpdated", id)["State"]);
            events.Next("CardDeleted", id);
        }

        [Fact]
        public void Out_Product()
        {
            using var events = _crm.Listen("ProductCreated", "ProductUpdated");
            var id = _host.Save("Product", "Name=Milk", "Code=milk");
            _host.Save("Product", $"Id={id}", "Name=Milk 2%");

            Assert.Equal("milk", (string)events.Next("ProductCreated", id)["Code"]);
            Assert.Equal("Milk 2%", (string)events.Next("ProductUpdated", id)["Name"]);
        }

        [Fact]
        public void Out_ShopAndCashdesk()
        {
            using var events = _crm.Listen("ShopCreated", "ShopUpdated", "ShopDeleted", "CashdeskCreated", "CashdeskUpdated");
            // Description is only checked on ShopCreated, and the rename below is checked on
            // ShopUpdated.
            var shop = _host.Save("SmrShop", "Name=North", "Code=north", "Description=at the station");
            _host.Save("SmrShop", $"Id={shop}", "Name=North 2");
            var desk = _host.Save("SmrCashdesk", "Code=desk-1", $"ShopId={shop}");
            _host.Save("SmrCashdesk", $"Id={desk}", "Code=desk-2");
            // The cashdesk is deleted before the shop its ShopId points to. Only ShopDeleted is
            // checked afterwards, because no cashdesk delete event is listened for.
            _host.Delete("SmrCashdesk", desk);
            _host.Delete("SmrShop", shop);

            var created = events.Next("ShopCreated", shop);
            Assert.Equal(("north", "at the station"), ((string)created["Code"], (string)created["Description"]));
            Assert.Equal("North 2", (string)events.Next("ShopUpdated", shop)["Name"]);
            Assert.Equal("desk-1", (string)events.Next("CashdeskCreated", desk)["Code"]);
            Assert.Equal("desk-2", (string)events.Next("CashdeskUpdated", desk)["Code"]);
            events.Next("ShopDeleted", shop);
        }

        [Fact]
        public void Out_BonusMovement_RecountsTheBalance()
        {
            using var events = _crm.Listen("BonusCharged", "BonusExpensed", "BonusExpenseDeleted");
            var contact = NewContact();
            // A local function, so each call builds the query for this test's contact. The balance
            // is read with Scalar straight after each save.
            string Balance() => $"SELECT \"CurrentAmount\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}'";
            // The accrual runs from yesterday to 30 days ahead, so today falls inside its window
            // and it counts toward the balance.
            var charge = _host.Save("SmrBonusMovement", $"ContactId={contact}", $"TypeId={Constants.BonusType.Main}",
                $"MovementOperationId={Constants.BonusMovementOperation.Accrual}", "Amount=100", $"StartDate={Day(-1)}", $"FinishDate={Day(30)}");
            // The single accrual of 100 gives a balance of 100.
            Assert.Equal(100m, _crm.Scalar(Balance()));
            var expense = _host.Save("SmrBonusMovement", $"ContactId={contact}", $"TypeId={Constants.BonusType.Main}",
                $"MovementOperationId={Constants.BonusMovementOperation.Expense}", "Amount=30", $"ExpenseDate={Day(0)}");
            // An expense of 30 against the accrual of 100 leaves 100 − 30 = 70.
            Assert.Equal(70m, _crm.Scalar(Balance()));
            // The balance is not checked after this delete. Only the BonusExpenseDeleted event is
            // asserted.
            _host.Delete("SmrBonusMovement", expense);

            var charged = events.Next("BonusCharged", charge);
            // Amount arrives in the event as a floating number, so 100 is compared as 100.0, while
            // the balance column is read as decimal.
            Assert.Equal((100.0, contact), ((double)charged["Amount"], (Guid)charged["ContactId"]));
            Assert.Equal(30.0, (double)events.Next("BonusExpensed", expense)["Amount"]);
            events.Next("BonusExpenseDeleted", expense);
            // The package's own BonusCharged is not taken back in as a referral charge.
            Assert.Equal(1L, _crm.Scalar($"SELECT COUNT(*) FROM \"SmrBonusMovement\" WHERE \"ContactId\" = '{contact}' AND \"Amount\" = 100"));
        }

        [Fact]
        public void Out_PromocodePoolAndPromoter()
        {
            using var events = _crm.Listen("PromoCodePoolCreated", "PromoCodePoolUpdated", "PromoCodeCreated", "PromoCodeUpdated", "PromoterCreated", "PromoterUpdated");
            // CodePattern is saved but never asserted. Only IsReferral is checked on the created
            // pool event.
            var pool = _host.Save("SmrPromocodePool", "Name=Autumn", "CodePattern=A[0-9]{3}", "IsReferral=true");
            _host.Save("SmrPromocodePool", $"Id={pool}", "Name=Autumn 2");
            var contact = NewContact();
            var code = _host.Save("SmrPromocode", "Code=A123", $"PoolId={pool}", $"ContactId={contact}");
            _host.Save("SmrPromocode", $"Id={code}", "Code=A124");
            var shop = _host.Save("SmrShop", "Name=Promo", "Code=promo");
            // The promoter's SmrShopId comes out as ShopId in PromoterCreated.
            var promoter = _host.Save("SmrPromoter", "Login=kate", "Password=secret", $"SmrShopId={shop}");
            _host.Save("SmrPromoter", $"Id={promoter}", "Login=kate2");

            Assert.True((bool)events.Next("PromoCodePoolCreated", pool)["IsReferral"]);
            Assert.Equal("Autumn 2", (string)events.Next("PromoCodePoolUpdated", pool)["Name"]);
            var created = events.Next("PromoCodeCreated", code);
            Assert.Equal(("A123", pool, contact), ((string)created["Code"], (Guid)created["PoolId"], (Guid)created["ContactId"]));
            Assert.Equal("A124", (string)events.Next("PromoCodeUpdated", code)["Code"]);
            Assert.Equal(shop, (Guid)events.Next("PromoterCreated", promoter)["ShopId"]);
            Assert.Equal("kate2", (string)events.Next("PromoterUpdated", promoter)["Login"]);
        }

        [Fact]
        public void Out_BlackList()
        {
            using var events = _crm.Listen("BlackListItemCreated", "BlackListItemUpdated", "BlackListItemDeleted");
            // The Communication column is published as Value, both for a phone form and for an
            // e-mail form.
            var id = _host.Save("SmrBlackListItem", "Communication=+70000000009");
            _host.Save("SmrBlackListItem", $"Id={id}", "Communication=spam@example.com");
            _host.Delete("SmrBlackListItem", id);

            Assert.Equal("+70000000009", (string)events.Next("BlackListItemCreated", id)["Value"]);
            Assert.Equal("spam@example.com", (string)events.Next("BlackListItemUpdated", id)["Value"]);
            events.Next("BlackListItemDeleted", id);
        }

        [Fact]
        public void Out_Brand()
        {
            using var events = _crm.Listen("BrandCreated", "BrandUpdated", "BrandDeleted");
            // The ratio 0.05 is checked as a double. The template text with braces must come
            // through unchanged.
            var id = _host.Save("SmrBrand", "Name=Coffee", "Code=coffee", "MoneyToBonusPointRatio=0.05", "NeedSendSmsFromCashBox=true", "CashBoxSmsTemplate=Hi {code}");
            _host.Save("SmrBrand", $"Id={id}", "Name=Coffee & Co");
            _host.Delete("SmrBrand", id);

            var created = events.Next("BrandCreated", id);
            Assert.Equal(("coffee", 0.05, true, "Hi {code}"), ((string)created["Code"], (double)created["MoneyToBonusPointRatio"],
                (bool)created["NeedSendSmsFromCashBox"], (string)created["CashBoxSmsTemplate"]));
            Assert.Equal("Coffee & Co", (string)events.Next("BrandUpdated", id)["Name"]);
            events.Next("BrandDeleted", id);
        }

        [Fact]
        public void Out_BonusType()
        {
            using var events = _crm.Listen("BonusTypeCreated", "BonusTypeUpdated", "BonusTypeDeleted");
            // CanRefund in the CRM is AllowRefunds in the event. The update flips it to false to
            // show that the change is carried.
            var id = _host.Save("SmrBonusType", "Name=Gift", "Code=gift", "CanRefund=true");
            _host.Save("SmrBonusType", $"Id={id}", "CanRefund=false");
            _host.Delete("SmrBonusType", id);

            var created = events.Next("BonusTypeCreated", id);
            Assert.Equal(("gift", true), ((string)created["Code"], (bool)created["AllowRefunds"]));
            Assert.False((bool)events.Next("BonusTypeUpdated", id)["AllowRefunds"]);
            events.Next("BonusTypeDeleted", id);
        }

        [Fact]
        public void Out_SubscriptionsTheirTypesAndUnsubscribeReasons()
        {
            using var events = _crm.Listen("SubscriptionTypeCreated", "SubscriptionTypeUpdated", "UnsubscribeReasonCreated", "UnsubscribeReasonUpdated",
                "ContactSubscriptionsUpdated");
            // A BulkEmailType row is published as a subscription type, and its Code change shows
            // up in the update event.
            var type = _host.Save("BulkEmailType", "Name=News", "Code=news");
            _host.Save("BulkEmailType", $"Id={type}", "Code=news-2");
            var reason = _host.Save("SmrUnsubscribeReason", "Name=Too many", "Code=many");
            _host.Save("SmrUnsubscribeReason", $"Id={reason}", "Code=too-many");
            var contact = NewContact();
            // The e-mail subscription is stored as a BulkEmailSubscription row and the SMS one as
            // an SmrSubscription row. Both use the same type, and each save raises its own
            // ContactSubscriptionsUpdated.
            _host.Save("BulkEmailSubscription", $"ContactId={contact}", $"SmrSubscriptionChannelId={Constants.SubscriptionChannel.Email}",
                $"BulkEmailTypeId={type}", $"BulkEmailSubsStatusId={Constants.BulkEmailSubsStatus.Subscribed}");
            _host.Save("SmrSubscription", $"SmrContactId={contact}", $"SmrChannelId={Constants.SubscriptionChannel.Sms}", $"SmrTypeId={type}",
                $"SmrStatusId={Constants.BulkEmailSubsStatus.Unsubscribed}", $"SmrUnsubscribeReasonId={reason}");

            Assert.Equal("news", (string)events.Next("SubscriptionTypeCreated", type)["Code"]);
            Assert.Equal("news-2", (string)events.Next("SubscriptionTypeUpdated", type)["Code"]);
            Assert.Equal("many", (string)events.Next("UnsubscribeReasonCreated", reason)["Code"]);
            Assert.Equal("too-many", (string)events.Next("UnsubscribeReasonUpdated", reason)["Code"]);
            // After the first save the contact has exactly one subscription, the e-mail one.
            // Single() fails on zero or on several.
            var first = events.Next("ContactSubscriptionsUpdated", contact)["Subscriptions"];
            Assert.Equal(((int)Channel.Email, (int)SubscriptionStatus.Subscribed), ((int)first.Single()["Channel"], (int)first.Single()["Status"]));
            // The second event lists the contact's subscriptions after the SMS save, including the
            // unsubscribe reason set there.
            var both = events.Next("ContactSubscriptionsUpdated", contact)["Subscriptions"];
            Assert.Contains(both, s => (int)s["Channel"] == (int)Channel.Sms && (Guid)s["UnsubscribeReasonId"] == reason);
        }

        [Fact]
        public void Out_SiteEventType()
        {
            using var events = _crm.Listen("ContactEventTypeCreated", "ContactEventTypeUpdated");
            // SiteEventType rows go out as ContactEventType events, and the IsActive change is
            // carried in the update.
            var id = _host.Save("SiteEventType", "Name=Visit", "Code=visit", "IsActive=true");
            _host.Save("SiteEventType", $"Id={id}", "IsActive=false");

            Assert.Equal("visit", (string)events.Next("ContactEventTypeCreated", id)["Code"]);
            Assert.False((bool)events.Next("ContactEventTypeUpdated", id)["IsActive"]);
        }

        [Fact]
        public void Out_PromoGroup()
        {
            using var events = _crm.Listen("PromoGroupCreated", "PromoGroupUpdated", "PromoGroupDeleted");
            // Data is a JSON string. MaxDiscountAmount 50 is read from it and shows up as 50.0 in
            // the event, while GroupId is published as ParentGroupId.
            var id = _host.Save("SmrPromotionGroup", "Name=Weekend", $"GroupId={Constants.PromotionGroups.Root}", "Priority=2",
                "Data={\"BonusRule\":\"1\",\"DiscountRule\":\"0\",\"DiscountRuleExcludeType\":\"0\",\"UseMaxDiscount\":true,\"MaxDiscountAmount\":50}");
            _host.Save("SmrPromotionGroup", $"Id={id}", "Priority=3");
            _host.Delete("SmrPromotionGroup", id);

            var created = events.Next("PromoGroupCreated", id);
            Assert.Equal((Constants.PromotionGroups.Root, 2, 50.0), ((Guid)created["ParentGroupId"], (int)created["Priority"], (double)created["MaxDiscountAmount"]));
            Assert.Equal(3, (int)events.Next("PromoGroupUpdated", id)["Priority"]);
            events.Next("PromoGroupDeleted", id);
        }

        [Fact]
        public void Out_Promotion()
        {
            // No created event is listened for. The first PromoUpdated read must already carry the
            // group and the priority 5 set by the second save.
            using var events = _crm.Listen("PromoUpdated", "PromoDeleted");
            var id = _host.Save("SmrPromotion", "Name=Sale", $"StatusId={Constants.PromoStatus.Draft}");
            _host.Save("SmrPromotion", $"Id={id}", $"GroupId={Constants.PromotionGroups.Root}", "Priority=5");
            _host.Delete("SmrPromotion", id);

            var updated = events.Next("PromoUpdated", id);
            Assert.Equal((Constants.PromotionGroups.Root, 5), ((Guid)updated["PromoGroupId"], (int)updated["Priority"]));
            events.Next("PromoDeleted", id);
        }

        [Fact]
        public void Out_PurchaseDeleted()
        {
            using var events = _crm.Listen("PurchaseDeleted");
            // Only PurchaseDeleted is checked. The purchase and its contact exist just so there is
            // a row to delete.
            var id = _host.Save("SmrPurchase", "Number=P-1", $"ContactId={NewContact()}");
            _host.Delete("SmrPurchase", id);

            events.Next("PurchaseDeleted", id);
        }

        [Fact]
        public void Out_ReferralProgramAndItsPromotions()
        {
            using var events = _crm.Listen("ReferralProgramCreated", "ReferralProgramUpdated", "ReferralProgramDeleted");
            var pool = _host.Save("SmrPromocodePool", "Name=Friends", "IsReferral=true");
            var program = _host.Save("SmrReferralProgram", "Name=Bring a friend", $"BeginDate={Day(0)}", $"EndDate={Day(30)}",
                $"ReferralPoolPromoId={pool}", $"StatusId={Constants.PromoStatus.Draft}");
            // These three saves of child rows, two creates and one change, each give a
            // ReferralProgramUpdated on the program, read in that order below.
            var from = _host.Save("PromotionFrom", $"PromoId={program}", "Data=from-1");
            var to = _host.Save("PromotionTo", $"PromoId={program}", "Data=to-1");
            _host.Save("PromotionTo", $"Id={to}", "Data=to-2");
            _host.Delete("SmrReferralProgram", program);

            var created = events.Next("ReferralProgramCreated", program);
            Assert.Equal(("Bring a friend", pool), ((string)created["Name"], (Guid)created["ReferralPoolPromoId"]));
            // The first update lists the single PromotionFrom row by its id.
            Assert.Equal(from, (Guid)events.Next("ReferralProgramUpdated", program)["PromotionFrom"].Single()["Id"]);
            Assert.Equal("to-1", (string)events.Next("ReferralProgramUpdated", program)["PromotionTo"].Single()["Data"]);
            // The third update carries the changed PromotionTo data "to-2" and keeps the program
            // name.
            var updated = events.Next("ReferralProgramUpdated", program);
            Assert.Equal(("Bring a friend", "to-2"), ((string)updated["Name"], (string)updated["PromotionTo"].Single()["Data"]));
            events.Next("ReferralProgramDeleted", program);
        }

        [Fact]
        public void Out_ProductPriceDeleted()
        {
            using var events = _crm.Listen("ProductPriceDeleted");
            var product = _host.Save("Product", "Name=Tea", "Code=tea");
            var priceList = _host.Save("Pricelist", "Name=Base");
            var price = _host.Save("ProductPrice", $"PriceListId={priceList}", $"ProductId={product}", "Price=10");
            _host.Delete("ProductPrice", price);

            // The delete event is looked up by the product's id, not the price row's id, and it
            // names the price list the price belonged to.
            Assert.Equal(priceList, (Guid)events.Next("ProductPriceDeleted", product)["PriceListId"]);
        }

        [Fact]
        public void In_PurchaseUpdateCompletionAndRefund()
        {
            var contact = NewContact();
            var shop = _host.Save("SmrShop", "Name=Mall", "Code=mall");
            var promocode = _host.Save("SmrPromocode", "Code=P-100", $"ContactId={contact}");
            // These ids are made by the test rather than by the CRM, and the handlers must write
            // rows under exactly these ids.
            var (purchase, product, refund, expense) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            var main = Constants.BonusType.Main;
            // The product line is 50 × 2 = 100 less a discount of 10, giving 90. Payment is 85 in
            // cash and 5 in bonuses. The bonus side is a charge of 9 and an expense of 5.
            _crm.Publish("PurchaseCreated", new PurchaseCreatedEvent
            {
                RecordId = purchase, PurchaseId = purchase, Number = "N-1", Date = DateTime.Now, ContactId = contact, ShopId = shop, Amount = 90,
                Status = PurchaseStatus.New, PromoCodes = new[] { promocode },
                Products = new[] { new PurchaseProductDto { ProductId = product, Code = "p-1", Price = 50, Quantity = 2, Amount = 90,
                    Discounts = new[] { new ProductDiscountDto { Discount = 10, Type = DiscountType.Promotion } } } },
                Payments = new[] { new PaymentDto { Id = Guid.NewGuid(), Type = PaymentType.Cash, Amount = 85 },
                    new PaymentDto { Id = Guid.NewGuid(), Type = PaymentType.Bonuses, Amount = 5, BonusTypeId = main } },
                Charges = new[] { new BonusChargeDto { Id = Guid.NewGuid(), BonusTypeId = main, Amount = 9, StartDate = DateTime.Today.AddDays(-1), FinishDate = DateTime.Today.AddDays(30) } },
                Expenses = new[] { new BonusExpenseDto { Id = expense, BonusTypeId = main, Amount = 5, Date = DateTime.Now } }
            });

            Assert.Equal(purchase, Row($"SELECT \"LastPurchaseId\" FROM \"Contact\" WHERE \"Id\" = '{contact}'"));
            // TotalPaid is asserted as 85, the cash payment, not the 90 of both payments together.
            Assert.Equal(("N-1", 85m), ((string)_crm.Scalar($"SELECT \"Number\" FROM \"SmrPurchase\" WHERE \"Id\" = '{purchase}'"),
                (decimal)_crm.Scalar($"SELECT \"TotalPaid\" FROM \"SmrPurchase\" WHERE \"Id\" = '{purchase}'")));
            // The product id is unknown to the CRM, so a Product row appears whose name is
            // "unknown product " followed by the line's code.
            Assert.Equal("unknown product p-1", _crm.Scalar($"SELECT \"Name\" FROM \"Product\" WHERE \"Id\" = '{product}'"));
            Assert.Equal(10m, _crm.Scalar("SELECT d.\"Discount\" FROM \"SmrDiscountInPurchaseProduct\" d JOIN \"SmrProductInPurchase\" p ON p.\"Id\" = d.\"ProductInPurchaseId\" " +
                $"WHERE p.\"SmrPurchaseId\" = '{purchase}'"));
            // The counts come back as long values, hence 2L. There are two payments, and two bonus
            // movements: the one charge and the one expense.
            Assert.Equal(2L, _crm.Scalar($"SELECT COUNT(*) FROM \"SmrPaymentInPurchase\" WHERE \"SmrPurchaseId\" = '{purchase}'"));
            Assert.Equal(2L, _crm.Scalar($"SELECT COUNT(*) FROM \"SmrBonusMovement\" WHERE \"PurchaseId\" = '{purchase}'"));
            Assert.Equal(promocode, _crm.Scalar($"SELECT \"PromocodeId\" FROM \"SmrPromocodeInPurchase\" WHERE \"PurchaseId\" = '{purchase}'"));
            // The charge of 9 less the expense of 5 leaves a balance of 4.
            Assert.Equal(4m, Row($"SELECT \"CurrentAmount\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}'"));

            // The update, the completion and the refund are published in this order. The checks
            // below read the state left after all three.
            _crm.Publish("PurchaseUpdated", new PurchaseUpdatedEvent { RecordId = purchase, PurchaseId = purchase, Number = "N-2", Amount = 90, Status = PurchaseStatus.PartiallyPaid,
                PromoCodes = new[] { promocode } });
            _crm.Publish("PurchaseCompleted", new PurchaseCompletedEvent { RecordId = purchase, PurchaseId = purchase, Date = DateTime.Now });
            _crm.Publish("RefundCreated", new RefundCreatedEvent { RecordId = refund, RefundId = refund, PurchaseId = purchase, Number = "R-1", Date = DateTime.Now,
                ShopId = shop, Products = new[] { new RefundProductDto { ProductId = product, Price = 50, Quantity = 1, Amount = 45 } },
                Charges = new BonusChargeDto[0], NewExpenses = new BonusExpenseDto[0], RemovedExpenseIds = new[] { expense } });

            Assert.NotNull(Row($"SELECT 1 FROM \"SmrProductInRefund\" WHERE \"SmrRefundId\" = '{refund}' AND \"Amount\" = 45"));
            // The number comes from the update. The status is Completed even though the update
            // sent PartiallyPaid, because the completion event came after it.
            Assert.Equal(("N-2", Constants.PurchaseStatus.Completed), ((string)_crm.Scalar($"SELECT \"Number\" FROM \"SmrPurchase\" WHERE \"Id\" = '{purchase}'"),
                (Guid)_crm.Scalar($"SELECT \"StatusId\" FROM \"SmrPurchase\" WHERE \"Id\" = '{purchase}'")));
            // The refund lists the purchase's expense id under RemovedExpenseIds, and afterwards
            // no bonus movement with that id remains.
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SmrBonusMovement\" WHERE \"Id\" = '{expense}'"));
        }

        [Fact]
        public void In_ContactSubscriptionsAndPhoneConfirmation()
        {
            // The contact id and the record id are the same fresh Guid, so every later event of
            // this test addresses the same contact.
            var id = Guid.NewGuid();
            _crm.Publish("ContactCreated", new ContactCreatedEvent
            {
                RecordId = id, ContactId = id, FirstName = "Bob", Phone = "+70000000002", Country = "Norway", City = "Oslo", Gender = Gender.Male,
                ExternalIds = new List<ExternalId> { new ExternalId { Name = "shop", Value = "42" } },
                Subscriptions = new List<SubscriptionDto> { new SubscriptionDto { Id = Guid.NewGuid(), Channel = Channel.Email, Status = SubscriptionStatus.Subscribed,
                    TypeId = Constants.BulkEmailType.Newsletter } }
            });
            Assert.Equal("Bob", Row($"SELECT \"GivenName\" FROM \"Contact\" WHERE \"Id\" = '{id}'"));
            // The country is stored as a link to a Country row, found here by its name. The Gender
            // enum is stored as the CRM's gender Guid.
            Assert.Equal(("Norway", Constants.Gender.Male), ((string)_crm.Scalar($"SELECT n.\"Name\" FROM \"Contact\" c JOIN \"Country\" n ON n.\"Id\" = c.\"CountryId\" WHERE c.\"Id\" = '{id}'"),
                (Guid)_crm.Scalar($"SELECT \"GenderId\" FROM \"Contact\" WHERE \"Id\" = '{id}'")));
            // The external id pair ends up as a SmrExternalContactId row holding "42".
            Assert.Equal("42", _crm.Scalar($"SELECT \"Value\" FROM \"SmrExternalContactId\" WHERE \"ContactId\" = '{id}'"));
            Assert.Equal(Constants.SubscriptionChannel.Email, _crm.Scalar($"SELECT \"SmrSubscriptionChannelId\" FROM \"BulkEmailSubscription\" WHERE \"ContactId\" = '{id}'"));

            _crm.Publish("ContactUpdated", new ContactUpdatedEvent { RecordId = id, ContactId = id, FirstName = "Robert", Phone = "+70000000002" });
            // The SMS subscription lands in SmrSubscription, while the e-mail one from the create
            // went into BulkEmailSubscription.
            _crm.Publish("ContactSubscriptionsUpdated", new ContactSubscriptionsUpdatedEvent { RecordId = id, ContactId = id, Subscriptions = new List<SubscriptionDto> {
                new SubscriptionDto { Id = Guid.NewGuid(), Channel = Channel.Sms, Status = SubscriptionStatus.Subscribed, TypeId = Constants.BulkEmailType.Promo } } });
            _crm.Publish("PhoneConfirmed", new PhoneConfirmedEvent { RecordId = id, ContactId = id });

            // PhoneConfirmed is a boolean column, so it works directly as the WHERE condition.
            Assert.NotNull(Row($"SELECT 1 FROM \"Contact\" WHERE \"Id\" = '{id}' AND \"PhoneConfirmed\""));
            Assert.Equal("Robert", _crm.Scalar($"SELECT \"GivenName\" FROM \"Contact\" WHERE \"Id\" = '{id}'"));
            Assert.NotNull(_crm.Scalar($"SELECT 1 FROM \"SmrSubscription\" WHERE \"SmrContactId\" = '{id}' AND \"SmrChannelId\" = '{Constants.SubscriptionChannel.Sms}'"));
        }

        [Fact]
        public void In_Card_AndOwnEventsAreNotHandledBack()
        {
            var contact = NewContact();
            var (own, card) = (Guid.NewGuid(), Guid.NewGuid());
            // The third argument sets the sender to the package's own queue. That event must leave
            // no card row, as the last assertion checks.
            _crm.Publish("CardCreated", new CardCreatedEvent { RecordId = own, CardId = own, Number = "own", ContactId = contact }, _crm.Settings.RabbitMqQueue);
            _crm.Publish("CardCreated", new CardCreatedEvent { RecordId = card, CardId = card, Number = "C-9", ContactId = contact });
            // This update sets the card's state to Activated. The check below finds the row by
            // that state's Guid.
            _crm.Publish("CardUpdated", new CardUpdatedEvent { RecordId = card, CardId = card, Number = "C-9", ContactId = contact, State = CardState.Activated });

            Assert.NotNull(Row($"SELECT 1 FROM \"SmrCard\" WHERE \"Id\" = '{card}' AND \"StateId\" = '{Constants.CardState.Activated}'"));
            Assert.Equal(("C-9", contact), ((string)_crm.Scalar($"SELECT \"Number\" FROM \"SmrCard\" WHERE \"Id\" = '{card}'"),
                (Guid)_crm.Scalar($"SELECT \"ContactId\" FROM \"SmrCard\" WHERE \"Id\" = '{card}'")));
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SmrCard\" WHERE \"Id\" = '{own}'"));
        }

        [Fact]
        public void In_Product()
        {
            var id = Guid.NewGuid();
            _crm.Publish("ProductCreated", new ProductCreatedEvent { RecordId = id, ProductId = id, Name = "Bread", Code = "bread" });

            // Name is part of the WHERE clause, so the read only succeeds once both Name and Code
            // are written.
            Assert.Equal("bread", Row($"SELECT \"Code\" FROM \"Product\" WHERE \"Id\" = '{id}' AND \"Name\" = 'Bread'"));
        }

        [Fact]
        public void In_TrackContact()
        {
            var contact = NewContact();
            var (id, type) = (Guid.NewGuid(), Guid.NewGuid());
            // The event type id is new to the CRM, so the handler has to create the SiteEventType
            // row with code "page-view" as well as the SiteEvent.
            _crm.Publish("TrackContact", new TrackContactEvent { RecordId = id, ContactId = contact, DateTime = DateTime.Now, Data = "{\"page\":\"/\"}",
                Type = new ContactEventTypeDto { Id = type, Code = "page-view" } });

            Assert.Equal(type, Row($"SELECT \"SiteEventTypeId\" FROM \"SiteEvent\" WHERE \"Id\" = '{id}' AND \"ContactId\" = '{contact}'"));
            Assert.Equal("page-view", _crm.Scalar($"SELECT \"Code\" FROM \"SiteEventType\" WHERE \"Id\" = '{type}'"));
        }

        [Fact]
        public void In_ReferralUsed()
        {
            var (inviting, referral) = (NewContact(), NewContact());
            var pool = _host.Save("SmrPromocodePool", "Name=Invite", "IsReferral=true");
            // The program is launched and linked to the referral pool. The promocode from that
            // pool is how the handler reaches the program.
            var program = _host.Save("SmrReferralProgram", "Name=Invite", $"ReferralPoolPromoId={pool}", $"StatusId={Constants.PromoStatus.Launched}");
            var promocode = _host.Save("SmrPromocode", "Code=INV-1", $"PoolId={pool}", $"ContactId={inviting}");
            _crm.Publish("ReferralUsed", new ReferralUsedEvent { RecordId = Guid.NewGuid(), PromocodeId = promocode, InvitingId = inviting, ReferralId = referral });

            // The link row is found by the referral contact's id, and it must name the program
            // from the pool.
            Assert.Equal(program, Row($"SELECT \"ReferralProgramId\" FROM \"SmrInvitedByReferralProgram\" WHERE \"InvitingContactId\" = '{referral}'"));
            Assert.Equal(inviting, _crm.Scalar($"SELECT \"InvitedByContactId\" FROM \"Contact\" WHERE \"Id\" = '{referral}'"));
        }

        [Fact]
        public void In_BonusCharged()
        {
            var contact = NewContact();
            // Id and RecordId are separate Guids. The published event keeps the default sender, so
            // the handler takes it in.
            _crm.Publish("BonusCharged", new BonusChargedEvent { Id = Guid.NewGuid(), RecordId = Guid.NewGuid(), ContactId = contact, TypeId = Constants.BonusType.Main,
                Amount = 15, StartDate = DateTime.Today.AddDays(-1), FinishDate = DateTime.Today.AddDays(30) });

            Assert.Equal(15m, Row($"SELECT \"CurrentAmount\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}'"));
            // An inbound charge is stored with the ReferralProgram source, and its 15 shows up as
            // the whole balance.
            Assert.Equal(Constants.BonusSource.ReferralProgram, _crm.Scalar($"SELECT \"SourceId\" FROM \"SmrBonusMovement\" WHERE \"ContactId\" = '{contact}'"));
        }

        [Fact]
        public void In_FailedEventIsKeptAndReplayed()
        {
            // This contact id has never been saved, so handling the card for it fails.
            var (contact, card) = (Guid.NewGuid(), Guid.NewGuid());
            _crm.Publish("CardCreated", new CardCreatedEvent { RecordId = card, CardId = card, Number = "late", ContactId = contact });
            // The failed event is kept in SmrEventErrorLog under its record id, and no card row is
            // written.
            Assert.NotNull(Row($"SELECT 1 FROM \"SmrEventErrorLog\" WHERE \"RecordId\" = '{card}'"));
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SmrCard\" WHERE \"Id\" = '{card}'"));
            // a later event of the record waits behind it in the log
            _crm.Publish("CardUpdated", new CardUpdatedEvent { RecordId = card, CardId = card, ContactId = contact, State = CardState.Blocked });
            // Without GROUP BY, HAVING COUNT(*) = 2 returns a row only when the record has exactly
            // two log entries.
            Assert.NotNull(Row($"SELECT 1 FROM \"SmrEventErrorLog\" WHERE \"RecordId\" = '{card}' HAVING COUNT(*) = 2"));

            // The test relies on this save giving a Contact row under the very id the two card
            // events name, so the replay can succeed.
            _host.Save("Contact", $"Id={contact}", "GivenName=Late");
            // The retry replays the logged events. The asserted result needs the create to run
            // before the update.
            _host.Call("IRetryEventBus", "RetryErrorEvents");

            // The update carried no number, yet the card keeps "late" from the create, together
            // with the Blocked state from the update.
            Assert.Equal(("late", Constants.CardState.Blocked), ((string)_crm.Scalar($"SELECT \"Number\" FROM \"SmrCard\" WHERE \"Id\" = '{card}'"),
                (Guid)_crm.Scalar($"SELECT \"StateId\" FROM \"SmrCard\" WHERE \"Id\" = '{card}'")));
            // After a successful replay the record's entries are gone from the error log.
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SmrEventErrorLog\" WHERE \"RecordId\" = '{card}'"));
        }
    }
}
