/*
 * Exercises the PersonalArea contact and card HTTP routes end to end. Each test uses a fresh phone
 * from NewPhone. It checks the status and error code of the response, the stored rows read back
 * through Db, and the events found by Event with a name and a predicate on the event's JSON. The
 * error-code tests pin the exact strings each route answers for invalid input, including the
 * shared id_or_phone_required and invalid_model answers.
 */
using System;
using System.Linq;
using System.Net;
using Microsoft.EntityFrameworkCore;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Loyalty.PersonalArea.Domain;
using Talneren.Loyalty.PersonalArea.Domain.Subscriptions;
using Xunit;

namespace Talneren.Loyalty.PersonalArea.Tests
{
    /// <summary>
    /// Shares the one PersonalAreaFixture instance of the "PersonalArea" collection.
    /// </summary>
    [Collection("PersonalArea")]
    public class ContactTests
    {
        private readonly PersonalAreaFixture _pa;

        public ContactTests(PersonalAreaFixture pa)
        {
            _pa = pa;
        }

        [Fact]
        public void Create_stores_the_contact_and_publishes_ContactCreated()
        {
            var phone = PersonalAreaFixture.NewPhone();
            // The phone is formatted with "+", brackets and spaces, the email has capitals and the
            // first name is padded. The assertions below expect bare digits, a lowercased email
            // and a trimmed name.
            var (status, body) = _pa.Post("contact/create", new
            {
                contact = new
                {
                    phone = "+" + phone[0] + " (" + phone.Substring(1, 3) + ") " + phone[4..], email = "Ivan." + phone + "@Example.com",
                    firstName = " Ivan ", surname = "Petrov", ids = new { crm = "c-" + phone },
                    subscriptions = new[] { new { channel = 1, status = 0, type = "News" } }
                }
            });

            Assert.Equal(HttpStatusCode.OK, status);
            var id = body.GetProperty("data").GetProperty("loyaltyId").GetGuid();
            // Subscriptions and their Type are included because the assertions read Channel and
            // Type.Code from them.
            var contact = _pa.Db(s => s.Contact.Include(c => c.Subscriptions).ThenInclude(x => x.Type).Single(c => c.Id == id));
            Assert.Equal((phone, "ivan." + phone + "@example.com", "Ivan"), (contact.Phone, contact.Email, contact.Name.FirstName));
            Assert.Equal("c-" + phone, contact.ExternalIds.Single(e => e.Name == "crm").Value);
            // Channel 1 in the request is expected to be stored as Channel.Sms.
            Assert.Equal((Channel.Sms, "News"), (contact.Subscriptions.Single().Channel, contact.Subscriptions.Single().Type.Code));
            // Event looks up a published ContactCreated whose ContactId is the new id; the event
            // JSON uses PascalCase property names.
            var created = _pa.Event("ContactCreated", e => e.GetProperty("ContactId").GetGuid() == id);
            Assert.Equal(phone, created.GetProperty("Phone").GetString());
        }

        [Fact]
        public void Create_answers_its_codes_for_blacklist_brand_duplicates_and_external_ids()
        {
            var phone = PersonalAreaFixture.NewPhone();
            // This existing contact owns both the phone and the crm external id that the duplicate
            // cases below reuse.
            var id = _pa.CreateContact(new { phone, ids = new { crm = "x-" + phone } });

            // Posts either { contact } or, when extra is given, that whole body instead. It
            // asserts 400 and returns the error code.
            string Error(object contact, object extra = null)
            {
                var (status, body) = _pa.Post("contact/create", extra ?? new { contact });
                Assert.Equal(HttpStatusCode.BadRequest, status);
                return body.GetProperty("error").GetString();
            }

            Assert.Equal("phone_or_email_required", Error(new { firstName = "Nobody" }));
            // The blacklist check is expected to match the formatted "8 (000) ..." phone as well
            // as the bare 7-prefixed form. Emails match regardless of case.
            Assert.Equal("phone_in_blacklist", Error(new { phone = "8 (000) 000-00-00" }));
            Assert.Equal("email_in_blacklist", Error(new { email = "Test@Test.test" }));
            Assert.Equal("phone_and_email_in_blacklist", Error(new { phone = "70000000000", email = "test@test.test" }));
            Assert.Equal("brand_not_found", Error(new { phone = PersonalAreaFixture.NewPhone(), brandCode = "no-such-brand" }));
            // A new phone with an already used crm id fails on external id uniqueness, not on
            // phone.
            Assert.Equal("external_ids_is_not_unique", Error(new { phone = PersonalAreaFixture.NewPhone(), ids = new { crm = "x-" + phone } }));
            // shopCode and card are top-level fields next to contact, so these cases pass the full
            // body through extra.
            Assert.Equal("shop_not_found", Error(null, new { contact = new { phone = PersonalAreaFixture.NewPhone() }, shopCode = "no-shop" }));
            Assert.Equal("card_not_found", Error(null, new { contact = new { phone = PersonalAreaFixture.NewPhone() }, card = "000" }));

            // Reusing the phone answers contact_already_exists but still returns the existing
            // contact's loyaltyId; the status is not asserted.
            var (_, duplicate) = _pa.Post("contact/create", new { contact = new { phone } });
            Assert.Equal("contact_already_exists", duplicate.GetProperty("error").GetString());
            Assert.Equal(id, duplicate.GetProperty("data").GetProperty("loyaltyId").GetGuid());
        }

