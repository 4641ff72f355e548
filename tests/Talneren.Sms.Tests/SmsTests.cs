/*
 * Starts the SMS web API as separate processes against a shared gateway fixture that records the
 * messages it receives, publishes NeedSendSms and BrandCreated events, and checks what the service
 * stores and lists and what the gateway gets. Each test uses fresh random phones, so its messages
 * can be told apart from others on the same exchange. Tests wait by listing a phone until the
 * expected count is stored. Hosts that must run together are started in parallel tasks.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talneren.Common.WebApi;
using Talneren.Loyalty.IntegrationEvents.Brand;
using Talneren.Loyalty.IntegrationEvents.Sms;
using Talneren.Sms.Application.Queries.Sms;
using Talneren.Tests;
using Xunit;

namespace Talneren.Sms.Tests
{
    /// <summary>
    /// One gateway is shared by all tests of the class. StartSms launches an SMS service process
    /// with the provider name and password as arguments.
    /// </summary>
    public class SmsGateway : GatewayFixture
    {
        public SmsGateway() : base(9050) // the SOCKS5 port that the Telegram provider names
        {
        }

        public ServiceProcess StartSms(string provider, string password) =>
            StartService("Talneren.Sms.WebApi", "Talneren.Sms.WebApi", provider, password);
    }

    public class SmsTests : IClassFixture<SmsGateway>
    {
        private readonly SmsGateway _fixture;
        private readonly Random _random = new Random();

        public SmsTests(SmsGateway fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData("MTS", "(401) Unauthorized")]
        [InlineData("Telegram", "(401) Unauthorized")]
        [InlineData("Zagruzka", "ERROR: authentication failed")]
        [InlineData("Rapporto", "ERROR: authentication failed")]
        public void NeedSendSmsIsSentOnceThroughTheProviderAndStored(string provider, string providerError)
        {
            // Both hosts are started in parallel and both consume the same event. The
            // wrong-password host stores its own failed attempt, while only one message reaches
            // the gateway.
            var hosts = new[] { GatewayFixture.Password, "wrong-password" }
                .Select(password => Task.Run(() => _fixture.StartSms(provider, password))).ToArray().Select(t => t.Result).ToArray();
            using var host = hosts[0];
            using var wrongCredentials = hosts[1];

            var sms = Publish(Phone(), "Ваш код: 1234");
            var sent = Assert.Single(List(host, sms.MobilePhone, 1));
            Assert.Equal((sms.EventId.ToString(), sms.FromName, sms.Text, true), (sent.Id, sent.SenderName, sent.Text, sent.Result.Success));
            var received = Assert.Single(_fixture.Gateway.Messages, m => m.Phone == sms.MobilePhone);
            // For Telegram the gateway sees no sender; for every provider the call must arrive
            // over TLS.
            Assert.Equal((provider, sms.Text, provider == "Telegram" ? null : sms.FromName, true), (received.Provider, received.Text, received.Sender, received.Tls));

            var failed = Assert.Single(List(wrongCredentials, sms.MobilePhone, 1)).Result;
            Assert.False(failed.Success);
            // The provider's error text may come from the response or from the exception.
            Assert.Contains(providerError, failed.ErrorFromResponse ?? failed.ErrorFromException);

            // The same event again is not sent again: once a later one is stored, the first is still sent and stored once.
            ServiceProcess.Publish("NeedSendSms", sms);
            var later = Publish(Phone(), "later");
            List(host, later.MobilePhone, 1);
            Assert.Single(List(host, sms.MobilePhone, 1));
            Assert.Single(_fixture.Gateway.Messages, m => m.Phone == sms.MobilePhone);
        }

        [Fact]
        public void CopiesPublishedTogetherAreSentOnceAndRapportoKeepsAmpersandsAndHashes()
        {
            using var host = _fixture.StartSms("Rapporto", GatewayFixture.Password);
            var sms = new NeedSendSmsEvent { MobilePhone = Phone(), FromName = "Shop & Co", Text = "Sale 20% & free delivery #1", From = "personal_area" };
            // One publish call carries the same event object twice, so both copies share one event
            // id.
            ServiceProcess.Publish("NeedSendSms", sms, sms);

            // Waiting for another phone's message to be stored gives both copies time to be
            // handled before the single record is checked.
            List(host, Publish(Phone(), "later").MobilePhone, 1);
            var sent = Assert.Single(List(host, sms.MobilePhone, 1));
            Assert.True(sent.Result.Success);
            var received = Assert.Single(_fixture.Gateway.Messages, m => m.Phone == sms.MobilePhone);
            Assert.Equal((sms.Text, sms.FromName), (received.Text, received.Sender));
        }

        [Fact]
        public async Task ListAnswersThePhonesSmsNewestFirstPaged()
        {
            using var host = _fixture.StartSms("Zagruzka", GatewayFixture.Password);
            var phone = Phone();
            // Each message is waited for before the next is published, so the three are stored in
            // publish order and published[2] is the newest.
            var published = Enumerable.Range(1, 3).Select(i =>
            {
                var sms = Publish(phone, "text " + i);
                List(host, phone, i);
                return sms.EventId.ToString();
            }).ToArray();
            List(host, Publish(Phone(), "other phone").MobilePhone, 1);

            // With pages of two, offset 0 gives the third and second messages, and offset 2 gives
            // only the first.
            var firstPage = host.Get<ApiResult<SmsInfoDto[]>>($"sms/list?phone={phone}&limit=2");
            var secondPage = host.Get<ApiResult<SmsInfoDto[]>>($"sms/list?phone={phone}&limit=2&offset=2");
            Assert.True(firstPage.Success);
            Assert.Equal(new[] { published[2], published[1] }, firstPage.Data.Select(s => s.Id));
            Assert.Equal(new[] { published[0] }, secondPage.Data.Select(s => s.Id));
            // Without a phone all are listed (other services' tests may publish NeedSendSms on the same exchange meanwhile).
            Assert.True(host.Get<ApiResult<SmsInfoDto[]>>("sms/list").Data.Length >= 4);

            // A non-numeric limit is refused with 400 and an API result body whose success is
            // false.
            var invalid = await host.Http.GetAsync("sms/list?limit=abc");
            Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
            Assert.Contains("\"success\":false", await invalid.Content.ReadAsStringAsync());
        }

        [Fact]
        public void PersonalAreaSendCodeReachesTheProviderWithTheBrandTextAndTheCode()
        {
            var hosts = new[] { Task.Run(() => _fixture.StartSms("MTS", GatewayFixture.Password)), Task.Run(GatewayFixture.StartPersonalArea) }
                .Select(t => t.Result).ToArray();
            using var sms = hosts[0];
            using var personalArea = hosts[1];
            var phone = Phone();
            ServiceProcess.Publish("BrandCreated", new BrandCreatedEvent { RecordId = Guid.NewGuid(), Code = "b" + phone, From = "bpm",
                PersonalAreaSmsSenderName = "ACME", PersonalAreaSmsTemplate = "Code [#Code#]" });

            // Polled until 200, because the brand published just above may not have reached the
            // personal area yet.
            ServiceProcess.Poll(() => personalArea.Post("contact/sendCode", new { contact = new { phone, brandCode = "b" + phone } }).Status,
                status => status == HttpStatusCode.OK);

            var received = ServiceProcess.Poll(() => _fixture.Gateway.Messages.FirstOrDefault(m => m.Phone == phone), m => m != null);
            Assert.Equal(("MTS", "ACME"), (received.Provider, received.Sender));
            // The template's placeholder must have been replaced by exactly four digits, which are
            // then sent back to checkCode.
            var code = Assert.Single(Regex.Matches(received.Text, "^Code ([0-9]{4})$")).Groups[1].Value;
            Assert.Equal(HttpStatusCode.OK, personalArea.Post("contact/checkCode", new { contact = new { phone, brandCode = "b" + phone }, code }).Status);
        }

        private static NeedSendSmsEvent Publish(string phone, string text)
        {
            var sms = new NeedSendSmsEvent { MobilePhone = phone, FromName = "Talneren", Text = text, From = "personal_area" };
            ServiceProcess.Publish("NeedSendSms", sms);
            return sms;
        }

        private static SmsInfoDto[] List(ServiceProcess host, string phone, int count) => host.List<SmsInfoDto>("sms/list?phone=" + phone, count);

        /// <summary>
        /// Yields 11 digits: 79 followed by a random nine-digit number, so tests seldom share a
        /// phone.
        /// </summary>
        private string Phone() => "79" + _random.Next(100000000, 999999999);
    }
}
