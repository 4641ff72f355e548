using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Talneren.Common.Events;
using Talneren.Loyalty.IntegrationEvents.Push;

namespace Talneren.Push.WebApi.Infrastructure
{
    public class EventBusHostedService : BackgroundService
    {
        private readonly IEventBus _eventBus;
        private readonly IEventHandler _eventHandler;

        public EventBusHostedService(IEventBus eventBus, IEventHandler eventHandler)
        {
            _eventBus = eventBus;
            _eventHandler = eventHandler;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            var config = new SubscriptionConfig();
            config.Subscribe<NeedSendPushEvent>("NeedSendPush", _eventHandler.Handle);
            _eventBus.Subscribe(config);
            return Task.CompletedTask;
        }
    }
}