        [Fact]
        public void Edit_updates_the_contact_and_publishes_ContactUpdated()
        {
            var id = _pa.CreateContact(new { phone = PersonalAreaFixture.NewPhone(), firstName = "Ivan" });

            // Only firstName and city are sent, and both must be stored.
            var (status, _) = _pa.Post("contact/edit", new { contact = new { loyaltyId = id, firstName = "Petr", city = "Kazan" } });

            Assert.Equal(HttpStatusCode.OK, status);
            // The query projects to an anonymous type and builds the tuple after AsEnumerable,
            // because C# expression trees cannot contain tuple literals.
            Assert.Equal(("Petr", "Kazan"), _pa.Db(s => s.Contact.Where(c => c.Id == id).Select(c => new { c.Name.FirstName, c.Address.City })
                .AsEnumerable().Select(c => (c.FirstName, c.City)).Single()));
            var updated = _pa.Event("ContactUpdated", e => e.GetProperty("ContactId").GetGuid() == id);
            Assert.Equal("Petr", updated.GetProperty("FirstName").GetString());
        }

        [Fact]
        public void SendCode_stores_a_code_and_publishes_NeedSendSms_with_the_brand_template_or_NeedSendPush()
        {
            var phone = PersonalAreaFixture.NewPhone();
            // The brand supplies the sender name and an SMS template with [#Code#] and
            // [#DateTime#] placeholders.
            _pa.Publish("BrandCreated", new BrandCreatedEvent { RecordId = Guid.NewGuid(), Code = "b" + phone,
                PersonalAreaSmsSenderName = "ACME", PersonalAreaSmsTemplate = "Code [#Code#] at [#DateTime#]" });
            _pa.Db(s => s.Brand.Any(b => b.Code == "b" + phone), found => found);

            // No contact exists yet for this phone; the ContactCreated check further down shows
            // sendCode creates one.
            var (status, _) = _pa.Post("contact/sendCode", new { contact = new { phone, brandCode = "b" + phone } });

            Assert.Equal(HttpStatusCode.OK, status);
            var code = _pa.Db(s => s.Contact.Where(c => c.Phone == phone).Select(c => c.Code).Single());
            Assert.Matches("^[0-9]{4}$", code);
            var sms = _pa.Event("NeedSendSms", e => e.GetProperty("MobilePhone").GetString() == phone);
            Assert.Equal("ACME", sms.GetProperty("FromName").GetString());
            // The expected text has the code in place of [#Code#] and a time-then-date value in
            // place of [#DateTime#], matching for example "12:30 01.05.2024".
            Assert.Matches("^Code " + code + @" at \d\d:\d\d \d\d\.\d\d\.\d{4}$", sms.GetProperty("Text").GetString());
            _pa.Event("ContactCreated", e => e.GetProperty("Phone").GetString() == phone);

            var other = _pa.CreateContact(new { phone = PersonalAreaFixture.NewPhone() });
            // By loyaltyId with Channel.Push, the code goes out as a NeedSendPush of type SERVICE,
            // whose fixed text ends with the code and a period.
            _pa.Post("contact/sendCode", new { contact = new { loyaltyId = other }, channel = Channel.Push });
            code = _pa.Db(s => s.Contact.Single(c => c.Id == other).Code);
            var push = _pa.Event("NeedSendPush", e => e.GetProperty("Text").GetString() == "Код подтверждения операции: " + code + ".");
            Assert.Equal("SERVICE", push.GetProperty("Type").GetString());
        }

