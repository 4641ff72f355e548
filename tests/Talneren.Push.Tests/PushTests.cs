/*
 * Runs the push service as a separate process whose outgoing calls go through a provider gateway
 * fixture. The tests publish NeedSendPush events on the bus, then check what was stored through
 * the service's push/list route and what was sent through the gateway's recorded messages. Random
 * phone numbers keep tests that share the one gateway apart.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Talneren.Common.WebApi;
using Talneren.Loyalty.IntegrationEvents.Push;
using Talneren.Push.Application.Queries.Push;
using Talneren.Tests;
using Xunit;

namespace Talneren.Push.Tests
{
    /// <summary>
    /// Passes 0 as the socks port to the gateway.
    /// </summary>
    public class PushGateway : GatewayFixture
    {
        public PushGateway() : base(0)
        {
        }

        /// <summary>
        /// The service is named "push_" plus the lowercased provider, and ServiceProcess appends a
        /// random suffix, so each started host gets its own database and queue.
        /// </summary>
        public ServiceProcess StartPush(string password) =>
            StartService("Talneren.Push.WebApi", "Talneren.Push.WebApi", "CardsMobile", password);
    }

    public class PushTests : IClassFixture<PushGateway>
    {
        private readonly PushGateway _fixture;
        private readonly Random _random = new Random();

        public PushTests(PushGateway fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void NeedSendPushIsSentOnceThroughCardsMobileAndStored()
        {
            // One host with the gateway password and one with a wrong password start in parallel;
            // each has its own queue, so a single published event reaches both.
            var hosts = new[] { GatewayFixture.Password, "wrong-password" }
                .Select(password => Task.Run(() => _fixture.StartPush(password))).ToArray().Select(t => t.Result).ToArray();
            using var host = hosts[0];
            using var wrongCredentials = hosts[1];

            var push = Publish(Phone(), "Ваш код: 1234");
            // List polls until the host has stored one push for the phone.
            var sent = Assert.Single(List(host, push.MobilePhone, 1));
            Assert.Equal((push.EventId.ToString(), push.Text, true), (sent.Id, sent.Text, sent.Result.Success));
            var received = Assert.Single(_fixture.Gateway.Messages, m => m.Phone == push.MobilePhone);
            Assert.Equal(("CardsMobile", "SERVICE", push.Caption, push.Text), (received.Provider, received.Type, received.Title, received.Text));

            // The host with the wrong password still stores the push, but as failed with the
            // gateway's 401.
            var failed = Assert.Single(List(wrongCredentials, push.MobilePhone, 1)).Result;
            Assert.False(failed.Success);
            Assert.Contains("(401) Unauthorized", failed.ErrorFromException);

            // The same event again is not sent again; a phone that is not a number is stored as failed.
            ServiceProcess.Publish("NeedSendPush", push);
            var notNumber = Assert.Single(List(host, Publish("8 (900) 123-45-67", "text").MobilePhone, 1)).Result;
            Assert.False(notNumber.Success);
            Assert.NotEmpty(notNumber.ErrorFromException);
            // Checked only after the later event has been stored, giving the repeated event time
            // to be handled.
            Assert.Single(List(host, push.MobilePhone, 1));
            Assert.Single(_fixture.Gateway.Messages, m => m.Phone == push.MobilePhone);
        }

        [Fact]
        public void ListAnswersThePhonesPushesNewestFirstPaged()
        {
            using var host = _fixture.StartPush(GatewayFixture.Password);
            var phone = Phone();
            var first = Publish(phone, "first");
            // Waiting for each push to be stored before the next is published gives the two a
            // fixed order.
            List(host, phone, 1);
            var second = Publish(phone, "second");
            List(host, phone, 2);
            List(host, Publish(Phone(), "other phone").MobilePhone, 1);

            // limit=1 answers the newest push, and offset=1 skips it to reach the older one.
            Assert.Equal(second.EventId.ToString(), Assert.Single(host.Get<ApiResult<PushInfoDto[]>>($"push/list?phone={phone}&limit=1").Data).Id);
            Assert.Equal(first.EventId.ToString(), Assert.Single(host.Get<ApiResult<PushInfoDto[]>>($"push/list?phone={phone}&limit=1&offset=1").Data).Id);
        }

        [Fact]
        public void PersonalAreaSendCodeByPushReachesCardsMobileWithTheCode()
        {
            var hosts = new[] { Task.Run(() => _fixture.StartPush(GatewayFixture.Password)), Task.Run(GatewayFixture.StartPersonalArea) }
                .Select(t => t.Result).ToArray();
            using var push = hosts[0];
            using var personalArea = hosts[1];
            var phone = Phone();
            Assert.Equal(HttpStatusCode.OK, personalArea.Post("contact/create", new { contact = new { phone } }).Status);

            Assert.Equal(HttpStatusCode.OK, personalArea.Post("contact/sendCode", new { contact = new { phone }, channel = Talneren.Loyalty.PersonalArea.Domain.Channel.Push }).Status);

            var received = ServiceProcess.Poll(() => _fixture.Gateway.Messages.FirstOrDefault(m => m.Phone == phone), m => m != null);
            // The gateway message must consist of the fixed text followed by a four-digit code,
            // which is captured and sent back to checkCode.
            var code = Assert.Single(Regex.Matches(received.Text, "^Код подтверждения операции: ([0-9]{4})\\.$")).Groups[1].Value;
            Assert.Equal(HttpStatusCode.OK, personalArea.Post("contact/checkCode", new { contact = new { phone }, code }).Status);
        }

        private static NeedSendPushEvent Publish(string phone, string text)
        {
            var push = new NeedSendPushEvent { Type = "SERVICE", Caption = "Код подтверждения", MobilePhone = phone, Text = text, From = "personal_area" };
            ServiceProcess.Publish("NeedSendPush", push);
            return push;
        }

        private static PushInfoDto[] List(ServiceProcess host, string phone, int count) =>
            host.List<PushInfoDto>("push/list?phone=" + Uri.EscapeDataString(phone), count);

        /// <summary>
        /// "79" followed by nine random digits makes an eleven-digit number.
        /// </summary>
        private string Phone() => "79" + _random.Next(100000000, 999999999);
    }
}
