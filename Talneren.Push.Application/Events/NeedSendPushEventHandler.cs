/*
 * Handles a request to send a push. If the event id is already stored, it stops. Otherwise it
 * sends the push through IPushService with credentials from configuration, then stores the push
 * together with its send result.
 */
using Microsoft.Extensions.Configuration;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Push;
using Talneren.Push.Application.Services;
using System;
using System.Linq;
using Talneren.Push.Domain;

namespace Talneren.Push.Application.Events
{
    public class NeedSendPushEventHandler : IIntegrationEventHandler<NeedSendPushEvent>
    {
        private readonly IStorage _storage;
        private readonly IPushService _pushService;
        private readonly IConfiguration _configuration;

        public NeedSendPushEventHandler(IStorage storage, IPushService pushService,
            IConfiguration configuration)
        {
            _storage = storage;
            _pushService = pushService;
            _configuration = configuration;
        }

        public void Handle(NeedSendPushEvent @event)
        {
            // The event id becomes the stored push id, so a repeated event is skipped instead of
            // sent twice.
            if (_storage.Push.Any(x=>x.Id==@event.EventId))
                return;

            var login = _configuration["SERVICE_LOGIN"];
            var password = _configuration["SERVICE_PASSWORD"];

            var pushInfo = new PushInfo(@event.EventId, @event.Type, @event.MobilePhone, @event.Caption, @event.Text, DateTime.Now);

            // If SendPush throws, nothing is added or saved, so the same event can be handled
            // again.
            var result = _pushService.SendPush(login, password, pushInfo);

            pushInfo.SetResult(result);

            _storage.Push.Add(pushInfo);

            // The row is saved only after the result has been set on it, so a stored push always
            // carries its send outcome.
            _storage.SaveChanges();
        }
    }
}