        [Fact]
        public void CheckCode_confirms_the_phone_on_the_right_code_only()
        {
            var phone = PersonalAreaFixture.NewPhone();
            var id = _pa.CreateContact(new { phone });
            _pa.Post("contact/sendCode", new { contact = new { loyaltyId = id } });
            var code = _pa.Db(s => s.Contact.Single(c => c.Id == id).Code);

            // The wrong code is "1000", or "1001" when the real code is "1000", so it never equals
            // the real code.
            var (status, wrong) = _pa.Post("contact/checkCode", new { contact = new { phone }, code = code == "1000" ? "1001" : "1000" });
            Assert.Equal((HttpStatusCode.BadRequest, "invalid_code"), (status, wrong.GetProperty("error").GetString()));
            // A wrong code must leave PhoneConfirmed false; the right code then sets it and
            // publishes PhoneConfirmed.
            Assert.False(_pa.Db(s => s.Contact.Single(c => c.Id == id).PhoneConfirmed));

            (status, _) = _pa.Post("contact/checkCode", new { contact = new { phone }, code });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.True(_pa.Db(s => s.Contact.Single(c => c.Id == id).PhoneConfirmed));
            _pa.Event("PhoneConfirmed", e => e.GetProperty("ContactId").GetGuid() == id);
        }

        [Fact]
        public void Subscribe_and_unsubscribe_publish_ContactSubscriptionsUpdated()
        {
            var id = _pa.CreateContact(new { phone = PersonalAreaFixture.NewPhone() });

            // Channel 0 with status 0 subscribes; the event must report status 0 for the first
            // subscription.
            var (status, _) = _pa.Post("contact/subscribe", new { contact = new { loyaltyId = id }, channel = 0, status = 0, type = "Promo", source = "site" });
            Assert.Equal(HttpStatusCode.OK, status);
            _pa.Event("ContactSubscriptionsUpdated", e => e.GetProperty("ContactId").GetGuid() == id
                && e.GetProperty("Subscriptions")[0].GetProperty("Status").GetInt32() == 0);

            (status, _) = _pa.Post("contact/unsubscribe", new { contact = new { loyaltyId = id }, channel = 0, type = "Promo", source = "site", reason = "Spam" });
            Assert.Equal(HttpStatusCode.OK, status);
            var subscription = _pa.Db(s => s.Contact.Include(c => c.Subscriptions).ThenInclude(x => x.Reason).Single(c => c.Id == id).Subscriptions.Single());
            Assert.Equal((SubscriptionStatus.Unsubscribed, "Spam"), (subscription.Status, subscription.Reason.Code));
            _pa.Event("ContactSubscriptionsUpdated", e => e.GetProperty("ContactId").GetGuid() == id
                && e.GetProperty("Subscriptions")[0].GetProperty("Status").GetInt32() == 2);

            // A type code with no stored subscription type answers subscription_type_not_found.
            var (_, body) = _pa.Post("contact/subscribe", new { contact = new { loyaltyId = id }, type = "NoSuchType" });
            Assert.Equal("subscription_type_not_found", body.GetProperty("error").GetString());
        }

