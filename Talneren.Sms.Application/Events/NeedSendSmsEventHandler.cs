/*
 * Handles an integration event asking for an SMS. Unless a stored SMS already has the event's id,
 * it sends the message with the login and password from configuration, records the send result on
 * the new SmsInfo and saves it. The event id becomes the stored SMS id, so a repeated event is
 * skipped.
 */
using System.Linq;
using Talneren.Common;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Sms;
using Talneren.Sms.Application.Services;
using Talneren.Sms.Domain;
using Microsoft.Extensions.Configuration;

namespace Talneren.Sms.Application.Events
{
    public class NeedSendSmsEventHandler :
        IIntegrationEventHandler<NeedSendSmsEvent>
    {
        private readonly IStorage _storage;
        private readonly ISmsService _smsService;
        private readonly IConfiguration _configuration;

        public NeedSendSmsEventHandler(
            IStorage storage,
            ISmsService smsService,
            IConfiguration configuration)
        {
            _storage = storage;
            _smsService = smsService;
            _configuration = configuration;
        }

        public void Handle(NeedSendSmsEvent @event)
        {
            if (!_storage.Sms.Any(x => x.Id == @event.EventId))
            {
                var login = _configuration["SERVICE_LOGIN"];
                var password = _configuration["SERVICE_PASSWORD"];

                // Local server time is used as the send date, which the list query later sorts by.
                var sms = new SmsInfo(@event.EventId, @event.FromName, @event.MobilePhone, @event.Text, System.DateTime.Now);

                var result = _smsService.SendSms(login, password, sms);

                // The result is set before Add and SaveChanges, so the saved row holds this send's
                // outcome.
                sms.SetResult(result);

                _storage.Sms.Add(sms);

                _storage.SaveChanges();
            }
        }
    }
}
