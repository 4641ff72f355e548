/*
 * Drives the package's services through the CRM host as calls named by service and method strings.
 * Rows are seeded directly in the host database, and results are read back with the fixture's
 * Scalar. For services that publish, the test opens a listener on the fixture's exchange before
 * acting and checks the events afterwards, in publish order, with EventQueue.Next. Each test makes
 * its own data with new Guids or short random tags, so tests sharing one database don't collide on
 * codes, names or folders. Arguments cross the host boundary as strings, and each call's result is
 * cast to the type that service returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using MiniExcelLibs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Loyalty.IntegrationEvents;
using Talneren.Loyalty.IntegrationEvents.Contact;
using Talneren.Loyalty.IntegrationEvents.Shop;
using Talneren.Loyalty.BpmOnline.Services;
using Talneren.Loyalty.BpmOnline.Services.BonusBalance;
using Talneren.Loyalty.BpmOnline.Services.ChargeBonus;
using Talneren.Loyalty.BpmOnline.Services.CustomFieldService;
using Talneren.Loyalty.BpmOnline.Services.Promo;
using Talneren.Loyalty.BpmOnline.Services.ReferralProgram;
using Talneren.Loyalty.BpmOnline.Services.Settings;
using Talneren.Tests;
using Xunit;

namespace Talneren.Loyalty.BpmOnline.Tests
{
    /// <summary>The package's back-office services and the bonus import, called through stubs/CreatioHost as Creatio's pages and processes call them.</summary>
    public partial class CreatioHostTests
    {
        /// <summary>
        /// A string is passed on untouched, so JSON text that is already serialized is not
        /// serialized again. Anything else (Guids, arrays, numbers, DTOs) is turned into JSON; for
        /// example, a Guid becomes its quoted string form.
        /// </summary>
        private object Call(string service, string method, params object[] args) =>
            _host.Call(service, method, args.Select(a => a as string ?? JsonConvert.SerializeObject(a)).ToArray());

        /// <summary>
        /// The first 8 hex characters of a new Guid, used to make codes, names and temp folders
        /// unique per run.
        /// </summary>
        private static string Tag() => Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// True when any element of a JSON id array converts to the given Guid; used on AddedIds
        /// and RemovedIds.
        /// </summary>
        private static bool Has(JToken ids, Guid id) => ids.Any(x => (Guid)x == id);

        /// <summary>
        /// A Name=Value pair for a promotion group's Data column, passed to Save like the other
        /// field pairs.
        /// </summary>
        private const string GroupData = "Data={\"BonusRule\":\"1\",\"DiscountRule\":\"0\",\"DiscountRuleExcludeType\":\"0\",\"UseMaxDiscount\":false,\"MaxDiscountAmount\":0}";

        /// <summary>A benefit as Creatio's promotion page stores it in SmrPurchaseBenefit.Data.</summary>
        private static string Benefit(double charge, Guid productSegment = default, Guid priceList = default) => JsonConvert.SerializeObject(new
        {
            type = ((int)global::Talneren.Loyalty.IntegrationEvents.Promo.BenefitType.ChargeBonus).ToString(),
            chargebonus = new
            {
                amountType = "0", amount = charge, bonusType = new { value = Constants.BonusType.Main },
                activation = new { type = "0", period = new { type = "0", period = 0 }, dateType = "0" },
                expiration = new { type = "0", period = new { type = "0", period = 30 } }, constCharge = new { type = "0" }, percentCharge = new { type = "0" }
            },
            allowBonusPayment = new { type = "0", bonusType = new { value = Constants.BonusType.Main } },
            discount = new { targetType = "0", segment = new { value = productSegment } },
            fixedPrice = new { type = "0", priceList = new { value = priceList } },
            conditions = new object[0]
        });

        [Fact]
        public void Promo_LaunchAndStopAreNotLicensedAndChangeNothing()
        {
            // Both calls are expected to report NotLicensed. The promotion must keep its Draft
            // status, and no SocialMessage row keyed by it may appear.
            var promo = _host.Save("SmrPromotion", "Name=Unlicensed", $"StatusId={Constants.PromoStatus.Draft}");
            var (user, contact) = (Guid.NewGuid(), NewContact());

            var launched = (PromoActionResult)Call("ILaunchPromoService", "Launch", promo, user, contact);
            var stopped = (PromoActionResult)Call("IStopPromoService", "Stop", promo, user, contact);

            Assert.Equal((false, PromoActionError.NotLicensed), (launched.Success, launched.Error));
            Assert.Equal((false, PromoActionError.NotLicensed), (stopped.Success, stopped.Error));
            Assert.Equal(Constants.PromoStatus.Draft, _crm.Scalar($"SELECT \"StatusId\" FROM \"SmrPromotion\" WHERE \"Id\" = '{promo}'"));
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SocialMessage\" WHERE \"EntityId\" = '{promo}'"));
        }

        [Fact]
        public void Promo_CompleteExpired()
        {
            // The listener is opened before the action, since events published before binding
            // never reach its queue.
            using var events = _crm.Listen("PromoStopped");
            // Finish dates 61 and 59 days back bracket the cutoff the test expects. A launched
            // promotion that finished 61 days ago becomes Completed, and so does a stopped one of
            // the same age. A launched one that finished 59 days ago stays Launched.
            var ended = _host.Save("SmrPromotion", "Name=Ended", $"StatusId={Constants.PromoStatus.Launched}", $"FinishDate={Day(-61)}");
            var stopped = _host.Save("SmrPromotion", "Name=Stopped", $"StatusId={Constants.PromoStatus.Stopped}", $"FinishDate={Day(-61)}");
            var recent = _host.Save("SmrPromotion", "Name=Recent", $"StatusId={Constants.PromoStatus.Launched}", $"FinishDate={Day(-59)}");

            Assert.True(((PromoActionResult)Call("ICompletePromoService", "CompleteExpired")).Success);

            string Status(Guid id) => $"SELECT \"StatusId\" FROM \"SmrPromotion\" WHERE \"Id\" = '{id}'";
            Assert.Equal((Constants.PromoStatus.Completed, Constants.PromoStatus.Completed, Constants.PromoStatus.Launched),
                ((Guid)_crm.Scalar(Status(ended)), (Guid)_crm.Scalar(Status(stopped)), (Guid)_crm.Scalar(Status(recent))));
            // Only the launched promotion's stop event is awaited; Next throws on timeout, which
            // fails the test.
            events.Next("PromoStopped", b => (Guid)b["PromoId"] == ended);
        }

        [Fact]
        public void Promo_CopyAndIncreaseBonusCharge()
        {
            var group = _host.Save("SmrPromotionGroup", "Name=Copies", $"GroupId={Constants.PromotionGroups.Root}", GroupData);
            var promo = _host.Save("SmrPromotion", "Name=Original", "Description=ten bonuses", $"GroupId={group}", "Priority=1",
                $"StatusId={Constants.PromoStatus.Launched}", "Monday=true", "PaymentForms=[]");
            var (segment, pool) = (Guid.NewGuid(), _host.Save("SmrPromocodePool", "Name=Copy pool"));
            // Seeds a benefit of 10, a contact segment and a promocode pool link, so the copy can
            // be checked to carry all three.
            _crm.Scalar($"INSERT INTO \"SmrPurchaseBenefit\" (\"PromoId\", \"Data\") VALUES ('{promo}', '{Benefit(10)}');" +
                $"INSERT INTO \"SmrContactSegmentInPromo\" (\"PromoId\", \"GroupId\") VALUES ('{promo}', '{segment}');" +
                $"INSERT INTO \"SmrPromocodePoolInPromo\" (\"PromoId\", \"PoolId\") VALUES ('{promo}', '{pool}')");

            // The copy is expected to take the new name and the same description, to sit in the
            // same group with Priority 2 (one after the original's 1), and to keep the Monday flag
            // with Draft status.
            var copy = (Guid)Call("PromoCopyService", "Copy", promo, "Copy");
            Assert.Equal(("Copy", "ten bonuses", 2, Constants.PromoStatus.Draft, true), ((string)_crm.Scalar($"SELECT \"Name\" FROM \"SmrPromotion\" WHERE \"Id\" = '{copy}'"),
                (string)_crm.Scalar($"SELECT \"Description\" FROM \"SmrPromotion\" WHERE \"Id\" = '{copy}'"),
                (int)_crm.Scalar($"SELECT \"Priority\" FROM \"SmrPromotion\" WHERE \"Id\" = '{copy}' AND \"GroupId\" = '{group}'"),
                (Guid)_crm.Scalar($"SELECT \"StatusId\" FROM \"SmrPromotion\" WHERE \"Id\" = '{copy}'"),
                (bool)_crm.Scalar($"SELECT \"Monday\" FROM \"SmrPromotion\" WHERE \"Id\" = '{copy}'")));
            Assert.Equal((segment, pool), ((Guid)_crm.Scalar($"SELECT \"GroupId\" FROM \"SmrContactSegmentInPromo\" WHERE \"PromoId\" = '{copy}'"),
                (Guid)_crm.Scalar($"SELECT \"PoolId\" FROM \"SmrPromocodePoolInPromo\" WHERE \"PromoId\" = '{copy}'")));
            Assert.NotNull(_crm.Scalar($"SELECT 1 FROM \"SmrPurchaseBenefit\" WHERE \"PromoId\" = '{copy}'"));

            Assert.True((bool)Call("IIncreaseBonusChargeService", "HasBonusCharge", promo));
            // Dates go over as invariant month/day/year text with two-digit month and day.
            var day = DateTime.Today.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            // Times 3 on the benefit of 10 is expected to store an amount of 20, which equals 10 ×
            // (3 − 1). Priority becomes 3 (after the original's 1 and the copy's 2), and the
            // expiration period is set to the requested 2.
            var tripled = (Guid)Call("IIncreaseBonusChargeService", "IncreaseBonusCharge", new IncreaseBonusChargeRequest
            {
                PromoId = promo, Times = 3, Name = "Triple", StartDate = day, FinishDate = day, ActivationType = "0", ActivationPeriodType = "0",
                ActivationDateType = "0", ExpirationType = "0", ExpirationPeriodType = "1", ExpirationPeriodValue = 2
            });
            Assert.Equal((3, DateTime.Today), ((int)_crm.Scalar($"SELECT \"Priority\" FROM \"SmrPromotion\" WHERE \"Id\" = '{tripled}'"),
                (DateTime)_crm.Scalar($"SELECT \"StartDate\" FROM \"SmrPromotion\" WHERE \"Id\" = '{tripled}'")));
            var charge = JObject.Parse((string)_crm.Scalar($"SELECT \"Data\" FROM \"SmrPurchaseBenefit\" WHERE \"PromoId\" = '{tripled}'"))["chargebonus"];
            Assert.Equal((20.0, 2), ((double)charge["amount"], (int)charge["expiration"]["period"]["period"]));
        }

        [Fact]
        public void PromotionGroups_DeleteMoveToNodeAndMoveToGroup()
        {
            var parent = _host.Save("SmrPromotionGroup", "Name=Tree", $"GroupId={Constants.PromotionGroups.Root}", GroupData);
            Guid Promo(Guid group, int priority) => _host.Save("SmrPromotion", "Name=Node", $"GroupId={group}", $"Priority={priority}");
            var (a, b, c) = (Promo(parent, 1), Promo(parent, 2), Promo(parent, 3));
            var inner = _host.Save("SmrPromotionGroup", "Name=Inner", $"GroupId={parent}", "Priority=4", GroupData);
            var d = Promo(inner, 1);
            // Groups and promotions share one ordering under a parent, so Node reads
            // "GroupId:Priority" from whichever table holds the id. It returns null when neither
            // does.
            string Node(Guid id) => (string)_crm.Scalar($"SELECT \"GroupId\"::text || ':' || \"Priority\" FROM \"SmrPromotion\" WHERE \"Id\" = '{id}' " +
                $"UNION SELECT \"GroupId\"::text || ':' || \"Priority\" FROM \"SmrPromotionGroup\" WHERE \"Id\" = '{id}'");

            // Moving a (priority 1) onto c (priority 3) puts a at 3 and shifts b and c down one
            // place: a 3, b 1, c 2.
            Call("IPromotionGroupService", "MoveToNode", a, c);
            Assert.Equal(new[] { $"{parent}:3", $"{parent}:1", $"{parent}:2" }, new[] { Node(a), Node(b), Node(c) });

            // b is appended after d, the only node in inner, so it gets priority 2.
            Call("IPromotionGroupService", "MoveToGroup", new[] { b }, inner);
            Assert.Equal($"{inner}:2", Node(b));

            // Deleting inner lifts its nodes to parent after the highest priority there (inner's
            // own 4), keeping their order: d goes from 1 to 5 and b from 2 to 6.
            Call("IPromotionGroupService", "Delete", new[] { inner });
            Assert.Null(Node(inner));
            Assert.Equal(new[] { $"{parent}:5", $"{parent}:6" }, new[] { Node(d), Node(b) });

            // a group deleted with its subgroup: the subgroup's nodes go up to the parent, not into the deleted group
            var outer = _host.Save("SmrPromotionGroup", "Name=Outer", $"GroupId={parent}", "Priority=7", GroupData);
            var sub = _host.Save("SmrPromotionGroup", "Name=Sub", $"GroupId={outer}", "Priority=1", GroupData);
            var e = Promo(sub, 1);
            Call("IPromotionGroupService", "Delete", new[] { outer, sub });
            // Only the parent prefix is checked here, not the priority the node lands on.
            Assert.StartsWith($"{parent}:", Node(e));
        }

        [Fact]
        public void Segments_FoldersAreDiffedAgainstTheSegmentTables()
        {
            using var events = _crm.Listen("ContactSegmentUpdated", "ShopSegmentUpdated", "ProductSegmentUpdated");
            var tag = Tag();
            var (contacts, shops, products) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            // A dynamic contact filter in the stored filter-JSON shape. It compares GivenName with
            // the random tag, so only this test's contacts can fall into the folder.
            var filter = JsonConvert.SerializeObject(new
            {
                filterType = 6, logicalOperation = 0, items = new Dictionary<string, object>
                {
                    ["name"] = new { filterType = 1, comparisonType = 3, leftExpression = new { columnPath = "GivenName" }, rightExpression = new { parameter = new { value = tag } } }
                }
            });
            var (shop, product) = (_host.Save("SmrShop", "Name=Segment", "Code=s-" + tag), _host.Save("Product", "Name=Segment", "Code=p-" + tag));
            var first = _host.Save("Contact", "GivenName=" + tag);
            var promo = _host.Save("SmrPromotion", "Name=Segments", $"StatusId={Constants.PromoStatus.Launched}");
            // Folder rows are inserted by position. The dynamic contact folder stores its filter
            // as UTF-8 bytes, while the static shop and product folders list their members in the
            // InFolder tables. Only the contact and shop folders are linked to the promotion; the
            // product folder is handed to UpdatePromoSegments directly.
            _crm.Scalar($"INSERT INTO \"ContactFolder\" VALUES ('{contacts}', 'Fans', convert_to('{filter}', 'UTF8'), '{Constants.FolderType.Dynamic}');" +
                $"INSERT INTO \"SmrShopFolder\" VALUES ('{shops}', 'Malls', NULL, '{Constants.FolderType.Static}');" +
                $"INSERT INTO \"SmrShopInFolder\" (\"FolderId\", \"SmrShopId\") VALUES ('{shops}', '{shop}');" +
                $"INSERT INTO \"ProductFolder\" VALUES ('{products}', 'Jams', NULL, '{Constants.FolderType.Static}');" +
                $"INSERT INTO \"ProductInFolder\" (\"FolderId\", \"ProductId\") VALUES ('{products}', '{product}');" +
                $"INSERT INTO \"SmrContactSegmentInPromo\" (\"PromoId\", \"GroupId\") VALUES ('{promo}', '{contacts}');" +
                $"INSERT INTO \"SmrShopSegmentInPromo\" (\"PromoId\", \"GroupId\") VALUES ('{promo}', '{shops}')");

            // A full segment run is expected to put the first contact into the contact folder's
            // segment.
            Call("IUpdateSegmentService", "UpdateSegments");
            Call("IUpdatePromoSegmentService", "UpdatePromoSegments", new Guid[0], new Guid[0], new[] { products });
            Assert.Equal(contacts, _crm.Scalar($"SELECT \"SegmentId\" FROM \"SmrContactSegment\" WHERE \"Id\" = '{first}'"));
            var second = _host.Save("Contact", "GivenName=" + tag);
            // The second contact is added through the single-contact update, not a full run.
            Call("IUpdateSegmentService", "UpdateContactInSegments", second);
            // Renaming the first contact takes it out of the filter, so the next full run is
            // expected to delete its SmrContactSegment row and publish it in RemovedIds.
            _host.Save("Contact", $"Id={first}", "GivenName=Left");
            Call("IUpdateSegmentService", "UpdateSegments");
            Assert.Null(_crm.Scalar($"SELECT 1 FROM \"SmrContactSegment\" WHERE \"Id\" = '{first}'"));

            // in the order they were published
            events.Next("ContactSegmentUpdated", e => (Guid)e["SegmentId"] == contacts && Has(e["AddedIds"], first));
            events.Next("ShopSegmentUpdated", e => (Guid)e["SegmentId"] == shops && Has(e["AddedIds"], shop));
            events.Next("ProductSegmentUpdated", e => (Guid)e["SegmentId"] == products && Has(e["AddedIds"], product));
            events.Next("ContactSegmentUpdated", e => (Guid)e["SegmentId"] == contacts && Has(e["AddedIds"], second));
            events.Next("ContactSegmentUpdated", e => (Guid)e["SegmentId"] == contacts && Has(e["RemovedIds"], first));
        }

        [Fact]
        public void PriceLists_SendUnsentPricesAndRemovedOnes()
        {
            using var events = _crm.Listen("PriceListUpdated", "ProductPriceDeleted");
            var product = _host.Save("Product", "Name=Jam", "Code=jam-" + Tag());
            var priceList = _host.Save("Pricelist", "Name=Spring");
            var price = _host.Save("ProductPrice", $"PriceListId={priceList}", $"ProductId={product}", "Price=12.5");

            // The first send is expected to mark the price IsSent and publish it. The second send
            // finds nothing unsent and publishes an empty ChangedPrices list.
            Call("ISendPriceListService", "SendPriceList", priceList);
            Assert.True((bool)_crm.Scalar($"SELECT \"IsSent\" FROM \"ProductPrice\" WHERE \"Id\" = '{price}'"));
            Call("ISendPriceListService", "SendPriceList", priceList);
            Call("ISendPriceListService", "SendRemovedProductPrice", priceList, product);

            // The Guid overload matches on RecordId or Id, so the two PriceListUpdated events are
            // taken in turn: first the one carrying 12.5, then the empty one.
            var sent = events.Next("PriceListUpdated", priceList)["ChangedPrices"].Single();
            Assert.Equal((product, 12.5), ((Guid)sent["ProductId"], (double)sent["Price"]));
            Assert.Empty(events.Next("PriceListUpdated", priceList)["ChangedPrices"]);
            Assert.Equal(priceList, (Guid)events.Next("ProductPriceDeleted", product)["PriceListId"]);
        }

        [Fact]
        public void Rfm_CalculateOverThePeriodThenSegment()
        {
            // Upserts SmrRFMPeriod to 6, which, going by the expected values, leaves the
            // 250-day-old purchases out of the period and the 5- and 10-day-old ones in.
            _crm.Scalar("INSERT INTO \"SysSettings\" VALUES ('SmrRFMPeriod', '6') ON CONFLICT (\"Code\") DO UPDATE SET \"Value\" = '6'");
            var (buyer, old) = (NewContact(), NewContact());
            // A sortable timestamp that many days, plus one hour, back in UTC.
            string Ago(int days) => DateTime.UtcNow.AddDays(-days).AddHours(-1).ToString("s");
            _host.Save("SmrPurchase", $"ContactId={buyer}", $"Date={Ago(10)}", "Total=100");
            _host.Save("SmrPurchase", $"ContactId={buyer}", $"Date={Ago(5)}", "Total=50");
            _host.Save("SmrPurchase", $"ContactId={buyer}", $"Date={Ago(250)}", "Total=1000");
            _host.Save("SmrPurchase", $"ContactId={old}", $"Date={Ago(250)}", "Total=70");
            var (recency, frequency, monetary) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            // Segment bounds are recency 0–7, frequency 2–3 and monetary 150–151. The buyer's
            // expected 5, 2 and 150 fall inside each, so all three segments get assigned.
            _crm.Scalar($"INSERT INTO \"SmrRecencySegment\" VALUES ('{recency}', 'Recent', 0, 7);" +
                $"INSERT INTO \"SmrFrequencySegment\" VALUES ('{frequency}', 'Twice', 2, 3);" +
                $"INSERT INTO \"SmrMonetarySegment\" VALUES ('{monetary}', 'Spent', 150, 151)");

            Call("IRFMCalculateInitiationService", "CalculateForAllContacts");
            string Rfm(Guid id) => (string)_crm.Scalar($"SELECT concat_ws(',', \"SmrRecency\", \"SmrFrequency\", \"SmrMonetary\"::float8) FROM \"Contact\" WHERE \"Id\" = '{id}'");
            // Buyer: last purchase 5 days ago, 2 purchases in the period, and 100 + 50 = 150
            // spent. The other contact has nothing in the period and is expected at -1,0,0.
            Assert.Equal(("5,2,150", "-1,0,0"), (Rfm(buyer), Rfm(old)));

            Call("IRFMSegmentInitiationService", "SegmentAllContacts");
            Assert.Equal($"{recency},{frequency},{monetary}", _crm.Scalar("SELECT concat_ws(',', \"SmrRecencySegmentId\", \"SmrFrequencySegmentId\", \"SmrMonetarySegmentId\") " +
                $"FROM \"Contact\" WHERE \"Id\" = '{buyer}'"));
            // Only the buyer lands in the monetary segment, hence Quantity 1.
            Assert.Equal(1, _crm.Scalar($"SELECT \"Quantity\" FROM \"SmrMonetarySegment\" WHERE \"Id\" = '{monetary}'"));
            // The run is expected to report completion without error through a notification
            // message prefixed with loyalty_rfm_segmentation.
            Assert.Contains(_host.Notifications.Messages, m => m.StartsWith("loyalty_rfm_segmentation ") && m.Contains("\"Complete\":true,\"Error\":false"));
        }

        [Fact]
        public void BonusBalance_OfOneContactAndOfAll()
        {
            var contact = NewContact();
            string Movement(Guid operation, int amount, string dates) =>
                $"INSERT INTO \"SmrBonusMovement\" (\"ContactId\", \"TypeId\", \"MovementOperationId\", \"Amount\", \"StartDate\", \"FinishDate\", \"ExpenseDate\") " +
                $"VALUES ('{contact}', '{Constants.BonusType.Main}', '{operation}', {amount}, {dates});";
            // The three movements are a 50 accrual already active, a 20 accrual active from 5 days
            // ahead, and a 10 expense now. That gives current = 50 − 10 = 40 and total = 50 + 20 −
            // 10 = 60.
            _crm.Scalar(Movement(Constants.BonusMovementOperation.Accrual, 50, "now() - interval '1 day', now() + interval '30 days', NULL") +
                Movement(Constants.BonusMovementOperation.Accrual, 20, "now() + interval '5 days', now() + interval '40 days', NULL") +
                Movement(Constants.BonusMovementOperation.Expense, 10, "NULL, NULL, now()"));
            string Balance() => (string)_crm.Scalar($"SELECT \"CurrentAmount\"::float8 || '/' || \"TotalAmount\"::float8 FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}' " +
                $"AND \"TypeId\" = '{Constants.BonusType.Main}'");

            Call("IContactBonusBalanceUpdateService", "CalculateAndUpdateAllBonusBalances");
            Assert.Equal("40/60", Balance());
            // An extra active accrual of 5, recalculated for this contact alone with Guid.Empty as
            // the second argument, moves the balance to 45/65.
            _crm.Scalar(Movement(Constants.BonusMovementOperation.Accrual, 5, "now() - interval '1 day', now() + interval '30 days', NULL"));
            Call("IContactBonusBalanceUpdateService", "CalculateAndUpdateBonusBalance", contact, Guid.Empty);
            Assert.Equal("45/65", Balance());

            // Ten days ahead the 20 accrual is active too, so the balance on that date is 45 + 20
            // = 65. The overload that takes the balance row id and today gives 45 current and 65
            // total.
            var inTenDays = (BonusBalanceDto)Call("IContactBonusBalanceUpdateService", "GetBonusBalance", contact, Constants.BonusType.Main, DateTime.Now.AddDays(10));
            var byBalance = (BonusBalanceDto)Call("IContactBonusBalanceUpdateService", "GetBonusBalance",
                _crm.Scalar($"SELECT \"Id\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}' AND \"TypeId\" = '{Constants.BonusType.Main}'"), DateTime.Now);
            Assert.Equal((65.0, 65.0, 45.0, 65.0), (inTenDays.BonusBalance, inTenDays.TotalBonusBalance, byBalance.BonusBalance, byBalance.TotalBonusBalance));
        }

        [Fact]
        public void ChargeBonus_CampaignBonusesNamedFromTheOperation()
        {
            using var events = _crm.Listen("BonusCharged");
            var (first, second, campaign) = (NewContact(), NewContact(), Guid.NewGuid());
            // Campaign row inserted by position with only an id and a name.
            _crm.Scalar($"INSERT INTO \"Campaign\" VALUES ('{campaign}', 'Spring')");

            // Charges 25 main bonuses to both contacts, active at once and valid for 30 days, tied
            // to the campaign.
            Call("IChargeBonusService", "ChargeBonusForContacts", new[] { first, second },
                new ChargeBonusParameters { Amount = 25, TypeId = Constants.BonusType.Main, DaysBeforeActivation = 0, Validity = ChargeBonusValidity.Days(30) }, campaign);

            // The movement's name is expected to be the operation name followed by the amount, its
            // source Campaign because a campaign id was passed, and its validity 30 days from
            // StartDate to FinishDate.
            Assert.Equal(("Начисление — 25", Constants.BonusSource.Campaign, 30.0), ((string)_crm.Scalar($"SELECT \"Name\" FROM \"SmrBonusMovement\" WHERE \"ContactId\" = '{second}'"),
                (Guid)_crm.Scalar($"SELECT \"SourceId\" FROM \"SmrBonusMovement\" WHERE \"ContactId\" = '{second}' AND \"CampaignId\" = '{campaign}'"),
                (double)_crm.Scalar($"SELECT extract(day FROM \"FinishDate\" - \"StartDate\")::float8 FROM \"SmrBonusMovement\" WHERE \"ContactId\" = '{second}'")));
            Assert.Equal(25m, _crm.Scalar($"SELECT \"CurrentAmount\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{first}'"));
            events.Next("BonusCharged", e => (Guid)e["ContactId"] == first && (double)e["Amount"] == 25);
        }

        [Fact]
        public void Promocodes_GeneratedAndGivenFromAPool()
        {
            using var events = _crm.Listen("PromoCodeCreated");
            // A code pattern works like a regex template: A[0-9]{3} gives A plus three digits, and
            // [0-9]{2} has 10 × 10 = 100 variations, returned as a ulong.
            Assert.Matches("^A[0-9]{3}$", (string)Call("IGenerateCodeService", "Generate", "A[0-9]{3}"));
            Assert.Equal(100UL, Call("IGenerateCodeService", "CalculateVariations", "[0-9]{2}"));
            // A pool with limited validity of 10, so each code given from it is expected to end 10
            // days after it starts.
            var pool = _host.Save("SmrPromocodePool", "Name=Gifts", "CodePattern=G[0-9]{6}", "IsLimitValidity=true", "ValidityOfPromocodes=10");
            var (first, second) = (NewContact(), NewContact());

            Assert.True((bool)Call("IPromocodeService", "Give", new[] { first, second }, pool));

            var code = (string)_crm.Scalar($"SELECT \"Code\" FROM \"SmrPromocode\" WHERE \"ContactId\" = '{second}' AND \"PoolId\" = '{pool}' " +
                "AND \"FinishDate\"::date = (\"StartDate\" + interval '10 days')::date");
            Assert.Matches("^G[0-9]{6}$", code);
            Assert.Equal(pool, (Guid)events.Next("PromoCodeCreated", e => (Guid)e["ContactId"] == first)["PoolId"]);
        }

        [Fact]
        public void Achievements_BalanceLevelsGiveAndUpgradeACodeThatIsSpentOnUse()
        {
            var achievement = Guid.NewGuid();
            var (silver, gold) = (_host.Save("SmrPromocodePool", "Name=Silver", "CodePattern=S[0-9]{6}"), _host.Save("SmrPromocodePool", "Name=Gold", "CodePattern=G[0-9]{6}"));
            // Two levels on the main balance: 100 earns a code from the silver pool and 200 one
            // from gold. The achievement runs from yesterday to tomorrow, so it is current.
            _crm.Scalar($"INSERT INTO \"SmrAchievement\" VALUES ('{achievement}', 'Saver', '{Constants.BonusType.Main}', now() - interval '1 day', now() + interval '1 day');" +
                $"INSERT INTO \"SmrAchievementLevel\" (\"AchievementId\", \"BonusAmount\", \"PromocodesPoolId\") VALUES ('{achievement}', 100, '{silver}'), ('{achievement}', 200, '{gold}')");
            var contact = NewContact();
            // A balance of 150 reaches only the 100 level, so the first run gives a silver code.
            _crm.Scalar($"INSERT INTO \"SmrBonusBalance\" (\"ContactId\", \"TypeId\", \"CurrentAmount\", \"TotalAmount\") VALUES ('{contact}', '{Constants.BonusType.Main}', 150, 150)");
            string Code() => (string)_crm.Scalar($"SELECT \"PoolId\"::text || ':' || \"Code\" FROM \"SmrPromocode\" WHERE \"ContactId\" = '{contact}' AND \"AchievementId\" = '{achievement}'");

            Call("AchievementProgressChecker", "Run", contact);
            Assert.Matches($"^{silver}:S[0-9]{{6}}$", Code());
            // Raising the balance to 250 passes 200, and the code read for this achievement is
            // then expected to come from the gold pool.
            _crm.Scalar($"UPDATE \"SmrBonusBalance\" SET \"CurrentAmount\" = 250 WHERE \"ContactId\" = '{contact}'");
            Call("AchievementProgressChecker", "Run", contact);
            Assert.Matches($"^{gold}:G[0-9]{{6}}$", Code());

            var (promocode, purchase) = ((Guid)_crm.Scalar($"SELECT \"Id\" FROM \"SmrPromocode\" WHERE \"ContactId\" = '{contact}'"), Guid.NewGuid());
            // Using the code is expected to mark it used and to write a 200 expense against the
            // purchase, matching the gold level's BonusAmount.
            Call("IRewardService", "UsePromocodes", new[] { promocode }, purchase, DateTime.Now);
            Assert.True((bool)_crm.Scalar($"SELECT \"IsUsed\" FROM \"SmrPromocode\" WHERE \"Id\" = '{promocode}'"));
            Assert.Equal(200m, _crm.Scalar($"SELECT \"Amount\" FROM \"SmrBonusMovement\" WHERE \"PurchaseId\" = '{purchase}' AND \"ContactId\" = '{contact}' " +
                $"AND \"MovementOperationId\" = '{Constants.BonusMovementOperation.Expense}'"));
        }

        [Fact]
        public void ReferralPrograms_StartStopAndCompleteExpired()
        {
            using var events = _crm.Listen("ReferralProgramStarted", "ReferralProgramCompleted");
            // running is only a new Guid with no saved row; ended is saved as Launched with an end
            // date of yesterday.
            var (running, ended) = (Guid.NewGuid(), _host.Save("SmrReferralProgram", "Name=Ended", $"EndDate={Day(-1)}", $"StatusId={Constants.PromoStatus.Launched}"));

            Call("ReferralProgramService", "StartReferralProgram", running);
            Call("ReferralProgramService", "StopReferralProgram", running);
            Assert.True(((ReferralProgramActionResult)Call("ICompleteReferralProgramService", "CompleteExpired")).Success);

            // The started and completed events for running come from Start and Stop; ended is
            // completed by CompleteExpired.
            events.Next("ReferralProgramStarted", running);
            events.Next("ReferralProgramCompleted", running);
            events.Next("ReferralProgramCompleted", ended);
            Assert.Equal(Constants.PromoStatus.Completed, _crm.Scalar($"SELECT \"StatusId\" FROM \"SmrReferralProgram\" WHERE \"Id\" = '{ended}'"));
        }

        [Fact]
        public void PromotionTesting_GetTestingDataPicksAContactOfTheSegmentWithItsCodeAndAShop()
        {
            // Starts tomorrow at 10:30 with one payment form and one delivery method, so there is
            // exactly one of each to pick.
            var promo = _host.Save("SmrPromotion", "Name=Tested", $"StartDate={Day(1)}", "StartTime=10:30:00",
                "PaymentForms=[\"FullPayment\"]", "DeliveryMethods=[\"Pickup\"]");
            var contact = _host.Save("Contact", "Name=Tester", "MobilePhone=+70000000055");
            var (shop, pool, segment) = (_host.Save("SmrShop", "Name=Test shop", "Code=test-" + Tag()), _host.Save("SmrPromocodePool", "Name=Personal"), Guid.NewGuid());
            var code = _host.Save("SmrPromocode", "Code=T-" + Tag(), $"PoolId={pool}", $"ContactId={contact}");
            _crm.Scalar($"INSERT INTO \"SmrContactSegment\" VALUES ('{contact}', '{segment}');" +
                $"INSERT INTO \"SmrContactSegmentInPromo\" (\"PromoId\", \"GroupId\") VALUES ('{promo}', '{segment}');" +
                $"INSERT INTO \"SmrShopSegmentInPromo\" (\"PromoId\", \"ShopId\") VALUES ('{promo}', '{shop}');" +
                $"INSERT INTO \"SmrPromocodePoolInPromo\" (\"PromoId\", \"PoolId\") VALUES ('{promo}', '{pool}')");

            var result = (Services.PromotionTesting.GetTestingDataResult)Call("IGetTestingDataService", "GetTestingData", promo);

            Assert.True(result.Success, result.Message);
            // Expected time: tomorrow's date taken as UTC, converted to local time, plus 630
            // minutes (10 h 30 min).
            Assert.Equal((contact, shop, code, "FullPayment", "Pickup",
                DateTime.SpecifyKind(DateTime.Today.AddDays(1), DateTimeKind.Utc).ToLocalTime().AddMinutes(630)),
                (result.Data.Client.Id, result.Data.Shop.Id, result.Data.PromoCode.Id, result.Data.PaymentForm, result.Data.DeliveryMethod, result.Data.Time));
        }

        [Fact]
        public void PromotionTesting_CreatePurchaseCalculatesAndConfirmsInTheWorkspaceOfTheProcessingUrl()
        {
            // Runs a processing service and a gateway process on a free port. The saved processing
            // URL points at the gateway and ends with the workspace id, and the same auth key is
            // given to the processing service and the settings.
            var (workspace, contact, key, prefix) = (Guid.NewGuid(), Guid.NewGuid(), "key-" + Tag(), "bpm_processing_" + Tag());
            using var processing = new ServiceProcess("Talneren.Loyalty.Processing.WebApi", "Talneren.Loyalty.Processing.WebApi", "bpm_processing",
                new Dictionary<string, string> { ["DB_PREFIX_NAME"] = prefix, ["AUTH_KEY"] = key });
            var port = ServiceProcess.FreePort();
            using var gateway = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "WorkspaceGateway.dll"))
                { Environment = { ["PROCESSING_URL"] = processing.Http.BaseAddress.ToString(), ["ASPNETCORE_URLS"] = "http://127.0.0.1:" + port } });
            // The finally block kills the gateway and removes the workspace even when an assertion
            // fails.
            try
            {
                var settings = (ProcessingSettings)Call("ProcessingSettingsStorage", "Load");
                (settings.ProcessingUrl, settings.AuthToken) = ($"http://127.0.0.1:{port}/{workspace}", key);
                Call("ProcessingSettingsStorage", "Save", settings);
                var purchase = JsonConvert.SerializeObject(new
                {
                    client = new { id = contact }, date = DateTime.Now, shopCode = "north",
                    products = new[] { new { index = 0, code = "P1", price = 100, quantity = 1, amount = 100 } }
                });
                // The purchase is serialized twice, first into JSON text and then that text into a
                // JSON string literal. Because Call passes strings on untouched, the service
                // receives the quoted, escaped form.
                Services.PromotionTesting.CreatePurchaseResult Create() => (Services.PromotionTesting.CreatePurchaseResult)Call("ITestingPromotionService", "CreatePurchase", JsonConvert.SerializeObject(purchase));

                ServiceProcess.Publish("WorkspaceAdded", new WorkspaceAddedEvent { WorkspaceId = workspace });
                // 500 while the workspace is unknown, then 400 while its shop and contact are
                Assert.Equal(HttpStatusCode.BadRequest, ServiceProcess.Poll(() => Create().ErrorCode, code => code == HttpStatusCode.BadRequest));
                ServiceProcess.Publish("ShopCreated", new ShopCreatedEvent { WorkspaceId = workspace, ShopId = Guid.NewGuid(), Code = "north", Name = "North" });
                ServiceProcess.Publish("ContactCreated", new ContactCreatedEvent { WorkspaceId = workspace, ContactId = contact, Name = "Tester", Phone = "79990001122" });
                // Polls until the call succeeds, once the shop and contact events have been
                // consumed.
                var result = ServiceProcess.Poll(Create, r => r.IsSuccess);

                Assert.True(result.IsSuccess, result.ErrorMessage);
                // A fresh contact is expected to have a single main balance of 0, the one product
                // no discount, and no charged bonuses.
                Assert.Equal(("main", "Main", 0d), result.Data.BonusBalances.Select(b => (b.TypeCode, b.TypeName, b.Balance)).Single());
                Assert.Equal((0, 0d), result.Data.ProductDiscounts.Select(d => (d.Index, d.Discount)).Single());
                Assert.Empty(result.Data.ChargedBonuses);
            }
            finally
            {
                gateway.Kill();
                // Deleting the workspace is followed by waiting until its database, named
                // prefix_workspaceId, no longer exists.
                ServiceProcess.Publish("WorkspaceDeleted", new WorkspaceDeletedEvent { WorkspaceId = workspace });
                ServiceProcess.Poll(() => _crm.Scalar($"SELECT 1 FROM pg_database WHERE datname = '{prefix}_{workspace}'"), row => row == null);
            }
        }

        [Fact]
        public void Settings_LoadAndSave()
        {
            var settings = (ProcessingSettings)Call("ProcessingSettingsStorage", "Load");
            // Loaded settings are expected to show the fixture's own queue and exchange names.
            Assert.Equal((_crm.Settings.RabbitMqQueue, _crm.Settings.RabbitMqExchange), (settings.RabbitMqQueueName, settings.RabbitMqExchangeName));

            settings.AuthToken = "token-" + Tag();
            Call("ProcessingSettingsStorage", "Save", settings);

            // The saved token is checked both through the other load method and in the table
            // directly.
            Assert.Equal(settings.AuthToken, ((ProcessingSettings)Call("ProcessingSettingsStorage", "TestingSettingsLoad")).AuthToken);
            Assert.Equal(settings.AuthToken, _crm.Scalar("SELECT \"AuthToken\" FROM \"SmrProcessingSettings\""));
        }

        [Fact]
        public void EventBus_ReconnectAnswersAWrongPasswordAndReconnectsWithTheRightOne()
        {
            // Uses the fixture's exchange and queue with strict consume order; the password is
            // made wrong with a random suffix.
            var options = new RabbitMqOptions
            {
                HostName = _crm.Settings.RabbitMqHost, UserName = _crm.Settings.RabbitMqUser, Password = "wrong-" + Tag(), VirtualHost = _crm.Settings.RabbitMqVirtualHost,
                ExchangeName = _crm.Settings.RabbitMqExchange, QueueName = _crm.Settings.RabbitMqQueue, StrictConsumeOrder = true
            };

            var wrong = (EventBusReconnectService.ReconnectResult)Call("EventBusReconnectService", "Reconnect", options);
            options.Password = _crm.Settings.RabbitMqPassword;
            var right = (EventBusReconnectService.ReconnectResult)Call("EventBusReconnectService", "Reconnect", options);

            // The wrong password is expected to come back as a result with ErrorUserOrPassword,
            // since Call returned rather than threw.
            Assert.Equal((false, Error.ErrorUserOrPassword), (wrong.IsSuccess, wrong.Error));
            Assert.True(right.IsSuccess);
            In_Product(); // the bus consumes again
        }

        [Fact]
        public void SendToQueue_RepublishesWhatChangedSinceTheDate()
        {
            // since is taken before any row is written, so every change made below is newer than
            // it.
            var since = DateTime.Now;
            using var events = _crm.Listen("BlackListItemUpdated", "CardUpdated", "ContactSubscriptionsUpdated", "PromoCodeUpdated");
            var item = _host.Save("SmrBlackListItem", "Communication=+70000000077");
            var (contact, subscription, promocode) = (NewContact(), Guid.NewGuid(), Guid.NewGuid());
            var card = _host.Save("SmrCard", "Number=Q-1", $"ContactId={contact}");
            // ModifiedOn is written explicitly in local time with microseconds, on the same clock
            // as since, so the rows inserted directly still count as changed after it.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
            _crm.Scalar($"INSERT INTO \"SmrSubscription\" (\"Id\", \"SmrContactId\", \"SmrChannelId\", \"SmrTypeId\", \"SmrStatusId\", \"ModifiedOn\") VALUES ('{subscription}', " +
                $"'{contact}', '{Constants.SubscriptionChannel.Sms}', '{Constants.BulkEmailType.Promo}', '{Constants.BulkEmailSubsStatus.Subscribed}', '{now}');" +
                $"INSERT INTO \"SmrPromocode\" (\"Id\", \"Code\", \"ContactId\", \"ModifiedOn\") VALUES ('{promocode}', 'Q-CODE', '{contact}', '{now}')");

            Call("SendToQueueService", "SendToQueue", since);

            Assert.Equal("+70000000077", (string)events.Next("BlackListItemUpdated", item)["Value"]);
            Assert.Equal("Q-1", (string)events.Next("CardUpdated", card)["Number"]);
            // Subscriptions are matched by contact, not by id, with a description for the timeout
            // message.
            events.Next("ContactSubscriptionsUpdated", e => (Guid)e["ContactId"] == contact, "the contact's subscriptions");
            Assert.Equal("Q-CODE", (string)events.Next("PromoCodeUpdated", promocode)["Code"]);
        }

        [Fact]
        public void Subscriptions_MoveOtherChannelsToSmrSubscription()
        {
            var contact = NewContact();
            var (sms, email) = (Guid.NewGuid(), Guid.NewGuid());
            string Row(Guid id, Guid channel) => $"INSERT INTO \"BulkEmailSubscription\" (\"Id\", \"ContactId\", \"SmrSubscriptionChannelId\", \"BulkEmailTypeId\", \"BulkEmailSubsStatusId\") " +
                $"VALUES ('{id}', '{contact}', '{channel}', '{Constants.BulkEmailType.Promo}', '{Constants.BulkEmailSubsStatus.Subscribed}');";
            // One SMS and one email subscription are placed in the old subscription table.
            _crm.Scalar(Row(sms, Constants.SubscriptionChannel.Sms) + Row(email, Constants.SubscriptionChannel.Email));

            Call("ISubscriptionStorage", "MoveToSmrSubscription");

            Assert.Equal(Constants.SubscriptionChannel.Sms, _crm.Scalar($"SELECT \"SmrChannelId\" FROM \"SmrSubscription\" WHERE \"Id\" = '{sms}' AND \"SmrContactId\" = '{contact}'"));
            // The SMS row is expected in SmrSubscription, with email left behind. string_agg of
            // the remaining ids only casts to a uuid equal to email when that single row is left.
            Assert.Equal(email, _crm.Scalar($"SELECT string_agg(\"Id\"::text, ',')::uuid FROM \"BulkEmailSubscription\" WHERE \"ContactId\" = '{contact}'"));
        }

        [Fact]
        public void CustomFields_ColumnsAreValuesAndLookupsWithACode()
        {
            // Plain columns such as GivenName and lookups such as Brand are expected in the list;
            // Gender is not.
            var columns = ((IList<ColumnNameDto>)Call("ICustomFieldService", "GetColumns", "Contact")).Select(c => c.Name).ToList();

            Assert.Contains("GivenName", columns);
            Assert.Contains("Brand", columns);
            Assert.DoesNotContain("Gender", columns);
        }

        [Fact]
        public void BonusImport_AddsFoundRowsLogsTheOthersAndRefusesAWrongTemplate()
        {
            // A +7 phone with up to ten digits taken from the current ticks, so repeated runs use
            // different numbers.
            var phone = "+7" + DateTime.Now.Ticks % 10000000000;
            var contact = _host.Save("Contact", "GivenName=Importer", "MobilePhone=" + phone, "BrandId=fa2e8409-c20e-464b-a034-16024a39a3d7");
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bpm-import-" + Tag())).FullName;
            IDictionary<string, object> Row(string phoneOrEmail, string type, object amount, object start, object finish) => new Dictionary<string, object>
            {
                ["Phone"] = phoneOrEmail, ["Email"] = null, ["Brand"] = null, ["Type"] = type, ["Operation"] = "Начисление", ["Amount"] = amount,
                ["Start"] = start, ["Finish"] = finish, ["Expense"] = null
            };
            var (good, wrong) = (Path.Combine(folder, "bonuses.xlsx"), Path.Combine(folder, "wrong.xlsx"));
            // Three rows: the found contact with type main, an unknown phone, and the found
            // contact with an unknown type. Only the first can be added, hence "1 of 3".
            MiniExcel.SaveAs(good, new[] { Row(phone, "main", 30, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30)),
                Row("+70000000000", "main", 40, DateTime.Today, DateTime.Today.AddDays(30)), Row(phone, "unknown", 50, DateTime.Today, DateTime.Today.AddDays(30)) });
            // A row with no Amount and no Finish is expected to make the whole file count as the
            // wrong template.
            MiniExcel.SaveAs(wrong, new[] { Row(phone, "main", null, DateTime.Today, null) });
            var started = DateTime.Now;

            var imported = _host.ImportBonuses(good);
            var refused = _host.ImportBonuses(wrong);

            Assert.True(imported.Success);
            Assert.Equal((false, "Выбран некорректный шаблон"), (refused.Success, refused.Message));
            // The reminder is polled rather than read once; CreatedOn from started onward picks
            // this import's reminder.
            Assert.Equal("Импорт бонусов из файла bonuses.xlsx: добавлено 1 из 3", _crm.Poll($"SELECT \"Description\" FROM \"Reminding\" WHERE \"CreatedOn\" >= '{started:s}'"));
            Assert.Equal(30m, _crm.Scalar($"SELECT \"CurrentAmount\" FROM \"SmrBonusBalance\" WHERE \"ContactId\" = '{contact}'"));
            // Log lines are prefixed with the sheet row number: the header is row 1, so the data
            // rows are 2 to 4. One "not added" line for row 3 is filtered out, leaving the three
            // expected messages in sorted order.
            Assert.Equal("3: Контакт не найден.|4: Запись не добавлена|4: Тип с кодом unknown не найден.", _crm.Scalar(
                "SELECT string_agg(\"MessageText\", '|' ORDER BY \"MessageText\") FROM \"ExcelImportLog\" WHERE \"Name\" = 'bonuses.xlsx' AND \"MessageText\" <> '3: Запись не добавлена'"));
            Directory.Delete(folder, true);
        }
    }
}