        [Fact]
        public void Track_stores_the_event_once_per_request_id_and_publishes_TrackContact()
        {
            var phone = PersonalAreaFixture.NewPhone();
            // One request, with a fixed requestId, is posted twice below.
            var request = new { contact = new { phone }, requestId = Guid.NewGuid().ToString(), eventCode = "visit-" + phone,
                dateTime = new DateTime(2024, 5, 1, 12, 0, 0), data = new { page = "main" } };

            // The same fields with a contact named only by firstName must be rejected with 400.
            var unidentified = new { contact = new { firstName = "Ann" }, request.requestId, request.eventCode, request.dateTime, request.data };
            Assert.Equal(HttpStatusCode.BadRequest, _pa.Post("contact/track", unidentified).Status);
            Assert.Equal(HttpStatusCode.OK, _pa.Post("contact/track", request).Status);
            // A repeat with the same requestId still answers 200, yet only one ContactEvent is
            // stored.
            Assert.Equal(HttpStatusCode.OK, _pa.Post("contact/track", request).Status);

            var events = _pa.Db(s => s.ContactEvent.Include(e => e.Type).Include(e => e.Contact).Where(e => e.Contact.Phone == phone).ToList());
            Assert.Equal("visit-" + phone, Assert.Single(events).Type.Code);
            // The stored Data keeps the request's data object, readable by its "page" key.
            Assert.Equal("main", events[0].Data["page"].ToString());
            var track = _pa.Event("TrackContact", e => e.GetProperty("ContactId").GetGuid() == events[0].Contact.Id);
            Assert.Equal("visit-" + phone, track.GetProperty("Type").GetProperty("Code").GetString());
        }

        [Fact]
        public void Card_generate_makes_a_unique_EAN13_and_assign_binds_it()
        {
            // Three numbers from separate calls must all differ.
            var numbers = Enumerable.Range(0, 3).Select(_ => _pa.Post("card/generate", new { }).Body.GetProperty("data").GetProperty("number").GetString()).ToList();

            Assert.Equal(3, numbers.Distinct().Count());
            foreach (var number in numbers)
            {
                // Each number is "23" followed by 11 more digits, 13 in all.
                Assert.Matches("^23[0-9]{11}$", number);
                // EAN-13 check: the first 12 digits are weighted 1, 3, 1, 3 and summed. The check
                // digit is (10 - sum % 10) % 10, so a sum of 47 needs 3 and a sum of 50 needs 0.
                var sum = number.Take(12).Select((c, i) => (c - '0') * (i % 2 == 0 ? 1 : 3)).Sum();
                Assert.Equal((10 - sum % 10) % 10, number[12] - '0');
            }
            _pa.Event("CardCreated", e => e.GetProperty("Number").GetString() == numbers[0]);

            var phone = PersonalAreaFixture.NewPhone();
            // The phone belongs to no contact yet. Afterwards the card is Activated and bound to a
            // contact with that phone.
            var (status, _) = _pa.Post("card/assign", new { cardNumber = numbers[0], contact = new { phone } });
            Assert.Equal(HttpStatusCode.OK, status);
            var card = _pa.Db(s => s.Card.Include(c => c.Contact).Single(c => c.Number == numbers[0]));
            Assert.Equal((CardState.Activated, phone), (card.State, card.Contact.Phone));
            _pa.Event("CardUpdated", e => e.GetProperty("Number").GetString() == numbers[0] && e.GetProperty("ContactId").GetGuid() == card.Contact.Id);

            // Assigning a card that is already bound answers card_is_already_attached.
            var (_, again) = _pa.Post("card/assign", new { cardNumber = numbers[0], contact = new { phone } });
            Assert.Equal("card_is_already_attached", again.GetProperty("error").GetString());
        }

        [Fact]
        public void Routes_answer_400_when_the_body_names_no_contact()
        {
            foreach (var path in new[] { "contact/edit", "contact/sendCode", "contact/checkCode", "contact/subscribe", "contact/unsubscribe", "contact/track", "card/assign", "contact/info" })
            {
                // The body carries the other fields these routes read (code, eventCode, a
                // cardNumber for card/assign). The only thing missing is a loyaltyId or phone, so
                // every route must answer id_or_phone_required.
                var (status, body) = _pa.Post(path, new { contact = new { firstName = "x" }, code = "1", eventCode = "e", cardNumber = path == "card/assign" ? "1" : null });
                Assert.Equal((path, HttpStatusCode.BadRequest, "id_or_phone_required"), (path, status, body.GetProperty("error").GetString()));
            }
            // The GET forms without a phone query answer the same code.
            foreach (var path in new[] { "contact/info", "bonus/list" })
                Assert.Equal("id_or_phone_required", _pa.Get(path).Body.GetProperty("error").GetString());
            // An empty body to contact/create answers invalid_model instead.
            Assert.Equal("invalid_model", _pa.Post("contact/create", new { }).Body.GetProperty("error").GetString());
        }
    }
}
